/*
 * Keeps the latest ARKit camera pose and tracking state in a static ArkitDataTracking record and
 * shows that state on a status panel. Start replaces the record with defaults, subscribes
 * ARFrameUpdated to the plugin's frame event, activates the ARKit parent object and sets the
 * static isARkitEnabled flag; OnDestroy removes the subscription. Each frame callback first copies
 * the ARKitCamera transform's world position and rotation and the frame's tracking state and
 * reason into the record, which HybridTrackingController reads from its worker thread. It then
 * rewrites the panel's text and color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.iOS;
using Ixvavo.Core.Helpers.Misc;

namespace Ixvavo.Core.Controllers
{
    public partial class ARKitController : MonoBehaviour
    {
        public partial class ArkitDataTracking
        {
            public ARTrackingState tracking_state;
            public ARTrackingStateReason tracking_state_reason;
            public Vector3 position;
            public Quaternion orientation;

            /// <summary>
            /// Until the first frame arrives, readers see an identity pose at the origin, with
            /// state not available and no reason.
            /// </summary>
            public ArkitDataTracking()
            {
                // Default value
                this.position = Vector3.zero;
                this.orientation = Quaternion.identity;
                this.tracking_state = ARTrackingState.ARTrackingStateNotAvailable;
                this.tracking_state_reason = ARTrackingStateReason.ARTrackingStateReasonNone;
            }
        }

        /// <summary>
        /// A class instance, so code that keeps this reference, such as the hybrid tracking record,
        /// sees later frames' values written into the same object until Start replaces it.
        /// </summary>
        public static ARKitController.ArkitDataTracking arkit_data_tracking = new ARKitController.ArkitDataTracking();
        /// <summary>
        /// Start sets this to true; OnDestroy leaves it as it is.
        /// </summary>
        public static bool isARkitEnabled = false;
        /// <summary>
        /// ARKitCamera supplies the pose. panel_arkit_status_info needs an Image on itself and a
        /// Text among its children, or the frame update throws.
        /// </summary>
        public GameObject ARKIT_parent, ARKitCamera, ARCameraManager, panel_arkit_status_info;

        // Use this for initialization
        void Start()
        {
            arkit_data_tracking = new ARKitController.ArkitDataTracking();
            // Frames are only delivered after this subscription. OnDestroy removes it.
            UnityARSessionNativeInterface.ARFrameUpdatedEvent += ARFrameUpdated;
            ARKIT_parent.SetActive(true);
            isARkitEnabled = true;
        }

        void OnDestroy()
        {
            UnityARSessionNativeInterface.ARFrameUpdatedEvent -= ARFrameUpdated;
        }

       /// <summary>
       /// Delegate function invoked by UnityArkitPlugin when new frame is coming from the device camera.
       /// </summary>
       /// <param name="camera">UnityArkitPlugin camera trought which camera information is taken.</param>
        public void ARFrameUpdated(UnityARCamera camera)
        {
            // An exception here, such as from an unassigned object or a missing Text or Image, is
            // logged and the rest of this frame's update is skipped. Record fields already written
            // keep their new values.
            try
            {
                // Update data tracking
                Vector3 position = ARKitCamera.transform.position;
                Quaternion orientation = ARKitCamera.transform.rotation;
                arkit_data_tracking.position = position;
                arkit_data_tracking.orientation = orientation;
                arkit_data_tracking.tracking_state = camera.trackingState;
                arkit_data_tracking.tracking_state_reason = camera.trackingReason;

                /*
                 * Update UI info
                 */
                if (camera.trackingState == ARTrackingState.ARTrackingStateNormal)
                {
                    // The state sets the base text: green for normal, red for not available, and
                    // the color left unchanged for limited. The reason checks below append with
                    // +=, so they must stay after these. Example: limited with excessive motion
                    // gives "ARKIT LIMITED\nEXCESSIVE MOTION" on yellow.
                    panel_arkit_status_info.GetComponentInChildren<Text>().text = "ARKIT OK";
                    panel_arkit_status_info.GetComponent<Image>().color = Color.green;
                }
                if (camera.trackingState == ARTrackingState.ARTrackingStateLimited) panel_arkit_status_info.GetComponentInChildren<Text>().text = "ARKIT LIMITED";
                if (camera.trackingState == ARTrackingState.ARTrackingStateNotAvailable)
                {
                    panel_arkit_status_info.GetComponentInChildren<Text>().text = "ARKIT NOT AVAILABLE";
                    panel_arkit_status_info.GetComponent<Image>().color = Color.red;
                }
                if (camera.trackingReason == ARTrackingStateReason.ARTrackingStateReasonInitializing)
                {
                    panel_arkit_status_info.GetComponentInChildren<Text>().text += "\nINITIALIZING";
                    panel_arkit_status_info.GetComponent<Image>().color = Color.red;
                }
                if (camera.trackingReason == ARTrackingStateReason.ARTrackingStateReasonInsufficientFeatures)
                {
                    panel_arkit_status_info.GetComponentInChildren<Text>().text += "\nINSUFFICIENT FEATURES";
                    panel_arkit_status_info.GetComponent<Image>().color = Color.yellow;
                }
                if (camera.trackingReason == ARTrackingStateReason.ARTrackingStateReasonExcessiveMotion)
                {
                    panel_arkit_status_info.GetComponentInChildren<Text>().text += "\nEXCESSIVE MOTION";
                    panel_arkit_status_info.GetComponent<Image>().color = Color.yellow;
                }
                if (camera.trackingReason == ARTrackingStateReason.ARTrackingStateReasonRelocalizing)
                {
                    panel_arkit_status_info.GetComponentInChildren<Text>().text += "\nRELOCALIZING";
                    panel_arkit_status_info.GetComponent<Image>().color = Color.yellow;
                }
            }
            catch(System.Exception e)
            {
                DebugLogHelper.printLog("ARKitController", "Cannot update ARKit tracking, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
            }
        }

    }
}
