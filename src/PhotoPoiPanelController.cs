/*
 * Shows a live feed from the first webcam and, on add, turns the current frame into a photo POI.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotoPoiPanelController : PoiPanelController
{
    private WebCamTexture webCamTexture;

    private void Awake() {
        // Requests 1920x1080 at 30 fps. With no camera, devices is empty and this index throws.
        webCamTexture = new WebCamTexture(WebCamTexture.devices[0].name, 1920, 1080, 30);
        GetComponent<RawImage>().texture = webCamTexture;
    }

    private void OnEnable() {
        webCamTexture.Play();
    }

    private void OnDisable() {
        webCamTexture.Stop();
    }

    protected override void addPoi() {
        Texture2D snapshot = GraphicHelper.getSnapshoot(webCamTexture);
        Managers.poiManager.addPhotoPoi(snapshot);
    }
}
