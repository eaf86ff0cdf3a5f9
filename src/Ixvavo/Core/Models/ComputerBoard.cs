/*
 * Base class for computer boards. It keeps one ComputerBoardData record per board, along with a
 * status and a clock timer, and leaves the link itself to subclasses through connect and
 * disconnect. turnON and turnOFF wrap those two calls with timer and status changes. The shown
 * writes to the record and the snapshot taken in getComputerBoardData go through one static mutex
 * shared by all ComputerBoard instances. Readers get a copy rather than the live record.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ixvavo.Core.Controllers.Standard;
using Ixvavo.Core.Enums;
using Ixvavo.Core.Helpers.Misc;
using UnityEngine;
using static Ixvavo.Core.Models.IxvavoBoard;
using static Ixvavo.Core.Models.ComputerBoardFactory;
namespace Ixvavo.Core.Models
{
    public abstract partial class ComputerBoard
    {

        //DATA TYPE
        public partial class ComputerBoardData
        {
            public DateTime timestamp;
            public GPSCoordinate gpsCoordinate;
            public Vector3 unityPosition;
            public Dictionary<string, Range> ranges;
            public float waterTemperature;
            public int batteryLevel;
            public ACOUSTIC_SIGNAL_QUALITY acousticSignalQuality;

            public ComputerBoardData()
            {
                timestamp = new DateTime() ;
                unityPosition = new Vector3() ;
                gpsCoordinate = new GPSCoordinate() ;
                ranges = new Dictionary<string, Range>();
                // A new record starts with -1 for both readings, NA quality, a default DateTime
                // and zero positions.
                waterTemperature = -1;
                batteryLevel = -1;
                acousticSignalQuality = ACOUSTIC_SIGNAL_QUALITY.NA;

            }
            public ComputerBoardData(ComputerBoardData computerBoardData)
            {
                this.timestamp = computerBoardData.timestamp;
                this.unityPosition = computerBoardData.unityPosition;
                this.gpsCoordinate = computerBoardData.gpsCoordinate;
                // The copy gets its own dictionary, but because Range is a class, the Range
                // objects in it are the same instances as in the source.
                this.ranges = new Dictionary<string, Range>(computerBoardData.ranges);
                this.waterTemperature = computerBoardData.waterTemperature;
                this.batteryLevel = computerBoardData.batteryLevel;
                this.acousticSignalQuality = computerBoardData.acousticSignalQuality;
            
            }

            /// <summary>
            /// Keeps at most one Range per beaconId; a later range for the same beacon replaces the
            /// stored one.
            /// </summary>
            public void AddRange(Range range)
            {
                if (ranges.ContainsKey(range.beaconId))
                {
                    ranges[range.beaconId] = range;
                }
                else
                {
                    ranges.Add(range.beaconId, range);
                }

            }

            public string getAcousticQualityString()
            {
                // Any value other than the five named members leaves the result empty.
                string res="";

                if (acousticSignalQuality == ACOUSTIC_SIGNAL_QUALITY.NA) res = "NA";
                if (acousticSignalQuality == ACOUSTIC_SIGNAL_QUALITY.NONE) res = "NONE";
                if (acousticSignalQuality == ACOUSTIC_SIGNAL_QUALITY.LOW) res = "LOW";
                if (acousticSignalQuality == ACOUSTIC_SIGNAL_QUALITY.MEDIUM) res = "MEDIUM";
                if (acousticSignalQuality == ACOUSTIC_SIGNAL_QUALITY.HIGH) res = "HIGH";

                return res;
            }

        }
        public class Range
        {
            public DateTime timestamp;
            public string beaconId;
            public float distance;

            public Range(DateTime timestamp, string beaconId,float distance)
            {
                this.timestamp = timestamp;
                this.beaconId = beaconId;
                this.distance = distance;
            }


        }

        public enum ACOUSTIC_SIGNAL_QUALITY
        {
            NA,
            NONE,
            LOW,
            MEDIUM,
            HIGH

        }



        public COMPUTERBOARD_STATUS computerBoardstatus;
        protected ComputerBoardData computerBoardData;
        /// <summary>
        /// The boards write the diver position here; it is stored in computerBoardData.unityPosition.
        /// </summary>
        public Vector3 diverPosition
        {
            get { return computerBoardData.unityPosition; }
            set
            {
                // A Mutex can be acquired again by the thread that already owns it, so this setter
                // also works with the lock already held, as in hackComputerBoardPosition. Each
                // WaitOne is matched by one ReleaseMutex.
                mutex.WaitOne();
                computerBoardData.unityPosition = value;
                mutex.ReleaseMutex();
            }
        }
        public ClockTimerController clockTimer;
        protected static Mutex mutex = new Mutex();

        protected abstract bool connect(Action<string> onBootProgress);
        protected abstract void disconnect();

      


        public ComputerBoard()
        {
            computerBoardstatus = COMPUTERBOARD_STATUS.OFF;
            // computerBoardData must exist before the diverPosition setter below writes into it.
            computerBoardData = new ComputerBoardData();
            computerBoardstatus = COMPUTERBOARD_STATUS.OFF;
            clockTimer = new ClockTimerController();
            this.diverPosition = Vector3.zero;



        }

        public bool turnON(System.Action<string> onBootProgress)
        {
            resetFields();
            // A failed connect returns false before the timer and status change, so the board
            // stays OFF and keeps its old timer.
            if (connect(onBootProgress) == false) return false;
            // Each power-on gets a fresh timer, started only once the link is up.
            clockTimer = new ClockTimerController();
            clockTimer.startTimer();
            computerBoardstatus = COMPUTERBOARD_STATUS.ON;
            return true;


        }

        /// <summary>
        /// Returns true on every call that completes.
        /// </summary>
        public bool turnOFF()
        {
           
            disconnect();
            clockTimer.stopTimer();
            resetFields();

            computerBoardstatus = COMPUTERBOARD_STATUS.OFF;
            return true;
        }

        void resetFields()
        {
            this.diverPosition = Vector3.zero;
        }

        public ComputerBoardData getComputerBoardData()
        {
            mutex.WaitOne();
            // Taking the copy under the lock keeps a concurrent write from being seen half done.
            ComputerBoardData data = new ComputerBoardData(computerBoardData);
            mutex.ReleaseMutex();

            return data;
        }


        /// <summary>
        /// Sets the position directly rather than from a board message. It stamps the record with
        /// the current time, marks the quality NA and fills gpsCoordinate when a world reference
        /// point is set; the other fields keep their values.
        /// </summary>
        public void hackComputerBoardPosition(Vector3 position)
        {
            mutex.WaitOne();
            computerBoardData.timestamp = DateTime.Now;
            computerBoardData.acousticSignalQuality = ACOUSTIC_SIGNAL_QUALITY.NA;
            computerBoardData.unityPosition = position;
            this.diverPosition =computerBoardData.unityPosition;
            // Without a world reference point, the GPS coordinate stays as it was.
            if (Managers.environmentManager.worldUnityReferencePoint.world_reference_point != null)
                computerBoardData.gpsCoordinate=Helpers.SRT.GeoConverterHelper.unity2gps(computerBoardData.unityPosition, Managers.environmentManager.worldUnityReferencePoint);
            mutex.ReleaseMutex();

        }
    }
}
