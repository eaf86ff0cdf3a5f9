/*
 * Parses a GGA sentence into a GPSCoordinate, taking latitude, longitude and altitude from fixed
 * comma-separated fields 2, 4 and 9. A format other than GPGGA_FORMAT1 returns null, and any parse
 * or index error is logged and also returns null.
 */
using System.Globalization;
using UnityEngine;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Models;

public class NMEAHelper
{

    public enum NMEA_GPGGA_FORMATS { GPGGA_FORMAT1 }

    public static GPSCoordinate getGPSFrom_GPGGA(string gpgga, NMEA_GPGGA_FORMATS format)
    {
        try
        {
            if (format == NMEA_GPGGA_FORMATS.GPGGA_FORMAT1)
            {
                string[] chunks = gpgga.Split(',');

                // NMEA has decimal points, read with the invariant culture whatever the device locale.
                double rawLat = double.Parse(chunks[2], CultureInfo.InvariantCulture);
                double rawLon = double.Parse(chunks[4], CultureInfo.InvariantCulture);
                float altitude = float.Parse(chunks[9], CultureInfo.InvariantCulture);

                // NMEA gives degrees and minutes as ddmm.mmmm. Example: 4530.6000 splits into 45
                // degrees and 30.6 minutes, so finalLat is 45 + 30.6/60 = 45.51.
                int upperLat = (int)(rawLat / 100d);
                int upperLon = (int)(rawLon / 100d);

                double lowerLat = rawLat % 100d;
                double lowerLon = rawLon % 100d;

                double finalLat = upperLat + (lowerLat / 60d);
                double finalLon = upperLon + (lowerLon / 60d);

                return new GPSCoordinate(finalLat, finalLon, altitude);
            }

            return null;
        }
        catch (System.Exception e)
        {
            Debug.Log("ERROR DURING PARSE NMEA STRING, WHAT: " + e);

            return null;
        }

    }
}
