/*
 * Lets a two-finger pan drag the top camera across the scene and marks the view as moved by hand.
 * It also installs a capture handler on the shared FingersScript instance that decides, by object
 * name, whether touches on an object are captured.
 */
using DigitalRubyShared;
using UnityEngine;

namespace Ixvavo.Core
{
    namespace Controllers
    {
        [RequireComponent(typeof(FingersScript))]
        public class TouchCameraController : MonoBehaviour
        {
            private PanGestureRecognizer panGesture;

            // Use this for initialization
            void Start()
            {
                CreatePanGesture();
                FingersScript.Instance.CaptureGestureHandler = CaptureGestureHandler;
            }

            private void CreatePanGesture()
            {
                panGesture                          = new PanGestureRecognizer();
                // Only pans with at least two touches drive this gesture.
                panGesture.MinimumNumberOfTouchesToTrack = 2;
                panGesture.StateUpdated             += PanGestureCallback;
                FingersScript.Instance.AddGesture   (panGesture);
            }

            private void PanGestureCallback(GestureRecognizer gesture)
            {
                if(gesture.State == GestureRecognizerState.Executing)
                {
                    // The deltas are divided by 25 and subtracted, so a drag of 50 on X moves the
                    // camera 2 units toward -x. A vertical drag moves the camera along z.
                    float deltaX                    = panGesture.DeltaX / 25;
                    float deltaY                    = panGesture.DeltaY / 25;
                    Vector3 cameraPos               = Managers.environmentManager.topCamera.transform.position;
                    cameraPos.x                     = cameraPos.x - deltaX;
                    cameraPos.z                     = cameraPos.z - deltaY;

                    Managers.environmentManager.topCamera.transform.position    = cameraPos;
                    // Any executing pan switches the view to TOP_VIEW_MODIFIED.
                    Managers.environmentManager.ViewModality = EnvironmentManager.VIEW_MODALITY.TOP_VIEW_MODIFIED;
                }
            }

            /// <summary>
            /// Names starting with PassThrough return false and names starting with NoPass return
            /// true. Any other name returns null, which leaves the decision to FingersScript.
            /// </summary>
            private static bool? CaptureGestureHandler(GameObject obj)
            {
                if (obj.name.StartsWith("PassThrough"))
                {
                    return false;
                }
                else if (obj.name.StartsWith("NoPass"))
                {
                    return true;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
