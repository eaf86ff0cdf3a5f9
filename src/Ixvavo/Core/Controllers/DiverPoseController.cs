/*
 * Each frame, places the diver at the tracking manager's position, or shows an alert and leaves
 * the diver in place when that position is over 1000 units from the origin. It then turns the
 * diver to the compass heading about the vertical axis.
 */
using UnityEngine;

namespace Ixvavo.Core.Controllers
{
    public class DiverPoseController : MonoBehaviour
    {
        public GameObject diver;
        public AlertPanelController alertPanelController;

        void Start()
        {

        }

        /// <summary>
        /// Updating the position from tracking and the rotation from accelerometer.
        /// </summary>
        void Update()
        {
            // Updating position
            Vector3 diver_position = Managers.trackingManager.getPosition();
            // Example: (800, 0, 700) has magnitude about 1063, so the alert shows and the position
            // is ignored.
            if (diver_position.magnitude > 1000)
            {
                alertPanelController.setAlertMessage("Position data too far from the current Underwater Site");
            } else
            {
                alertPanelController.cancelAlertMessage();
                diver.transform.position = diver_position;
            }

            // Calculating heading from compass
            diver.transform.rotation = Quaternion.Euler(0, Managers.deviceManager.CompassOrientation, 0);
        }
    }
}
