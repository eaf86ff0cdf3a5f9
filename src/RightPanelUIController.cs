/*
 * Wires the right panel's buttons. One opens the HQ camera panel. The other toggles the
 * DiverLineTrackingController on this object and swaps the button sprite to show the new state.
 */
using UnityEngine;
using UnityEngine.UI;


public class RightPanelUIController : MonoBehaviour
{
	public GameObject buttonHqCamera;
	public GameObject buttonLineTracking;

    public GameObject panelHqCamera;

    // Use this for initialization
    void Start ()
	{
		buttonHqCamera.GetComponent<Button> ().onClick.AddListener (callback_openHQCameraPanel);
		buttonLineTracking.GetComponent<Button> ().onClick.AddListener (callback_onButton_linetracking);
	}

	public void callback_onButton_linetracking ()
	{
		// Points are cleared in both directions, after disabling or before enabling, so enabling
		// always starts from an empty set of points.
		if (GetComponent<DiverLineTrackingController> ().enabled)
		{
			buttonLineTracking.GetComponentInChildren<Image> ().sprite = Resources.Load<Sprite> ("ui/images/image_linetracking_disabled");
			GetComponent<DiverLineTrackingController> ().enabled = false;
			GetComponent<DiverLineTrackingController> ().clearPoints ();
		}
		else
		{
			buttonLineTracking.GetComponentInChildren<Image> ().sprite = Resources.Load<Sprite> ("ui/images/image_linetracking_enabled");
			GetComponent<DiverLineTrackingController> ().clearPoints ();
			GetComponent<DiverLineTrackingController> ().enabled = true;
		}
	}

	public void callback_openHQCameraPanel ()
	{
        panelHqCamera.SetActive(true);
	}
}
