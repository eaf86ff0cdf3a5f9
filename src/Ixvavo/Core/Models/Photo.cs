/*
 * Photo record with capture metadata, a GPS coordinate, file name parts and a JSON resource_path
 * mapped to web_resource_path. The constructor stamps the creation time with DateTime.Now, sets -1
 * for id and size, and fills in empty strings and a fresh GPSCoordinate; web_resource_path stays
 * null.
 */
using Newtonsoft.Json;
using System;

namespace Ixvavo.Core.Models
{
    public class Photo
    {
        public int id;
        public DateTime timestamp;
        public string type, comment, sensors_values;
        public int width, height;
        public GPSCoordinate gps_coordinate;
        public string filename, fileExtension;
        [JsonProperty("resource_path")]
        public string web_resource_path;
        public string absolute_cache_resource_pathfolder;

        public Photo()
        {
            id = -1;
            timestamp = DateTime.Now;
            type = "";
            comment = "";
            sensors_values = "";
            width = -1;
            height = -1;
            gps_coordinate = new GPSCoordinate();
            filename = "";
            fileExtension = "";
            absolute_cache_resource_pathfolder = "";
        }
    }
}
