/*
 * Rescales every object tagged ZoomInsensitive to follow the top camera's orthographic size,
 * whenever the view modality changes or a POI is created.
 */
using UnityEngine;

public class ZoomInsensitiveObjectsController : MonoBehaviour {

    public int diverArrowScaleFactor = 10;
    public int insensitiveObjectsScaleFactor = 25;
    public GameObject diverArrow;

    GameObject[] zoomInsensitiveObjects;
    // Use this for initialization
	void OnEnable () {
        EventManager.StartListening(Event.VIEW_MODALITY_CHANGED,updateScaleFactor);
        EventManager.StartListening(Event.NEW_POI_CREATED,updateScaleFactor);
	}

    void OnDisable()
    {
        EventManager.StopListening(Event.VIEW_MODALITY_CHANGED,updateScaleFactor);
        EventManager.StopListening(Event.NEW_POI_CREATED,updateScaleFactor);
    }

    void updateScaleFactor()
    {
        float ortographicsSize = Managers.environmentManager.topCamera.orthographicSize;

        // Example: orthographic size 50 with a factor of 25 gives scale 2 on all three axes.
        float insensitiveScale =  ortographicsSize/insensitiveObjectsScaleFactor;

        // The tag is searched again on each event, so newly created POIs are included.
        zoomInsensitiveObjects = GameObject.FindGameObjectsWithTag ("ZoomInsensitive");

        foreach(GameObject obj in zoomInsensitiveObjects)
        {
            obj.transform.localScale = new Vector3(insensitiveScale, insensitiveScale, insensitiveScale);
        }
    }
}
