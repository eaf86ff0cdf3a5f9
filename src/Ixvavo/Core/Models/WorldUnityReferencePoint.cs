using Ixvavo.Core.Enums;
using Ixvavo.Core.Helpers.SRT;
using UnityEngine;

namespace Ixvavo.Core.Models
{
    /// <summary>
    /// Defines the Reference Point that relates the World MAP coordinates with the
    /// Unity coordiante system.
    /// </summary>
    public partial class WorldUnityReferencePoint
    {
        /// <summary>
        /// Stores the World MAP LATITUD and LONGITUD coordinates for this Reference Point.
        /// </summary>
        public GPSCoordinate world_reference_point;

        /// <summary>
        /// Stores the UTM zone for this Reference Point.
        /// </summary>
        public int world_utm_zone;

        /// <summary>
        /// Stores the World MAP EMISPHERE coordinates for this Reference Point.
        /// </summary>
        public EMISPHERE world_utm_emisphere;

        /// <summary>
        /// Stores the Unity point that matches world_reference_point.
        /// </summary>
        public Vector3 unity_reference_point;

        /// <summary>
        ///  Default constructor for WorldUnityReferencePoint
        /// </summary>
        public WorldUnityReferencePoint()
        {
            world_reference_point = null;
            // A zone of -1 with UNKNOW hemisphere marks that no GPS position was given, so no UTM
            // zone has been derived.
            world_utm_zone = -1;
            world_utm_emisphere = EMISPHERE.UNKNOW;
            unity_reference_point = Vector3.zero;
        }

        /// <summary>
        /// Default constructor for WorldUnityReferencePoint
        /// </summary>
        public WorldUnityReferencePoint(GPSCoordinate _worldReferencePoint, Vector3 _unity_reference_point)
        {
            // Zone and hemisphere are derived only when a GPS position is given. Otherwise they
            // get the same unknown markers the default constructor uses.
            if(_worldReferencePoint != null)
            {
                // Zone and hemisphere come from the stored latitude and longitude, so the three
                // fields describe one position.
                UTMCoordinate _refUTMPoints = GeoConverterHelper.dd2utm(_worldReferencePoint.latitude, _worldReferencePoint.longitude);
                world_reference_point = _worldReferencePoint;
                world_utm_zone = _refUTMPoints.zone;
                world_utm_emisphere = _refUTMPoints.emisphere;
                unity_reference_point = _unity_reference_point;
            }
            else 
            {
                world_reference_point = null;
                world_utm_zone = -1;
                world_utm_emisphere = EMISPHERE.UNKNOW;
                // The scene point is kept even without a GPS position.
                unity_reference_point = _unity_reference_point;
            }
        }
    }
}
