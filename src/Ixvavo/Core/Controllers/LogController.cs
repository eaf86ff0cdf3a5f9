/*
 * Records a sensor log for the dive session once boot completes. Two coroutines append a line
 * every 0.1 seconds, one as CSV with a fixed header and one as single-line JSON. Each line gathers
 * the computer board data, the compass heading, and the VIO and hybrid positions from the tracking
 * manager. logPath is built in onBootStatusChanged before either coroutine starts writing. An
 * exception inside a line write is logged and only that tick is lost, so both loops keep running.
 */
using static Ixvavo.Core.Models.ComputerBoard;
using Range = Ixvavo.Core.Models.ComputerBoard.Range;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Ixvavo.Core.Controllers
{
    public class LogController : MonoBehaviour
    {
        /// <summary>
        /// Set after the coroutines start, so a repeated BOOT_COMPLETED event does not start a
        /// second pair of loggers; nothing resets it.
        /// </summary>
        private bool                    bootCompletedJustNotified   = false;
        private char                    directorySeparator;
        /// <summary>
        /// Built once boot completes from the dive session's absolute base path, the platform
        /// directory separator and log.
        /// </summary>
        private string					logPath;
        /// <summary>
        /// Numbers are written in the current culture, so a semicolon separator keeps a comma
        /// decimal from splitting a field.
        /// </summary>
        private string                  csvSeparator                = ";";

        void OnEnable()
        {
            EventManager.StartListening(Event.BOOT_STATUS_CHANGED,  onBootStatusChanged);
        }

        void OnDisable()
        {
            EventManager.StopListening(Event.BOOT_STATUS_CHANGED,   onBootStatusChanged);
        }

        /// <summary>
        /// Only the first BOOT_COMPLETED starts logging; the dive session's base path is read at
        /// that moment.
        /// </summary>
        private void onBootStatusChanged()
        {
            if(Managers.projectManager.BootStatus == ProjectManager.BOOT_STATUS.BOOT_COMPLETED && !bootCompletedJustNotified)
            {
                directorySeparator                  = Ixvavo.Core.Helpers.Cache.FileSystemHelper.getDirectorySeparator();
                logPath							    = Managers.diveSessionManager.diveSession.absolute_basepath + directorySeparator + "log";

                // No handles are kept for these coroutines, so this class never stops them itself.
                StartCoroutine(csvLoggerCoroutine());                
                StartCoroutine(jsonLoggerCoroutine());
                bootCompletedJustNotified           = true;
            }
        }

        /// <summary>
        /// Started beside the CSV logger; it writes one JSON object per line every 0.1 s to log.txt.
        /// </summary>
        public IEnumerator jsonLoggerCoroutine()
        {
            while (true)
            {
                writeJsonLine();
                // WaitForSeconds uses scaled time, so the 0.1 s interval stretches or pauses with
                // Time.timeScale.
                yield return new WaitForSeconds(0.1f);
            }
        }

        public IEnumerator csvLoggerCoroutine()
        {
            // The header is written once per logging start, and the first data row follows at once
            // without waiting.
            writeCsvHeader();

            while (true)
            {
                writeCsvLine();
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// The top level holds the log timestamp, board type, compass heading, one entry per beacon
        /// range, then ComputerBoardData and TrackingData.
        /// </summary>
        public void writeJsonLine()
        {
            try
            {
                // A null board throws here; the catch logs the exception and no JSON line is
                // written for this tick.
                ComputerBoardData cbd           = Managers.deviceManager.computerBoard.getComputerBoardData();
                Vector3 vioPos                  = Managers.trackingManager.getVioPosition();
                Vector3 hybridPos               = Managers.trackingManager.getHybridPosition();

                JObject json_data               = new JObject();
                json_data.Add("timestamp",              DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                json_data.Add("computerBoardType",      Managers.projectManager.ixvavoSettings.getComputerBoardTypeString());
                json_data.Add("compassOrientation",     Managers.deviceManager.CompassOrientation);
                
                JObject cbJson                  = new JObject();
                cbJson.Add("timestamp",             cbd.timestamp);

                JObject cbUnityPos              = new JObject();
                cbUnityPos.Add("x",                 cbd.unityPosition.x);
                cbUnityPos.Add("y",                 cbd.unityPosition.y);
                cbUnityPos.Add("z",                 cbd.unityPosition.z);
                
                cbJson.Add("unityPosition",         cbUnityPos);
                
                JObject gpsCoordinate           = new JObject();
                gpsCoordinate.Add("lat",            cbd.gpsCoordinate.latitude);
                gpsCoordinate.Add("lon",            cbd.gpsCoordinate.longitude);
                gpsCoordinate.Add("alt",            cbd.gpsCoordinate.altitude);

                cbJson.Add("gpsCoordinate",         gpsCoordinate);
                
                foreach (Range r in cbd.ranges.Values)
                {
                    JObject rangeJson           = new JObject();
                    rangeJson.Add("timestamp",  r.timestamp);
                    rangeJson.Add("beaconId",   r.beaconId);
                    rangeJson.Add("distance",   r.distance);

                    // Ranges go on the top-level object, not inside ComputerBoardData, keyed by
                    // beacon ID, so beacon B3 becomes Range_B3. JObject.Add throws on a repeated
                    // key, which drops the whole line.
                    json_data.Add("Range_" + r.beaconId, rangeJson);
                }
                
                cbJson.Add("acousticSignalQuality",     cbd.getAcousticQualityString());
                cbJson.Add("waterTemperature",          cbd.waterTemperature);
                cbJson.Add("batteryLevel",              cbd.batteryLevel);

                json_data.Add("ComputerBoardData", cbJson);

                JObject trackingJson            = new JObject();
                trackingJson.Add("trackingMode",    Managers.trackingManager.getTrackingModeString());

                JObject vioUnityPos             = new JObject();
                vioUnityPos.Add("x",                vioPos.x);
                vioUnityPos.Add("y",                vioPos.y);
                vioUnityPos.Add("z",                vioPos.z);
                
                trackingJson.Add("vioPosition",     vioUnityPos);

                JObject hybridUnityPos          = new JObject();
                hybridUnityPos.Add("x",             hybridPos.x);
                hybridUnityPos.Add("y",             hybridPos.y);
                hybridUnityPos.Add("z",             hybridPos.z);

                trackingJson.Add("hybridPosition",  hybridUnityPos);

                json_data.Add("TrackingData",       trackingJson);

                // JObject.ToString() indents by default; stripping the newlines leaves one JSON
                // object per line, and the appended newline separates the records.
                Ixvavo.Core.Helpers.Cache.FileSystemHelper.appendTextToFile(json_data.ToString().Replace("\n", "") + "\n", logPath, "log", "txt");            
            }
            catch(Exception e)
            {
                Debug.LogError("LogController: " + e.ToString());
            }
        }

        /// <summary>
        /// The column order here must match the field order in writeCsvLine. There are 35 columns,
        /// with the beacons in four fixed groups of timestamp, ID and distance.
        /// </summary>
        public void writeCsvHeader()
        {
            string logLineCsv   = ("log_timestamp" + csvSeparator +
                                    "computer_board_type" + csvSeparator +
                                    "compass_orientation" + csvSeparator +
                                    "computer_board_timestamp" + csvSeparator +
                                    "computer_board_unity_position_x" + csvSeparator +
                                    "computer_board_unity_position_y" + csvSeparator +
                                    "computer_board_unity_position_z" + csvSeparator +
                                    "computer_board_gps_lat" + csvSeparator +
                                    "computer_board_gps_lon" + csvSeparator +
                                    "computer_board_gps_alt" + csvSeparator +
                                    "beacon_1_timestamp" + csvSeparator +
                                    "beacon_1_id" + csvSeparator +
                                    "beacon_1_distance" + csvSeparator +
                                    "beacon_2_timestamp" + csvSeparator +
                                    "beacon_2_id" + csvSeparator +
                                    "beacon_2_distance" + csvSeparator +
                                    "beacon_3_timestamp" + csvSeparator +
                                    "beacon_3_id" + csvSeparator +
                                    "beacon_3_distance" + csvSeparator +
                                    "beacon_4_timestamp" + csvSeparator +
                                    "beacon_4_id" + csvSeparator +
                                    "beacon_4_distance" + csvSeparator +
                                    "acustic_signal_quality" + csvSeparator +
                                    "water_temperature" + csvSeparator +
                                    "battery_level" + csvSeparator +
                                    "vio_position_x" + csvSeparator +
                                    "vio_position_y" + csvSeparator +
                                    "vio_position_z" + csvSeparator +
                                    "hybrid_position_x" + csvSeparator +
                                    "hybrid_position_y" + csvSeparator +
                                    "hybrid_position_z" + csvSeparator +
                                    "acoustic_base_position" + csvSeparator +
                                    "tracking_mode" + csvSeparator +
                                    "vio_status" + csvSeparator +
                                    "vio_problem"
                                );

            Ixvavo.Core.Helpers.Cache.FileSystemHelper.appendTextToFile(logLineCsv + Environment.NewLine, logPath, "log", "csv");
        }

        /// <summary>
        /// Writes one CSV row. Without a board it uses a default-constructed ComputerBoardData, so
        /// the row still carries the compass and tracking values.
        /// </summary>
        public void writeCsvLine()
        {
            try
            {
                ComputerBoardData cbd               = null;

                if (Managers.deviceManager.computerBoard != null)
                {
                    cbd                             = Managers.deviceManager.computerBoard.getComputerBoardData();
                }
                else
                {
                    cbd                             = new ComputerBoardData();
                }

                string logTimestamp                 = getFormattedDateTimeString(System.DateTime.Now);
                string boardTimestamp               = getFormattedDateTimeString(cbd.timestamp);

                // Each row has exactly four beacon slots, filled in the enumeration order of
                // ranges.Values. Ranges beyond four are dropped, and empty slots get a placeholder
                // of DateTime.MinValue, NA and -1, so with two ranges reported, slots 3 and 4 hold
                // the placeholder.
                int rangeNumber                     = 4;
                
                List<Range> ranges                  = new List<Range>(rangeNumber);

                foreach (Range r in cbd.ranges.Values)
                {
                    ranges.Add(r);
                }

                while (ranges.Count < rangeNumber)
                {
                    Range r                         = new Range(System.DateTime.MinValue, "NA", -1);
                    ranges.Add(r);
                }

                Vector3 vioPos                      = Managers.trackingManager.getVioPosition();
                Vector3 hybridPos                   = Managers.trackingManager.getHybridPosition();

                // Numbers use the default current-culture formatting, while every timestamp uses
                // the invariant format; AcousticReferencePoint is written through its own
                // ToString.
                string logLineCsv   = (logTimestamp + csvSeparator +
                                        Managers.projectManager.ixvavoSettings.getComputerBoardTypeString() + csvSeparator +
                                        Managers.deviceManager.CompassOrientation + csvSeparator +
                                        boardTimestamp + csvSeparator +
                                        cbd.unityPosition.x + csvSeparator +
                                        cbd.unityPosition.y + csvSeparator +
                                        cbd.unityPosition.z + csvSeparator +
                                        cbd.gpsCoordinate.latitude + csvSeparator +
                                        cbd.gpsCoordinate.longitude + csvSeparator +
                                        cbd.gpsCoordinate.altitude + csvSeparator +
                                        getFormattedDateTimeString(ranges[0].timestamp) + csvSeparator +
                                        ranges[0].beaconId + csvSeparator +
                                        ranges[0].distance + csvSeparator +
                                        getFormattedDateTimeString(ranges[1].timestamp) + csvSeparator +
                                        ranges[1].beaconId + csvSeparator +
                                        ranges[1].distance + csvSeparator +
                                        getFormattedDateTimeString(ranges[2].timestamp) + csvSeparator +
                                        ranges[2].beaconId + csvSeparator +
                                        ranges[2].distance + csvSeparator +
                                        getFormattedDateTimeString(ranges[3].timestamp) + csvSeparator +
                                        ranges[3].beaconId + csvSeparator +
                                        ranges[3].distance + csvSeparator +
                                        cbd.getAcousticQualityString() + csvSeparator +
                                        cbd.waterTemperature + csvSeparator +
                                        cbd.batteryLevel + csvSeparator +
                                        vioPos.x + csvSeparator +
                                        vioPos.y + csvSeparator +
                                        vioPos.z + csvSeparator +
                                        hybridPos.x + csvSeparator +
                                        hybridPos.y + csvSeparator +
                                        hybridPos.z + csvSeparator +
                                        Managers.projectManager.AcousticReferencePoint + csvSeparator +
                                        Managers.trackingManager.getTrackingModeString() + csvSeparator +
                                        Managers.trackingManager.vioController.getTrackingStatusString() + csvSeparator +
                                        Managers.trackingManager.vioController.getTrackingProblemString()
                                    );
                Ixvavo.Core.Helpers.Cache.FileSystemHelper.appendTextToFile(logLineCsv + Environment.NewLine, logPath, "log", "csv");
            }
            catch (Exception e)
            {
                Debug.LogError("LogController: " + e.ToString());
            }
        }

        /// <summary>
        /// Invariant culture with millisecond precision keeps timestamps identical whatever the
        /// device locale.
        /// </summary>
        string getFormattedDateTimeString(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
