/*
 * Sketch note record with a comment, sensor values, size, a GPS coordinate, file name parts and a
 * JSON resource_path mapped to web_resource_path. The constructor sets -1 for id and size, keeps
 * the timestamp at DateTime.MinValue, and fills in empty strings and a fresh GPSCoordinate, but
 * leaves sensors_values null.
 */
using Newtonsoft.Json;
using System;

namespace Ixvavo.Core.Models
{
    public class SketchNote
    {
        public int id;
        public DateTime timestamp;
        public string comment;
        public string sensors_values;
        public int width, height;
        public GPSCoordinate gps_coordinate;
        public string filename, fileExtension;
        public string absolute_cache_resource_pathfolder;
        [JsonProperty("resource_path")]
        public string web_resource_path;

        public SketchNote()
        {
            id = -1;
            timestamp = new DateTime();
            comment = "";
            width = -1;
            height = -1;
            web_resource_path = "";
            gps_coordinate = new GPSCoordinate();
            absolute_cache_resource_pathfolder = "";
            filename = "";
            fileExtension = "";
        }
    }
}
