/*
 * Panel that turns the drawing on this GameObject's DrawingCanvas into a sketch POI, sending JPG
 * bytes with the sprite's size. The canvas is cleared whenever the panel is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SketchPoiPanelController : PoiPanelController
{
    private DrawingCanvas drawingCanvas;

    private void Awake()
    {
        drawingCanvas = GetComponent<DrawingCanvas>();
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        //Clearing before closing
        drawingCanvas.ClearCanvas();
    }

    protected override void addPoi()
    {
        // The size comes from the sprite rect, truncated to whole pixels.
        int width = (int) drawingCanvas.imageCanvas.sprite.rect.width;
        int height = (int) drawingCanvas.imageCanvas.sprite.rect.height;
        byte[] imageBytesJPG = drawingCanvas.getImageBytesJPG();
        Managers.poiManager.addSketchPoi(imageBytesJPG, width, height);
    }
}
