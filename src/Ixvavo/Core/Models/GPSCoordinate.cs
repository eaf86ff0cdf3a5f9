namespace Ixvavo.Core.Models
{
    public class GPSCoordinate
    {
        public double latitude, longitude, altitude;

        /// <summary>
        /// Leaves every field at 0, which isValid() reports as invalid.
        /// </summary>
        public GPSCoordinate()
        {

        }

        public GPSCoordinate(double _lat, double _long, double _alt)
        {
            this.latitude = _lat;
            this.longitude = _long;
            this.altitude = _alt;
        }

        /// <summary>
        /// Check if the gpsCoordinate is valid. This is, not default values.
        /// </summary>
        /// <returns>True if the coordinate is valid.False otherwise</returns>
        public bool isValid()
        {
            // True if latitude or longitude is non-zero, or altitude is non-zero. Only the
            // all-zero default (0, 0, 0) counts as invalid.
            return !(latitude == 0 && longitude == 0) || !(altitude == 0);
        }
    }
}
