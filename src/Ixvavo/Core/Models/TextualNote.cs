/*
 * Text note with a timestamp, comment, sensor values and GPS coordinate. The constructor sets id
 * to -1 and the timestamp to DateTime.MinValue, and fills in empty strings and a fresh
 * GPSCoordinate.
 */
using System;

namespace Ixvavo.Core.Models
{
    public class TextualNote
    {
        public int id;
        public DateTime timestamp;
        public string comment;
        public string sensors_values;
        public GPSCoordinate gps_coordinate;
        public string absolute_cache_resource_pathfolder;

        public TextualNote()
        {
            id = -1;
            timestamp = new DateTime();
            comment = "";
            gps_coordinate = new GPSCoordinate();
            sensors_values = "";
            absolute_cache_resource_pathfolder = "";
        }
    }
}
