/*
 * Shows a compass that follows the device manager's compass orientation every frame, in one of two
 * modes set in the Inspector. In the first mode the base turns and a numeric readout is shown; in
 * the second the needle turns over a fixed base. The compass stays hidden from Start until the
 * boot status becomes completed or disabled for debug, and only then are the active children
 * chosen for the mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ixvavo.Core.Controllers
{
    public class CompassUIController : MonoBehaviour
    {
        public enum ROTATION_MODALITY
        {
            ROTATE_BASE,
            ROTATE_NEEDLE
        }

        private GameObject          compass_base;
        private GameObject          needle;
        private GameObject          text;

        public ROTATION_MODALITY    rotationModality;

        private void Awake()
        {
            // Children are fetched by index, so the hierarchy must keep the base, needle and text
            // as the first three children, in that order.
            compass_base        = this.gameObject.transform.GetChild(0).gameObject;
            needle              = this.gameObject.transform.GetChild(1).gameObject;
            text                = this.gameObject.transform.GetChild(2).gameObject;
        }

        private void Start()
        {
            setCompassVisible(false);
        }

        void OnEnable()
        {
            EventManager.StartListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
        }

        void OnDisable()
        {
            EventManager.StopListening(Event.BOOT_STATUS_CHANGED, onBootStatusChanged);
        }

        private void onBootStatusChanged()
        {
            switch (Managers.projectManager.BootStatus)
            {
                case ProjectManager.BOOT_STATUS.BOOT_COMPLETED:
                case ProjectManager.BOOT_STATUS.BOOT_DISABLED_FOR_DEBUG:
                    setCompassVisible(true);
                    break;
            }
        }

        private void Update()
        {
            float compassA                              = Managers.deviceManager.CompassOrientation;
            
            switch (rotationModality)
            {
                case ROTATION_MODALITY.ROTATE_BASE:
                    compass_base.transform.rotation     = Quaternion.Euler(0, 0, compassA);
                    // The format keeps at least two integer digits and up to two decimals, so
                    // 7.456 shows as 07.46 and 123.4 as 123.4.
                    text.GetComponent<Text>().text      = compassA.ToString("00.##") + "°";

                    break;
                case ROTATION_MODALITY.ROTATE_NEEDLE:
                    // The needle turns opposite to the base, so a heading of 30 rotates it to -30
                    // about z.
                    needle.transform.rotation           = Quaternion.Euler(0, 0, -compassA);
                    break;
            }
        }

        private void setCompassVisible(bool visible)
        {
            compass_base.SetActive(visible);

            if (visible)
            {
                setCompassModality();
            }
            else
            {
                needle.SetActive(false);
                text.SetActive(false);
            }
        }

        /// <summary>
        /// The mode is read when the compass becomes visible. Each branch zeroes the piece the
        /// other mode rotates, so no leftover rotation from that mode stays on screen.
        /// </summary>
        private void setCompassModality()
        {
            switch (rotationModality)
            {
                case ROTATION_MODALITY.ROTATE_BASE:
                    needle.SetActive                    (false);
                    text.SetActive                      (true);
                    needle.transform.rotation           = Quaternion.Euler                    (0, 0, 0);
                    break;
                case ROTATION_MODALITY.ROTATE_NEEDLE:
                    needle.SetActive                    (true);
                    text.SetActive                      (false);
                    compass_base.transform.rotation     = Quaternion.Euler(0, 0, 0);
                    break;
            }
        }
    }
}
