/*
 * Keeps the connection settings of the cloud, computer board and external camera, the board's
 * reference point and the UI language in public fields, and persists them as one JSON object.
 * readSettings lays the keys the file holds over the current values, so a partial file changes
 * only the fields it names. saveSettings writes every field and then raises
 * IXVAVO_SETTINGS_CHANGED through EventManager. Enums are stored by member name, so renaming a
 * member makes older files fall back to the current value for that key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvavo.Core.Helpers.Misc;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Ixvavo.Core.Helpers
{
    /// <summary>
    /// Addresses of the cloud, the computer board and the external camera, the acoustic reference
    /// point and the language, kept in a JSON file in Application.persistentDataPath. Without the
    /// file, everything points at 127.0.0.1.
    /// </summary>
    public class IxvavoSettings
    {
        /// <summary>
        /// Declaration order fixes the numbers (SEATRAC 0 … WSENSE 3); the settings file stores
        /// member names, not these numbers.
        /// </summary>
        public enum COMPUTER_BOARD_TYPE
        {
            SEATRAC,
            SEAMODEM,
            EVOLOGICS,
            WSENSE
        }

        public const string SETTINGS_FILE_NAME = "ixvavo_settings.json";

        public string ixvavoCloudIp = "127.0.0.1:8080";
        public string computerBoardIp = "127.0.0.1";
        public int computerBoardTcpPort = 5000;
        public int computerBoardUdpPort = 5001;
        public COMPUTER_BOARD_TYPE computerBoardType = COMPUTER_BOARD_TYPE.SEATRAC;
        // Same order as COMPUTER_BOARD_TYPE: the settings dropdown casts its index to the enum.
        public List<string> computerBoardTypeStrings = new List<string>(Enum.GetNames(typeof(COMPUTER_BOARD_TYPE)));
        public Vector3 computerBoardReferencePoint = Vector3.zero;
        public string externalCameraUrl = "http://127.0.0.1:8081/sony/";
        public LanguageHelper.LANGUAGE currentLanguage = LanguageHelper.LANGUAGE.enGB;

        public static string getSettingsFilePath()
        {
            return Path.Combine(Application.persistentDataPath, SETTINGS_FILE_NAME);
        }

        public string getComputerBoardTypeString()
        {
            int index = (int)computerBoardType;
            // A value outside the list, e.g. 9 parsed from the file, gives index 9, past the 4
            // names, so "NONE" is returned instead of an out-of-range exception.
            if (index < 0 || index >= computerBoardTypeStrings.Count) return "NONE";
            return computerBoardTypeStrings[index];
        }

        /// <summary>
        /// Keeps the current values for every key the file does not hold, and all of them when
        /// there is no file or it cannot be read.
        /// </summary>
        public void readSettings()
        {
            string path = getSettingsFilePath();
            if (!System.IO.File.Exists(path))
            {
                DebugLogHelper.printLog("IXVAVO-SETTINGS", "No settings file, using the defaults: " + path, DebugLogHelper.LOG_TYPE.INFO);
                return;
            }
            try
            {
                JObject json = JObject.Parse(System.IO.File.ReadAllText(path));
                // Value<string> gives null for a missing key, so ?? keeps the current value.
                ixvavoCloudIp = json.Value<string>("ixvavoCloudIp") ?? ixvavoCloudIp;
                computerBoardIp = json.Value<string>("computerBoardIp") ?? computerBoardIp;
                // int? turns a missing key into null rather than 0; a value that cannot convert
                // throws into the catch after the earlier keys have already been applied.
                computerBoardTcpPort = json.Value<int?>("computerBoardTcpPort") ?? computerBoardTcpPort;
                computerBoardUdpPort = json.Value<int?>("computerBoardUdpPort") ?? computerBoardUdpPort;
                COMPUTER_BOARD_TYPE type;
                // A missing key gives null and TryParse returns false; a number string such as "9"
                // also parses, to an undefined member.
                if (Enum.TryParse(json.Value<string>("computerBoardType"), out type)) computerBoardType = type;
                externalCameraUrl = json.Value<string>("externalCameraUrl") ?? externalCameraUrl;
                LanguageHelper.LANGUAGE language;
                if (Enum.TryParse(json.Value<string>("currentLanguage"), out language)) currentLanguage = language;
                // as JObject ignores a missing or non-object value; a missing coordinate inside
                // reads as 0, so {"x":1} gives (1,0,0).
                JObject point = json["computerBoardReferencePoint"] as JObject;
                if (point != null)
                {
                    computerBoardReferencePoint = new Vector3(point.Value<float>("x"), point.Value<float>("y"), point.Value<float>("z"));
                }
            }
            catch (Exception ex)
            {
                // Nothing is rolled back: fields set before the failure keep their new values.
                DebugLogHelper.printLog("IXVAVO-SETTINGS", "Cannot read the settings file " + path + ", WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Writes every setting to the file and fires IXVAVO_SETTINGS_CHANGED.
        /// </summary>
        public void saveSettings()
        {
            string path = getSettingsFilePath();
            try
            {
                JObject point = new JObject();
                point.Add("x", computerBoardReferencePoint.x);
                point.Add("y", computerBoardReferencePoint.y);
                point.Add("z", computerBoardReferencePoint.z);

                JObject json = new JObject();
                json.Add("ixvavoCloudIp", ixvavoCloudIp);
                json.Add("computerBoardIp", computerBoardIp);
                json.Add("computerBoardTcpPort", computerBoardTcpPort);
                json.Add("computerBoardUdpPort", computerBoardUdpPort);
                json.Add("computerBoardType", computerBoardType.ToString());
                json.Add("computerBoardReferencePoint", point);
                json.Add("externalCameraUrl", externalCameraUrl);
                json.Add("currentLanguage", currentLanguage.ToString());

                // Creates the folder if needed; WriteAllText then replaces the whole file.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, json.ToString());
            }
            catch (Exception ex)
            {
                DebugLogHelper.printLog("IXVAVO-SETTINGS", "Cannot write the settings file " + path + ", WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
            }
            // Outside the try, so listeners are notified even when the write failed.
            EventManager.TriggerEvent(Event.IXVAVO_SETTINGS_CHANGED);
        }
    }
}
