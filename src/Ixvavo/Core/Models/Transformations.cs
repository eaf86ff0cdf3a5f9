/*
 * Placement data for a model: a flat rotation matrix list, a model scale, a GPS reference point,
 * the UTM zone, letter and hemisphere, a model reference point and per-axis scales.
 * axis_scale_factor starts at (1, 1, 1); the constructor sets only id and the two paths, so
 * rotation_matrix and gps_world_reference_point start null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixvavo.Core.Models
{
    public class Transformations
    {
        public int id;
        [JsonProperty("resource_path")]
        public string web_resource_path;
        public string absolute_cache_resource_pathfolder;
        public List<float> rotation_matrix;
        public float model_scale_factor;
        public GPSCoordinate gps_world_reference_point;
        public int utm_zone_number;
        public string utm_zone_letter, emisphere;
        public UnityEngine.Vector3 model_reference_point;
        public UnityEngine.Vector3 axis_scale_factor = new UnityEngine.Vector3(1f, 1f, 1f);

        public Transformations()
        {
            id = -1;
            web_resource_path = "";
            absolute_cache_resource_pathfolder = "";
        }
    }
}
