/*
 * Throttles logging of hybrid tracking records. write_trackingLOG, called from the hybrid worker
 * thread, prints at most one info line per framerate_seconds with the acoustic position and board
 * timestamp, the new-packet flag, the ARKit position, Euler orientation and state, and both hybrid
 * strategies.
 */
using Ixvavo.Core.Helpers.Misc;
using UnityEngine;

namespace Ixvavo.Core.Controllers
{
    public class LOGControllerIMC : MonoBehaviour
    {
        public static int framerate_seconds = 1;
        /// <summary>
        /// MinValue makes the first call always log.
        /// </summary>
        private static System.DateTime last_log_time = System.DateTime.MinValue;


        public static void write_trackingLOG(HybridTrackingController.HybridDataTracking hybrid_data_packet)
        {
            // Worker thread: the time comes from System.DateTime, not from Unity's Time. Packets
            // arriving less than framerate_seconds after the last logged one are skipped.
            System.DateTime now = System.DateTime.Now;
            // Example: with framerate_seconds 1 and calls every 0.1 s, the calls at 0.0 s and 1.0
            // s log and the nine between are dropped, including any that carry a new board packet.
            // At 0 or below, every call logs.
            if ((now - last_log_time).TotalSeconds < framerate_seconds)
                return;
            last_log_time = now;

            DebugLogHelper.printLog("IXVAVO-TRACKING", string.Format("acoustic: {0} at {1:HH:mm:ss.fff} (new: {2}) | arkit: {3} {4} {5} | hybrid 1: {6} | hybrid 2: {7}",
                                    hybrid_data_packet.divyboard_data_tracking.acoustic_position,
                                    hybrid_data_packet.divyboard_data_tracking.timestamp,
                                    hybrid_data_packet.isNewIxvavoBoardPacket,
                                    hybrid_data_packet.arkit_data_tracking.position,
                                    hybrid_data_packet.arkit_data_tracking.orientation.eulerAngles,
                                    hybrid_data_packet.arkit_data_tracking.tracking_state,
                                    hybrid_data_packet.hybrid_strategy_1,
                                    hybrid_data_packet.hybrid_strategy_2), DebugLogHelper.LOG_TYPE.INFO);
        }
    }
}
