using UnityEngine;

namespace Ixvavo.Core.Helpers.Misc
{
    /// <summary>
    /// One log line per call, "[tag][TYPE] message". Safe to call from worker threads.
    /// </summary>
    public class DebugLogHelper
    {
        public enum LOG_TYPE
        {
            INFO,
            ERROR,
            ALERT,
            DONE
        }

        public static void printLog(string tag, string message, LOG_TYPE logType)
        {
            string line = "[" + tag + "][" + logType + "] " + message;
            if (logType == LOG_TYPE.ERROR)
            {
                Debug.LogError(line);
            }
            else
            {
                Debug.Log(line);
            }
        }
    }
}
