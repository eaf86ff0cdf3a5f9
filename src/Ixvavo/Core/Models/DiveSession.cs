/*
 * Holds one dive session's metadata, device and log file, along with its photos, sketch notes and
 * textual notes. The constructor uses -1 for ids and duration and fills in empty strings, fresh
 * nested objects and empty lists, leaving only type null.
 */
using Ixvavo.Core.Models;
using System;
using System.Collections.Generic;

namespace Ixvavo.Core.Models
{
    public class DiveSession
    {
        public int cloud_id, cloud_id_dive_profile;
        public string cloud_project, absolute_basepath, keystring_name, type;
        public DateTime dive_date;
        public int duration;
        public Device device;
        public string email_user;
        public Log log;
        public List<Photo> photos;
        public List<SketchNote> sketchNotes;
        public List<TextualNote> textualNotes;

        public DiveSession()
        {
            cloud_id = -1;
            cloud_id_dive_profile = -1;
            cloud_project = "";
            absolute_basepath = "";
            keystring_name = "";
            // The default DateTime, equal to DateTime.MinValue, stands for an unset date.
            dive_date = new DateTime();
            duration = -1;
            device = new Device();
            email_user = "";
            log = new Log();
            photos = new List<Photo>();
            sketchNotes = new List<SketchNote>();
            textualNotes = new List<TextualNote>();
        }

    }
}
