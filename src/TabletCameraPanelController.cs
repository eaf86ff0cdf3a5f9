/*
 * Shows a live camera view and saves photos from it as photo POIs. The source is the device
 * webcam, or the VIO camera rendered into renderTexture when isVioSupported is true at Start;
 * OnEnable refreshes that flag and starts or stops the webcam to match. shoot copies the current
 * frame into a new texture, passes it to the POI manager and shows it as a preview, logging the
 * time each step takes. closePreviewAfterSeconds hides that preview and destroys the texture after
 * showPreviewForSeconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Ixvavo.Core.Helpers.Misc;

public class TabletCameraPanelController : MonoBehaviour
{
    public GameObject lastShootPreview;
    public RawImage lastShootPreviewImage;

    [Range(5f, 60f)]
    public float showPreviewForSeconds = 5f;

    int requestedWidth = 1920;
    int requestedHeight = 1080;

    bool isVioSupported = false;

    WebCamTexture webCamTexture;
    Camera vioCamera;
    RenderTexture renderTexture;

	Stopwatch stopWatch = new Stopwatch();

    void Awake()
    {
        // Uses the first listed device. The 1920x1080 size and 30 fps are requested values.
        webCamTexture = new WebCamTexture(WebCamTexture.devices[0].name, requestedWidth, requestedHeight, 30);
        // Created at the same requested size that getCameraSnapshoot reads back.
        renderTexture = new RenderTexture(requestedWidth, requestedHeight, 24);

    }

    void Start()
    {
        // OnEnable runs before Start, so isVioSupported already holds the tracking manager's
        // answer here.
        if(isVioSupported)
        {
            vioCamera = Managers.trackingManager.vioController.getVioCamera();
            vioCamera.targetTexture = renderTexture;

            GetComponentInChildren<RawImage>().texture = renderTexture;
        }
        else
        {
            GetComponentInChildren<RawImage>().texture = webCamTexture;

        }
    }

    void OnEnable()
    {
        // Re-read on each enable, but the RawImage source chosen in Start does not change
        // afterwards.
        isVioSupported = Managers.trackingManager.isVioSupported();

        lastShootPreview.SetActive(false);
        
        try
        {
            if(!isVioSupported)
            {
                webCamTexture.Play();
            }
        }
        catch(System.Exception e)
        {
            DebugLogHelper.printLog(name,"Cannot start tablet camera, WHAT: " + e,DebugLogHelper.LOG_TYPE.ERROR);
        }
        
    }

    void OnDisable()
    {
        try
        {
            if(!isVioSupported)
                webCamTexture.Stop();
        }
        catch(System.Exception e)
        {
            DebugLogHelper.printLog(name,"Cannot start tablet camera, WHAT: " + e,DebugLogHelper.LOG_TYPE.ERROR);
        }
    }


    /// <summary>
    /// Same flow as shoot, but always reads the webcam.
    /// </summary>
    public void shoot_original()
    {
        stopWatch.Start();

        
        Texture2D snap = GraphicHelper.getSnapshoot(webCamTexture);
        
        Debug.LogFormat("GetSnapshot [{0} milliseconds]", stopWatch.ElapsedMilliseconds);
        // Reset stops the stopwatch and zeroes it, so each following Start measures only one step.
        stopWatch.Reset();
        
        stopWatch.Start();
        Managers.poiManager.addPhotoPoi(snap);
        Debug.LogFormat("AddPhotoPoi [{0} milliseconds]", stopWatch.ElapsedMilliseconds);
        stopWatch.Reset();

        stopWatch.Start();
        setLastShootPreview(snap);
        Debug.LogFormat("setLastShootPreview [{0} milliseconds]", stopWatch.ElapsedMilliseconds);
        stopWatch.Reset();


        stopWatch.Start();
        Debug.LogFormat("Destroy Snapshot [{0} milliseconds]", stopWatch.ElapsedMilliseconds);

        stopWatch.Stop();
        stopWatch.Reset();
    }

    public void shoot()
    {
        stopWatch.Start();
        Texture2D snap;
        if (isVioSupported)
        {
            snap = getCameraSnapshoot();
        }
        else
        {
            snap = GraphicHelper.getSnapshoot(webCamTexture);
        }
        
        Debug.LogFormat("GetSnapshot [{0} milliseconds]", stopWatch.ElapsedMilliseconds);
        stopWatch.Reset();

        stopWatch.Start();
        Managers.poiManager.addPhotoPoi(snap);
        Debug.LogFormat("AddPhotoPoi [{0} milliseconds]", stopWatch.ElapsedMilliseconds);
        stopWatch.Reset();

        stopWatch.Start();
        setLastShootPreview(snap);
        Debug.LogFormat("setLastShootPreview [{0} milliseconds]", stopWatch.ElapsedMilliseconds);
        stopWatch.Reset();


        stopWatch.Start();
        Debug.LogFormat("Destroy Snapshot [{0} milliseconds]", stopWatch.ElapsedMilliseconds);

        stopWatch.Stop();
        stopWatch.Reset();
    }

    public void setLastShootPreview2(Texture2D snap)
    {

        lastShootPreview.SetActive(true);

        StopAllCoroutines();

        StartCoroutine(closePreviewAfterSeconds(snap));

    }

    public void setLastShootPreview(Texture2D snap)
    {
        // The previous preview texture is destroyed first, because StopAllCoroutines below cancels
        // the coroutine that would otherwise have destroyed it.
        Destroy(lastShootPreviewImage.texture);

        lastShootPreviewImage.texture = snap;

        lastShootPreview.SetActive(true);

        // Restarting the coroutine means only the newest preview is timed.
        StopAllCoroutines();

        StartCoroutine(closePreviewAfterSeconds(snap));

    }

    IEnumerator closePreviewAfterSeconds(Texture snap)
    {
        yield return new WaitForSeconds(showPreviewForSeconds);

        lastShootPreview.SetActive(false);

        Destroy(snap);
    }




    /// <summary>
    /// Renders the VIO camera into renderTexture, its target since Start, and reads the pixels
    /// back. The camera target is kept, and renderTexture is left as the active render texture.
    /// </summary>
    public Texture2D getCameraSnapshoot()
    {
        Rect rec = new Rect(0, 0, requestedWidth, requestedHeight);
        
        Texture2D snap = new Texture2D(requestedWidth, requestedHeight);
        vioCamera.Render();
        RenderTexture.active = renderTexture;
        snap.ReadPixels(rec, 0, 0);
        snap.Apply();
         
        return snap;
    }

}
