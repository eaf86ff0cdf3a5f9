using System.Collections;
using UnityEngine;

namespace Ixvavo.Core.Controllers
{
    /// <summary>
    /// Device directions: 
    ///     North --> 0
    ///     South --> 180
    ///     West --> -90/270
    ///     East --> 90
    /// </summary>
    public class DeviceOrientationController : MonoBehaviour
    {
        /// <summary>
        /// Smothing factor for device headings.
        /// </summary>
        [Range(0.05f ,1f)]
        public float smoothingFactor = 0.95f;
        /// <summary>
        /// True smooth device headings.
        /// </summary>
        public bool smooth = false;
        /// <summary>
        /// Update frequency in seconds
        /// </summary>
        private float waitForSeconds;
        /// <summary>
        /// Supporto variables for smoothing device headings.
        /// </summary>
        private float lastSin = -2, lastCos = -2;

        void Start()
        {
            smooth = true;
            StartCoroutine(init());
        }

        void Update()
        {
            // Flips the sign of z and w to convert the gyro attitude into Unity's coordinate
            // handedness.
            Managers.deviceManager.GyroOrientation = GyroToUnity(Input.gyro.attitude);
            updateCompassOrientation();
        }

        /// <summary>
        /// Get the compass orientation updated.
        /// </summary>
        private void updateCompassOrientation()
        {
            if (smooth)
            {
                Managers.deviceManager.CompassOrientation = smoothCompass(Input.compass.magneticHeading);
            }
            else
            {
                Managers.deviceManager.CompassOrientation = Input.compass.magneticHeading;
            }
        }

        /// <summary>
        /// Interpolate with previous angle.
        /// </summary>
        /// <param name="compassAngle">New angle.</param>
        /// <returns>Interpolated angle between smoothingFactor * compass previous value  + (1 - smoothingFactor) * compassAngle.</returns>
        private float smoothCompass(float compassAngle)
        {
            //Transform angle from degree to radians
            compassAngle *= Mathf.Deg2Rad;
            //Initialize lastSin and lastCos, if these values haven't
            //been assigned anything. Else, average.
            if (lastSin == -2 && lastCos == -2)
            {
                lastSin = Mathf.Sin(compassAngle);
                lastCos = Mathf.Cos(compassAngle);
                return compassAngle * Mathf.Rad2Deg;
            }
            else
            {
                //Compute the sine and cosine sum
                lastSin = smoothingFactor * lastSin + (1 - smoothingFactor) * Mathf.Sin(compassAngle);
                lastCos = smoothingFactor * lastCos + (1 - smoothingFactor) * Mathf.Cos(compassAngle);

                /**
                 * Compute the new angle using arctangent with rectangular 
                 * coordinates x = lastCos and y = lastSin  
                 * y
                 * ^
                 * |  /
                 * | / angle
                 * |/-->---> x
                 */
                float smoothAngle = Mathf.Atan2(lastSin, lastCos) * Mathf.Rad2Deg;
                //return the new angle to a rounded value.
                return Mathf.Round(smoothAngle);//return the new angle to a rounded value.
            }
        }

        /// <summary>
        /// Enables the location, compass and gyro sensors. Compass headings depend on location
        /// services being started.
        /// </summary>
        private IEnumerator init()
        {
            Input.location.Start();
            Input.compass.enabled = true;
            Input.gyro.enabled = true;
            yield break;
        }

        private static Quaternion GyroToUnity(Quaternion q)
        {
            return new Quaternion(q.x, q.y, -q.z, -q.w);
        }
    }
}
