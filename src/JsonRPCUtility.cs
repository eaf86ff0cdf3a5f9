using UnityEngine;

/**
 * This is a utility class to every request json must pass a test to filter char
 * 
 */
public class JsonRPCUtility
{
  
    /// <summary>
    /// Escapes backslashes and control characters and drops every double quote, so a JSON string
    /// value such as "-1" can be compared as plain text.
    /// </summary>
    public static string replaceResult(string aText)
    {
        string sTemp = "";
        /*
         * REPLACING CHARACTERS UNITY DOES NOT LIKE IN THE JSON RESULT, MAYBE THIS CAN BE RELATED TO.
         * REGEX ARE NOT SUPPORTED ON THIS SYSTEM SO INSTEAD I AM USING DIRECT STRING REPLACEMENT.
         * */
        for (int i = 0; i < aText.Length; i++)
        {
            char c = aText[i];
            switch (c)
            {
                case '\\':
                    sTemp += "\\\\";
                    break;
                case '\"':
                    // Quotes are removed, not escaped, so the output is no longer valid JSON.
                    sTemp += "";
                    break;
                case '\n':
                    sTemp += "\\n";
                    break;
                case '\r':
                    sTemp += "\\r";
                    break;
                case '\t':
                    sTemp += "\\t";
                    break;
                case '\b':
                    sTemp += "\\b";
                    break;
                case '\f':
                    sTemp += "\\f";
                    break;
                default:
                    sTemp += c.ToString();
                    break;
            }
        }

        return sTemp;
    }

    
}
