/*
 * Holds a name and description in one language code, with every string starting empty rather than
 * null.
 */
namespace Ixvavo.Core.Models
{
    public class Content
    {
        public string name;
        public string description;
        public string lang_code;

        public Content()
        {
            name = "";
            description = "";
            lang_code = "";
        }

    }
}
