/*
 * A UTM position as zone number, zone letter, hemisphere, and north and east distances. Both
 * constructors set all five fields.
 */
using Ixvavo.Core.Enums;

namespace Ixvavo.Core.Models
{
    public class UTMCoordinate
    {
        public int zone;
        public char letter;
        public EMISPHERE emisphere;
        public double northDistance, eastDistance;

        public UTMCoordinate(int _zone, char _letter, EMISPHERE _emisphere, double _northDistance, double _eastDistance)
        {
            zone = _zone;
            letter = _letter;
            emisphere = _emisphere;
            northDistance = _northDistance;
            eastDistance = _eastDistance;
        }

        /// <summary>
        /// Copies each of the five fields from _utm; a null argument throws a
        /// NullReferenceException.
        /// </summary>
        public UTMCoordinate(UTMCoordinate _utm)
        {
            zone = _utm.zone;
            letter = _utm.letter;
            emisphere = _utm.emisphere;
            northDistance = _utm.northDistance;
            eastDistance = _utm.eastDistance;
        }
    }
}
