/*
 * On click, passes its texture to the assigned DrawingCanvas, or logs an error with this object as
 * context.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetSticker : MonoBehaviour
{
    public Texture2D texture;
    public DrawingCanvas drawingCanvas;

    public void OnClick()
    {
        if (drawingCanvas == null)
        {
            Debug.LogError("No DrawingCanvas assigned to button", gameObject);
        }
        else
        {
            drawingCanvas.ToggleSticker(texture);
        }
    }
}
