/*
 * Image record whose JSON resource_path maps to web_resource_path; the constructor leaves
 * extension null.
 */
using Ixvavo.Core.Helpers.Cache;
using Newtonsoft.Json;

namespace Ixvavo.Core.Models
{
    public class Image
    {
        public int id;
        public string name, extension;
        [JsonProperty("resource_path")]
        public string web_resource_path;
        public string absolute_cache_resource_pathfolder;

        public Image(){
            id = -1;
            name = "";
            web_resource_path = "";
            absolute_cache_resource_pathfolder = "";
        }

        public string getCachePath(){
            // Example: folder "/cache", name "reef", extension "png" and separator "/" give
            // "/cache/reef.png".
            return absolute_cache_resource_pathfolder + FileSystemHelper.getDirectorySeparator() + name + "." + extension;
        }

    }
}
