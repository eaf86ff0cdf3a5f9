/*
 * Holds one 3D content entry as read from JSON: an id, release date, downloadable files, type,
 * localized texts, image and transformation. The constructor gives every reference field a
 * non-null default, so an entry built directly never holds a null list or object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Ixvavo.Core.Models
{
    public class Content3D
    {
        public int id;
        public DateTime release_date;
        /// <summary>
        /// Newtonsoft maps the JSON property "files" to web_resources_path. A document without that
        /// property keeps the empty list from the constructor.
        /// </summary>
        [JsonProperty("files")]
        public List<File> web_resources_path;
        public string absolute_cache_resource_pathfolder;
        public string obj_filename;

        public Image image;

        public Content3DType content_3D_type;
        public List<Content> contents;
        
        /// <summary>
        /// The JSON property "transformation" fills transformations. If it is missing, the default
        /// object from the constructor stays.
        /// </summary>
        [JsonProperty("transformation")]
        public Transformations transformations;

        public Content3D()
        {
            id = -1;
            release_date = new DateTime();
            web_resources_path = new List<File>();
            absolute_cache_resource_pathfolder = "";
            image = new Image();
            content_3D_type = new Content3DType();
            transformations = new Transformations();
            contents = new List<Content>();
        }
    }
}
