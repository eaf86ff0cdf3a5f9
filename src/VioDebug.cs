using UnityEngine;

/// <summary>
/// Logs the tracking status and problem every frame.
/// </summary>
public class VioDebug : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        string status_s = Managers.trackingManager.vioController.getTrackingStatusString();        
        string lostReason_s = Managers.trackingManager.vioController.getTrackingProblemString();

        Debug.Log("Status = " + status_s + ", Problem = " + lostReason_s);
    }
}
