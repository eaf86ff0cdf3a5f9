/*
 * Log file name and extension, both empty strings until set.
 */
namespace Ixvavo.Core.Models
{
    public class Log
    {
        public string file_name, file_extension;
        public Log()
        {
            file_name = "";
            file_extension = "";
        }
    }
}
