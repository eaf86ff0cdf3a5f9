/*
 * Shows a text panel with the tracking mode, the tracked position in north-east-down form and its
 * GPS conversion, refreshed every frame. The panel's children stay hidden from Start until a
 * BOOT_STATUS_CHANGED event reports a completed boot or the debug bypass.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixvavo.Core.Models;
using Ixvavo.Core.Enums;
using Ixvavo.Core.Helpers;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Helpers.SRT;

public class PositionPanelController : MonoBehaviour
{
    Text positionText;

	void Start ()
    {
        positionText = GetComponentInChildren<Text>();
        setPanelVisible(false);
    }
		
    void OnEnable()
    { 
        EventManager.StartListening(Event.BOOT_STATUS_CHANGED,onBootStatusChanged);
    }

    void OnDisable()
    {
        EventManager.StopListening(Event.BOOT_STATUS_CHANGED,onBootStatusChanged);
    }

    void onBootStatusChanged()
    {
        switch (Managers.projectManager.BootStatus)
        {
            // Other boot states are ignored, and nothing here hides the panel again once it is
            // shown.
            case ProjectManager.BOOT_STATUS.BOOT_DISABLED_FOR_DEBUG: case ProjectManager.BOOT_STATUS.BOOT_COMPLETED:
                setPanelVisible(true);
                break;
        }
    }

    void setPanelVisible(bool visible)
    {
        foreach(Transform child in transform)
        {
            child.gameObject.SetActive(visible);
        }
    }

	// Update is called once per frame
	void Update () {

        // Update keeps running while the panel is hidden, because only the children are
        // deactivated.
        Vector3 position = Managers.trackingManager.getPosition();

        string trackingMode;
        switch (Managers.trackingManager.TrackingMode)
        {
            case TrackingManager.TRACKING_MODE.ONLY_ACOUSTIC: trackingMode = "Acoustic"; break;
            case TrackingManager.TRACKING_MODE.ONLY_VIO: trackingMode = "VIO"; break;
            case TrackingManager.TRACKING_MODE.HYBRID: trackingMode = "Hybrid"; break;                                                          
            case TrackingManager.TRACKING_MODE.HYBRID_2: trackingMode = "Hybrid2"; break;                                                          
            default: trackingMode = ""; break;
        }

        // GPS is computed from the raw Unity position, before the acoustic offset below is
        // subtracted.
        GPSCoordinate gps = GeoConverterHelper.unity2gps(position, Managers.environmentManager.worldUnityReferencePoint);
        
        string latitude = "NA", longitude = "NA";
        if (gps != null)
        {
            // The format gives up to three integer digits and seven decimals. Example: 45.51
            // prints as 45.5100000.
            latitude = gps.latitude.ToString("##0.0000000");
            longitude = gps.longitude.ToString("##0.0000000");
        }

        IxvavoSettings.COMPUTER_BOARD_TYPE computerBoardType = Managers.projectManager.ixvavoSettings.computerBoardType;

        // The offset applies only outside VIO-only mode and for board types other than WSENSE. The
        // y component is left unchanged.
        if (Managers.trackingManager.TrackingMode != TrackingManager.TRACKING_MODE.ONLY_VIO && computerBoardType != IxvavoSettings.COMPUTER_BOARD_TYPE.WSENSE)
        {
            position.x -= Managers.projectManager.AcousticReferencePoint.x;
            position.z -= Managers.projectManager.AcousticReferencePoint.z;
        }
 
        // Unity axes map to NED as N = z, E = x and D = -y. Example: position (3, -2, 5) prints
        // N=5.00 E=3.00 D=2.00.
        positionText.text = trackingMode + 
                            string.Format(" Tracking\nNED: N={0} E={1} D={2}\nGPS: lat = {3} lon = {4}", position.z.ToString("##0.00"), 
                                                                                  position.x.ToString("##0.00"), (-position.y).ToString("##0.00"),
                                                                                  latitude, longitude);
	}

}
