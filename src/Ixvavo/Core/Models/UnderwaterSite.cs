/*
 * Underwater site record with area, depth, GPS and acoustic reference points, an image, contents
 * and dive profiles. The constructor sets -1 for the numbers and creates each nested object and
 * list, so none starts null.
 */
using Ixvavo.Core.Helpers.Misc;
using System.Collections.Generic;

namespace Ixvavo.Core.Models
{
    public class UnderwaterSite
    {
        public int id;
        public float size_area;
        public float max_depth;
        public GPSCoordinate gps_coordinate;
        public AcousticReferencePoint acoustic_ref_point;
        public Image image;
        public List<Content> contents;
        public int id_place;
        public List<DiveProfile> dive_profiles;

        public UnderwaterSite() {
            id = -1;
            id_place = -1;
            size_area = -1;
            max_depth = -1;
            gps_coordinate = new GPSCoordinate();
            acoustic_ref_point = new AcousticReferencePoint();
            image = new Image();
            dive_profiles = new List<DiveProfile>();
            contents = new List<Content>();
        }

        /// <summary>
        /// Converts the language to its code string and returns the first content whose lang_code
        /// matches it ignoring case, such as "en" against "EN". It returns null when nothing
        /// matches, including when the list is empty.
        /// </summary>
        public Content getContentByLanguage(LanguageHelper.LANGUAGE l)
        {
            foreach (Content c in contents)
            {
                if (string.Compare(LanguageHelper.getCodeLanguageString(l), c.lang_code, true) == 0) return c;
            }
            return null;
        }
    }
}
