/*
 * Holds a point as three float coordinates, ax, ay and az, with an integer id, and turns the point
 * into a Unity Vector3.
 */
using UnityEngine;

namespace Ixvavo.Core.Models
{
    public class AcousticReferencePoint
    {
        public int id;
        public float ax;
        public float ay;
        public float az;
    
        public AcousticReferencePoint() {
            ax = 0;
            ay = 0;
            az = 0;
        }

        public AcousticReferencePoint(float ax, float ay, float az) {
            this.ax = ax;
            this.ay = ay;
            this.az = az;
        }

        /// <summary>
        /// Builds a new Vector3 from ax, ay and az on each call. Neither constructor sets id, so it
        /// stays 0.
        /// </summary>
        public Vector3 ToVector3()
        {
            return new Vector3(ax, ay, az);
        }
    }
}
