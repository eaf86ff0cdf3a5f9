/*
 * Drives one POI marker that has separate top-view and third-view parts. Start tints the shared
 * general and photo materials with the project colours. Every frame, Update turns the third-view
 * part to face the third-person camera horizontally, rotates the top-view part by the compass
 * orientation, and pins it at height 10. SetPhotoPoi and SetFirstPoi swap in the materials for
 * photo POIs and for the first POI.
 */
using UnityEngine;

public class PoiController : MonoBehaviour
{

    public GameObject onlyTopView;
    public GameObject onlyThirdView;
    public GameObject topViewBackground;
    public GameObject topViewIcon;
    public Material generalPoiBackgroundMaterial;
    public Material generalPoiIconMaterial;
    public Material photoPoiBackgroundMaterial;
    public Material photoPoiIconMaterial;
    public Material photoPoi3dMaterial;
    public Material photoPoi3dIconMaterial;
    public Material firstPoiIconMaterial;
    // Start is called before the first frame update
    void Start()
    {
        // These lines change the material assets themselves, so every renderer using them picks up
        // the colour, not just this marker.
        generalPoiBackgroundMaterial.color = Managers.projectManager.lighterColor;
        photoPoiBackgroundMaterial.color = Managers.projectManager.lighterColor;
        generalPoiIconMaterial.color = Managers.projectManager.darkerColor;
        photoPoiIconMaterial.color = Managers.projectManager.darkerColor;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 tgtPos = Managers.environmentManager.thirdPersonCamera.transform.position;
        // Using the marker's own height as the target's y limits LookAt to a turn about the
        // vertical axis, so the part never tilts toward the camera.
        tgtPos.y = onlyThirdView.transform.position.y;
        onlyThirdView.transform.LookAt(tgtPos);
        //updating onlytopview rotation to point the pc north
        onlyTopView.transform.rotation = Quaternion.Euler(0, Managers.deviceManager.CompassOrientation, 0);
        //updating onlytopview heigth to preserve it similar to onlythirdview
        onlyTopView.transform.position = new Vector3(onlyTopView.transform.position.x, 10, onlyTopView.transform.position.z);
    }
    public void SetPhotoPoi()
    {
        topViewBackground.GetComponent<Renderer>().material = photoPoiBackgroundMaterial;
        topViewIcon.GetComponent<Renderer>().material = photoPoiIconMaterial;
        // onlyThirdView needs at least five children, each with a Renderer. The first three get
        // photoPoi3dMaterial and the fourth and fifth get photoPoi3dIconMaterial.
        onlyThirdView.transform.GetChild(0).gameObject.GetComponent<Renderer>().material = photoPoi3dMaterial;
        onlyThirdView.transform.GetChild(1).gameObject.GetComponent<Renderer>().material = photoPoi3dMaterial;
        onlyThirdView.transform.GetChild(2).gameObject.GetComponent<Renderer>().material = photoPoi3dMaterial;
        onlyThirdView.transform.GetChild(3).gameObject.GetComponent<Renderer>().material = photoPoi3dIconMaterial;
        onlyThirdView.transform.GetChild(4).gameObject.GetComponent<Renderer>().material = photoPoi3dIconMaterial;
    }
    public void SetFirstPoi()
    {
        // Only the top-view icon changes; a later SetPhotoPoi call overwrites this material.
        topViewIcon.GetComponent<Renderer>().material = firstPoiIconMaterial;
    }
}
