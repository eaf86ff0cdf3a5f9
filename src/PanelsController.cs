/*
 * Shows modal panels inside a shared container with a background and an optional icon. Each open
 * method turns on the container, background and icon, then sets the icon sprite or hides the icon,
 * and activates the requested panel. The three POI variants also record the matching controller in
 * poiPanelController. closeAllPanels hides the container, the background, the icon and each direct
 * child of panels. Awake caches the child panels' controllers and then closes everything.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelsController : MonoBehaviour
{
    public GameObject panels;
    public GameObject background;
    public GameObject panelIcon;
    public GameObject externalCameraPanel;
    public GameObject tabletCameraPanel;
    public GameObject bootPanel;
    public GameObject poiInfoPanel;
    public GameObject textualPoiPanel;
    public GameObject sketchPoiPanel;
    public GameObject photoPoiPanel;
    public PoiInfoPanelController poiInfoPanelController { get; private set; }
    public TabletCameraPanelController tabletCameraPanelController { get; private set; }
    public PoiPanelController poiPanelController { get; private set; }

    public DiveProfileSelectionPanelController diveProfileSelectionPanelController;

    private PoiPanelController textualPoiPanelController;
    private PoiPanelController sketchPoiPanelController;
    private PoiPanelController photoPoiPanelController;
    private Image panelIconImage;

    void Awake()
    {
        // Index 1 is the second Image in GetComponentsInChildren order, a list that includes
        // panelIcon itself. With fewer than two Images this throws.
        panelIconImage = panelIcon.GetComponentsInChildren<Image>()[1];
        textualPoiPanelController = textualPoiPanel.GetComponent<PoiPanelController>();
        sketchPoiPanelController = sketchPoiPanel.GetComponent<PoiPanelController>();
        photoPoiPanelController = photoPoiPanel.GetComponent<PoiPanelController>();
        poiInfoPanelController = poiInfoPanel.GetComponent<PoiInfoPanelController>();
        tabletCameraPanelController = tabletCameraPanel.GetComponent<TabletCameraPanelController>();

        // Awake runs before any Start, so the panels begin hidden.
        closeAllPanels();
    }

    public void openTabletCameraPanel(Sprite iconSprite)
    {
        openPanel(tabletCameraPanel, iconSprite);
    }

    public void openExternalCameraPanel(Sprite iconSprite)
    {
        openPanel(externalCameraPanel, iconSprite);
    }


    public void openTextualPoiPanel(Sprite iconSprite)
    {
        // Recording the current controller lets callers reach the open POI panel's addPoiAndClose
        // through one property.
        poiPanelController = textualPoiPanelController;
        openPanel(textualPoiPanel, iconSprite);
    }

    public void openSketchPoiPanel(Sprite iconSprite)
    {
        poiPanelController = sketchPoiPanelController;
        openPanel(sketchPoiPanel, iconSprite);
    }

    public void openPhotoPoiPanel(Sprite iconSprite)
    {
        poiPanelController = photoPoiPanelController;
        openPanel(photoPoiPanel, iconSprite);
    }

    public void openBootPanel()
    {
        // With no sprite, openPanel hides the icon again after setBackgroundEnabled has turned it
        // on.
        bootPanel.SetActive(true);
        openPanel(bootPanel);
    }

    public void openPoiInfoPanel(Sprite iconSprite)
    {
        openPanel(poiInfoPanel, iconSprite);
    }

    private void openPanel(GameObject panel, Sprite iconSprite = null)
    {
        setBackgroundEnabled(true);
        // setBackgroundEnabled has just switched the icon on, so a null sprite must switch it off
        // again. A non-null sprite keeps it on with the new image.
        if (iconSprite == null)
        {
            panelIcon.SetActive(false);
        }
        else
        {
            panelIconImage.sprite = iconSprite;
        }
        panel.SetActive(true);

    }

    private void closePanel(GameObject panel)
    {
        panel.SetActive(false);
        setBackgroundEnabled(false);
    }

    public void closeAllPanels()
    {
        setBackgroundEnabled(false);
        // Only direct children of panels are deactivated. Deeper objects keep their own active
        // flags but are hidden with their parent.
        foreach (Transform panel in panels.transform)
        {
            panel.gameObject.SetActive(false);
        }
    }

    private void setBackgroundEnabled(bool enabled)
    {
        panels.SetActive(enabled);
        background.SetActive(enabled);
        panelIcon.SetActive(enabled);
    }
}
