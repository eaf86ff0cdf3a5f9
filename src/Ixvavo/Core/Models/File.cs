/*
 * Maps JSON resource_path to web_resource_path, alongside a type string.
 */
using Newtonsoft.Json;

namespace Ixvavo.Core.Models
{
    public class File
    {
        [JsonProperty("resource_path")]
        public string web_resource_path;
        public string type;
    }
}
