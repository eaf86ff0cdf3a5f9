/*
 * Colors the diver arrow's materials with the project theme and, every frame, keeps the first
 * child, the top-view part, at height 10.1 while leaving its x and z unchanged.
 */
using UnityEngine;

public class DiverArrowController : MonoBehaviour
{
    private GameObject onlyTopView;
    private GameObject onlyThirdView;
    public Material diverArrowBackgroundMaterial;
    public Material diverArrowIconMaterial;

    private void Start()
    {
        diverArrowBackgroundMaterial.color = Managers.projectManager.lighterColor;
        diverArrowIconMaterial.color = Managers.projectManager.darkerColor;

        onlyTopView = transform.GetChild(0).gameObject;
        onlyThirdView = transform.GetChild(1).gameObject;
    }

    private void Update()
    {
        //Hack siempre por encima
        onlyTopView.transform.position = new Vector3(onlyTopView.transform.position.x, 10.1f, onlyTopView.transform.position.z);
    }
}
