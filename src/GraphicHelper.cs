/*
 * Copies camera images into new Texture2D objects: either a webcam frame at the webcam's size, or
 * a Camera rendered offscreen at a requested size.
 */
using UnityEngine;

public static class GraphicHelper
{
    public static Texture2D getSnapshoot(WebCamTexture webCamTexture)
    {
        Texture2D snap = new Texture2D(webCamTexture.width, webCamTexture.height);
        Color[] cameraColorsData = webCamTexture.GetPixels();
        snap.SetPixels(cameraColorsData);
        snap.Apply();
        return snap;
    }

    public static Texture2D getCameraSnapshoot(Camera mCamera, int requestedWidth, int requestedHeight)
    {
        Rect rec = new Rect(0,0,requestedWidth,requestedHeight);
        RenderTexture renderTexture  = new RenderTexture(requestedWidth, requestedHeight, 24);
        Texture2D snap = new Texture2D(requestedWidth, requestedHeight);

        mCamera.targetTexture = renderTexture;
        mCamera.Render();
        RenderTexture.active = renderTexture;
        snap.ReadPixels(rec, 0, 0);
        snap.Apply();

        // The camera target and the active render texture are reset to null before the temporary
        // texture is destroyed, so the camera renders to the screen again.
        mCamera.targetTexture = null;
        RenderTexture.active = null;
        Object.Destroy(renderTexture);
        renderTexture = null;
        return snap;
    }




}
