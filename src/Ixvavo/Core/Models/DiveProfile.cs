/*
 * Holds a dive profile: ids, dates, owner email, itinerary POIs, localized texts and 3D contents.
 * getContentByLanguage picks the text for a chosen language.
 */
using Ixvavo.Core.Helpers.Misc;
using System;
using System.Collections.Generic;

namespace Ixvavo.Core.Models
{
    public class DiveProfile
    {
        public int id;
        public string project;
        public DateTime creation_date;
        public DateTime last_update;

        public int id_underwater_site;
        public string email_user;

        public List<ItineraryPOI> itinerary_pois;
        public List<Content> contents;
        public List<Content3D> contents3D;

        /// <summary>
        /// The ids start at -1 and the lists start empty, so callers can iterate them without null
        /// checks.
        /// </summary>
        public DiveProfile()
        {
            id = -1;
            project = "";
            creation_date = new DateTime();
            last_update = new DateTime();
            id_underwater_site = -1;
            email_user = "";
            itinerary_pois = new List<ItineraryPOI>();
            contents = new List<Content>();
            contents3D = new List<Content3D>();
        }

        /// <summary>
        /// Compares each lang_code, ignoring case, with the code that LanguageHelper gives for the
        /// language. It returns the first match in list order, or null when none matches or the
        /// list is empty.
        /// </summary>
        public Content getContentByLanguage(LanguageHelper.LANGUAGE l)
        {
            foreach (Content contentI in contents)
            {
                if (String.Compare(LanguageHelper.getCodeLanguageString(l), contentI.lang_code, true) == 0)
                    return contentI;
            }

            return null;
        }
    }
}
