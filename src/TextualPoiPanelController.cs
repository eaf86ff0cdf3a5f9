/*
 * Panel that creates a textual POI from its InputField's text. The field is emptied whenever the
 * panel is disabled, including after addPoiAndClose.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextualPoiPanelController : PoiPanelController
{
    private InputField textField;

    private void Awake()
    {
        textField = GetComponent<InputField>();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        //Clearing before closing
        textField.text = "";
    }

    protected override void addPoi()
    {
        Managers.poiManager.addTextualPoi(textField.text);
    }
}
