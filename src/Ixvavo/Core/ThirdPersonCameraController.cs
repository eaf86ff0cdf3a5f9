/*
 * Every frame sets this object's local x rotation to 90 plus the device pitch, so a pitch of -30
 * gives 60.
 */
using UnityEngine;

namespace Ixvavo.Core
{
    namespace Controllers
    {
        public class ThirdPersonCameraController : MonoBehaviour
        {
            void Update()
            {
                float pitch = 90 + Managers.deviceManager.getPitch();
                transform.localRotation = Quaternion.Euler(pitch, 0, 0);
            }
        }
    }
}
