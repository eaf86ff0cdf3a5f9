/*
 * Converts WGS84 latitude and longitude to UTM and to scene positions, and back. dd2utm projects a
 * point in its own zone, while gps2unity and unity2gps project both the point and the world
 * reference point in the reference's zone and hemisphere, so their difference is in metres on one
 * grid. That difference becomes x (east), z (north) and y (altitude), added to the reference's
 * unity point. gps2unity fills a missing reference through its ref parameter, so the first point
 * converted sets the origin for later calls. fromUTM inverts toUTM for unity2gps.
 */
using System;
using Ixvavo.Core.Enums;
using Ixvavo.Core.Models;
using UnityEngine;

namespace Ixvavo.Core.Helpers.SRT
{
    /// <summary>
    /// Conversions between GPS (WGS84 decimal degrees), UTM and the Unity scene, where x points
    /// east, z north and y up. Pure functions, safe from the board threads.
    /// </summary>
    public class GeoConverterHelper
    {
        // WGS84 ellipsoid and the UTM scale factor on the central meridian.
        private const double A = 6378137.0;
        private const double F = 1 / 298.257223563;
        private const double K0 = 0.9996;
        /// <summary>
        /// First eccentricity squared of the ellipsoid; EP2 below is the second eccentricity
        /// squared.
        /// </summary>
        private const double E2 = F * (2 - F);
        private const double EP2 = E2 / (1 - E2);
        /// <summary>
        /// Puts the central meridian at easting 500000, so eastings across a zone stay positive.
        /// </summary>
        private const double FALSE_EASTING = 500000.0;
        private const double FALSE_NORTHING_SOUTH = 10000000.0;
        private const string BAND_LETTERS = "CDEFGHJKLMNPQRSTUVWXX";

        /// <summary>
        /// UTM coordinate of a WGS84 point, in its own zone (with the Norway and Svalbard
        /// exceptions), latitude band and hemisphere.
        /// </summary>
        public static UTMCoordinate dd2utm(double lat, double lon)
        {
            int zone = getZoneNumber(lat, lon);
            // Latitude 0 counts as north.
            EMISPHERE emisphere = lat >= 0 ? EMISPHERE.NORTH : EMISPHERE.SOUTH;
            double northing, easting;
            toUTM(lat, lon, zone, emisphere, out northing, out easting);
            return new UTMCoordinate(zone, getBandLetter(lat), emisphere, northing, easting);
        }

        /// <summary>
        /// The GPS point in the scene: its UTM offset from the world reference point (computed in
        /// the reference point's zone) plus the reference's unity point; y is the altitude offset.
        /// Without a world reference point, this GPS point becomes the reference at the scene
        /// origin.
        /// </summary>
        public static Vector3 gps2unity(GPSCoordinate gps, ref WorldUnityReferencePoint worldUnityReferencePoint)
        {
            // The reference is replaced when either the wrapper or its GPS point is missing.
            if (worldUnityReferencePoint == null || worldUnityReferencePoint.world_reference_point == null)
            {
                // The altitude is copied too, so this first point maps to y = 0 plus the zero
                // unity point.
                worldUnityReferencePoint = new WorldUnityReferencePoint(new GPSCoordinate(gps.latitude, gps.longitude, gps.altitude), Vector3.zero);
            }
            GPSCoordinate reference = worldUnityReferencePoint.world_reference_point;
            int zone = getReferenceZone(worldUnityReferencePoint);
            EMISPHERE emisphere = getReferenceEmisphere(worldUnityReferencePoint);

            double refNorthing, refEasting, northing, easting;
            // The reference is re-projected on each call; only its zone and hemisphere are cached
            // in the reference object.
            toUTM(reference.latitude, reference.longitude, zone, emisphere, out refNorthing, out refEasting);
            toUTM(gps.latitude, gps.longitude, zone, emisphere, out northing, out easting);

            // The subtraction is done in double before the float cast. Absolute northings in the
            // millions would lose centimetres as floats.
            return new Vector3((float)(easting - refEasting), (float)(gps.altitude - reference.altitude), (float)(northing - refNorthing))
                + worldUnityReferencePoint.unity_reference_point;
        }

        /// <summary>
        /// Inverse of gps2unity; null when there is no world reference point.
        /// </summary>
        public static GPSCoordinate unity2gps(Vector3 unityPosition, WorldUnityReferencePoint worldUnityReferencePoint)
        {
            if (worldUnityReferencePoint == null || worldUnityReferencePoint.world_reference_point == null)
                return null;

            GPSCoordinate reference = worldUnityReferencePoint.world_reference_point;
            int zone = getReferenceZone(worldUnityReferencePoint);
            EMISPHERE emisphere = getReferenceEmisphere(worldUnityReferencePoint);
            Vector3 offset = unityPosition - worldUnityReferencePoint.unity_reference_point;

            double refNorthing, refEasting, lat, lon;
            toUTM(reference.latitude, reference.longitude, zone, emisphere, out refNorthing, out refEasting);
            // The scene offset is added in the reference's zone, so the inverse uses that same
            // zone and hemisphere.
            fromUTM(refNorthing + offset.z, refEasting + offset.x, zone, emisphere, out lat, out lon);
            return new GPSCoordinate(lat, lon, reference.altitude + offset.y);
        }

        /// <summary>
        /// North-east-depth offset to the scene: (east, -depth, north) plus the origin.
        /// </summary>
        public static Vector3 ned2unity(Vector3 northEastDepth, Vector3 origin)
        {
            // Example: north 2, east 3, depth 5 gives (3, -5, 2) plus origin.
            return new Vector3(northEastDepth.y, -northEastDepth.z, northEastDepth.x) + origin;
        }

        private static int getReferenceZone(WorldUnityReferencePoint point)
        {
            // A stored zone of 0 or less means none, and the zone is derived from the reference
            // point.
            if (point.world_utm_zone > 0) return point.world_utm_zone;
            return getZoneNumber(point.world_reference_point.latitude, point.world_reference_point.longitude);
        }

        private static EMISPHERE getReferenceEmisphere(WorldUnityReferencePoint point)
        {
            // UNKNOW falls back to the sign of the reference latitude.
            if (point.world_utm_emisphere != EMISPHERE.UNKNOW) return point.world_utm_emisphere;
            return point.world_reference_point.latitude >= 0 ? EMISPHERE.NORTH : EMISPHERE.SOUTH;
        }

        private static int getZoneNumber(double lat, double lon)
        {
            // Longitude brought into [-180, 180).
            lon = ((lon + 180) % 360 + 360) % 360 - 180;
            // Example: longitude 12.5 gives floor(192.5 / 6) + 1 = 33.
            int zone = (int)Math.Floor((lon + 180) / 6) + 1;
            // Southwest Norway: for example, latitude 60, longitude 5 would be zone 31 but becomes
            // 32.
            if (lat >= 56 && lat < 64 && lon >= 3 && lon < 12) zone = 32;
            // Svalbard uses only the odd zones 31, 33, 35 and 37 between 72 N and 84 N.
            if (lat >= 72 && lat < 84)
            {
                if (lon >= 0 && lon < 9) zone = 31;
                else if (lon >= 9 && lon < 21) zone = 33;
                else if (lon >= 21 && lon < 33) zone = 35;
                else if (lon >= 33 && lon < 42) zone = 37;
            }
            return zone;
        }

        /// <summary>
        /// 8-degree latitude band from C (80 S) to X (72 N to 84 N); 'Z' outside the UTM limits.
        /// </summary>
        private static char getBandLetter(double lat)
        {
            if (lat < -80 || lat > 84) return 'Z';
            // Example: latitude 45 gives floor(125 / 8) = 15, which is 'T'. The Min keeps latitude
            // 84 itself on the last letter.
            return BAND_LETTERS[Math.Min((int)Math.Floor((lat + 80) / 8), BAND_LETTERS.Length - 1)];
        }

        private static double centralMeridian(int zone)
        {
            // Example: zone 33 gives 32 * 6 - 180 + 3 = 15 degrees.
            return (zone - 1) * 6 - 180 + 3;
        }

        private static double meridianArc(double phi)
        {
            double e4 = E2 * E2, e6 = e4 * E2;
            // Distance along the meridian from the equator to latitude phi (in radians), as a
            // series in the eccentricity.
            return A * ((1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256) * phi
                - (3 * E2 / 8 + 3 * e4 / 32 + 45 * e6 / 1024) * Math.Sin(2 * phi)
                + (15 * e4 / 256 + 45 * e6 / 1024) * Math.Sin(4 * phi)
                - (35 * e6 / 3072) * Math.Sin(6 * phi));
        }

        /// <summary>
        /// Transverse Mercator projection (series to the sixth order) in the given zone.
        /// </summary>
        private static void toUTM(double lat, double lon, int zone, EMISPHERE emisphere, out double northing, out double easting)
        {
            double phi = lat * Math.PI / 180;
            double dLon = lon - centralMeridian(zone);
            // The same double modulo as in getZoneNumber. C# % keeps the dividend's sign, so +360
            // is needed before the second %. Example: zone 1 (meridian -177) with longitude 179
            // gives 356, which becomes -4.
            dLon = ((dLon + 180) % 360 + 360) % 360 - 180;
            double sinPhi = Math.Sin(phi), cosPhi = Math.Cos(phi), tanPhi = Math.Tan(phi);

            double n = A / Math.Sqrt(1 - E2 * sinPhi * sinPhi);
            double t = tanPhi * tanPhi;
            double c = EP2 * cosPhi * cosPhi;
            // Longitude offset in radians, scaled by cos(latitude).
            double a = cosPhi * dLon * Math.PI / 180;

            // On the central meridian a is 0, so easting is exactly 500000.
            easting = K0 * n * (a + (1 - t + c) * Math.Pow(a, 3) / 6
                + (5 - 18 * t + t * t + 72 * c - 58 * EP2) * Math.Pow(a, 5) / 120) + FALSE_EASTING;
            northing = K0 * (meridianArc(phi) + n * tanPhi * (a * a / 2
                + (5 - t + 9 * c + 4 * c * c) * Math.Pow(a, 4) / 24
                + (61 - 58 * t + t * t + 600 * c - 330 * EP2) * Math.Pow(a, 6) / 720));
            // Southern northings are offset so they stay positive: the equator reads 10000000 in
            // the south.
            if (emisphere == EMISPHERE.SOUTH) northing += FALSE_NORTHING_SOUTH;
        }

        private static void fromUTM(double northing, double easting, int zone, EMISPHERE emisphere, out double lat, out double lon)
        {
            double x = easting - FALSE_EASTING;
            // Removes the southern false northing that toUTM added, so y is metres from the
            // equator.
            double y = emisphere == EMISPHERE.SOUTH ? northing - FALSE_NORTHING_SOUTH : northing;
            double e4 = E2 * E2, e6 = e4 * E2;

            // Footpoint estimate: the northing divided by the first meridianArc coefficient, in
            // radians.
            double mu = (y / K0) / (A * (1 - E2 / 4 - 3 * e4 / 64 - 5 * e6 / 256));
            double e1 = (1 - Math.Sqrt(1 - E2)) / (1 + Math.Sqrt(1 - E2));
            // Series correction from mu to the footpoint latitude phi1.
            double phi1 = mu + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * mu)
                + (21 * e1 * e1 / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * mu)
                + (151 * Math.Pow(e1, 3) / 96) * Math.Sin(6 * mu)
                + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * mu);

            double sinPhi1 = Math.Sin(phi1), cosPhi1 = Math.Cos(phi1), tanPhi1 = Math.Tan(phi1);
            double c1 = EP2 * cosPhi1 * cosPhi1;
            double t1 = tanPhi1 * tanPhi1;
            double n1 = A / Math.Sqrt(1 - E2 * sinPhi1 * sinPhi1);
            // Meridional radius of curvature at phi1; n1 above is the prime-vertical radius.
            double r1 = A * (1 - E2) / Math.Pow(1 - E2 * sinPhi1 * sinPhi1, 1.5);
            // Easting offset from the central meridian, scaled to radians at phi1.
            double d = x / (n1 * K0);

            double phi = phi1 - (n1 * tanPhi1 / r1) * (d * d / 2
                - (5 + 3 * t1 + 10 * c1 - 4 * c1 * c1 - 9 * EP2) * Math.Pow(d, 4) / 24
                + (61 + 90 * t1 + 298 * c1 + 45 * t1 * t1 - 252 * EP2 - 3 * c1 * c1) * Math.Pow(d, 6) / 720);
            // Dividing by cos(phi1) turns the along-parallel distance back into a longitude
            // difference.
            double dLon = (d - (1 + 2 * t1 + c1) * Math.Pow(d, 3) / 6
                + (5 - 2 * c1 + 28 * t1 - 3 * c1 * c1 + 8 * EP2 + 24 * t1 * t1) * Math.Pow(d, 5) / 120) / cosPhi1;

            lat = phi * 180 / Math.PI;
            // The result is relative to the given zone's meridian, so it may lie outside that
            // zone's own 6-degree strip.
            lon = centralMeridian(zone) + dLon * 180 / Math.PI;
        }
    }
}
