namespace Ixvavo.Core.Helpers.Misc
{
    public class LanguageHelper
    {
        public enum LANGUAGE
        {
            enGB,
            itIT,
            elGR,
            hrHR
        }

        /// <summary>
        /// The code as the cloud sends it in the contents' lang_code, e.g. "en-GB".
        /// </summary>
        public static string getCodeLanguageString(LANGUAGE language)
        {
            switch (language)
            {
                case LANGUAGE.itIT:
                    return "it-IT";
                case LANGUAGE.elGR:
                    return "el-GR";
                case LANGUAGE.hrHR:
                    return "hr-HR";
                default:
                    return "en-GB";
            }
        }
    }
}
