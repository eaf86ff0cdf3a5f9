/*
 * Fuses acoustic positions from the board with ARKit visual-inertial positions on a background
 * thread. Start calls startHybridTracking, which sets the status ON and starts the worker for the
 * configured board type; the SEATRAC worker runs a pass about every 100 ms while the status stays
 * ON. A pass whose board timestamp differs from the one stored last resets strategy 1 to the
 * acoustic position and strategy 2 to the mean of the acoustic and ARKit positions; other passes
 * shift both by the ARKit movement since the previous pass. Each pass writes its results to a
 * static record under a static mutex and logs it. getHybridDataTracking hands out copies made
 * under that mutex, and stopHybridTracking, also run by OnDestroy, ends the loop.
 */
using Ixvavo.Core.Helpers;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Models;
using System.Threading;
using UnityEngine;

namespace Ixvavo.Core.Controllers
{
    /// <summary>
    ///  - Acoustic tracking aka SEATRAC_tracking
    ///  - Visual inertial (pure) tracking aka ARKIT_tracking
    ///  - Hybrid tracking
    /// </summary>
    public partial class HybridTrackingController : MonoBehaviour
    {
        public partial class HybridDataTracking
        {
            public IxvavoBoard.IxvavoBoardDataTracking divyboard_data_tracking;
            /// <summary>
            /// True only for a pass that saw a new board timestamp; the next pass without one sets
            /// it back to false.
            /// </summary>
            public bool isNewIxvavoBoardPacket;
            public ARKitController.ArkitDataTracking arkit_data_tracking;
            public Vector3 hybrid_strategy_1, hybrid_strategy_2;

            public HybridDataTracking()
            {
                divyboard_data_tracking = new IxvavoBoard.IxvavoBoardDataTracking();
                isNewIxvavoBoardPacket = false;
                arkit_data_tracking = new ARKitController.ArkitDataTracking();
                this.hybrid_strategy_1 = Vector3.zero;
                this.hybrid_strategy_2 = Vector3.zero;
            }

            /// <summary>
            /// Vectors are copied as values, but the board and ARKit records are copied as
            /// references, so the copy shares those objects with the source.
            /// </summary>
            public HybridDataTracking(HybridDataTracking s)
            {
                divyboard_data_tracking = s.divyboard_data_tracking;
                isNewIxvavoBoardPacket = s.isNewIxvavoBoardPacket;
                arkit_data_tracking = s.arkit_data_tracking;
                this.hybrid_strategy_1 = s.hybrid_strategy_1;
                this.hybrid_strategy_2 = s.hybrid_strategy_2;
            }
        }

        public enum HYBRID_TRACKING_STATUS
        {
            ON = 0,
            OFF = 1
        }

        /// <summary>
        /// The worker thread reads this at the top of each pass, so setting OFF ends the loop after
        /// the current pass, within about 100 ms.
        /// </summary>
        public HYBRID_TRACKING_STATUS hybridStatus = HYBRID_TRACKING_STATUS.OFF;

        public static bool hybrid_trigger = false;
        /// <summary>
        /// Static results written only by the worker; they are reset to zero once its loop ends.
        /// </summary>
        public static Vector3 hybrid_position_strategy1, hybrid_position_strategy2;
        private Vector3 last_acoustic_position;
        /// <summary>
        /// Starts at zero, so a first pass without a new packet shifts both strategies by the whole
        /// current ARKit position.
        /// </summary>
        private Vector3 last_arkit_position;
        private static HybridDataTracking hybrid_data_tracking = new HybridDataTracking();
        /// <summary>
        /// Guards hybrid_data_tracking between the worker's writes and getHybridDataTracking's
        /// copies. Each holder releases it in the same method on the same thread, as a Mutex
        /// requires.
        /// </summary>
        private static Mutex mut = new Mutex();

        void Start()
        {
            startHybridTracking();
        }

        /// <summary>
        /// Setting the hybrid strategy and runs the relative asynchronous thread.
        /// </summary>
        public void startHybridTracking()
        {
            this.hybridStatus = HYBRID_TRACKING_STATUS.ON;
            // Each board type gets its own worker. Any other type leaves the status ON without
            // starting a thread.
            if (Managers.projectManager.ixvavoSettings.computerBoardType == IxvavoSettings.COMPUTER_BOARD_TYPE.SEAMODEM)
                new Thread(task_computeHybridStrategy_WithSeamodem).Start();
            if (Managers.projectManager.ixvavoSettings.computerBoardType == IxvavoSettings.COMPUTER_BOARD_TYPE.SEATRAC)
                new Thread(task_computeHybridStrategy_WithIxvavoBoard).Start();
        }

        /// <summary>
        /// Stopping hybrid tracking computation.
        /// </summary>
        public void stopHybridTracking()
        {
            this.hybridStatus = HYBRID_TRACKING_STATUS.OFF;
        }

        private void task_computeHybridStrategy_WithSeamodem()
        {
        }

        private void task_computeHybridStrategy_WithIxvavoBoard()
        {
            while(this.hybridStatus == HYBRID_TRACKING_STATUS.ON)
            {
                // Old data
                IxvavoBoard.IxvavoBoardDataTracking ixvavoOld = HybridTrackingController.getHybridDataTracking().divyboard_data_tracking;
                // New data
                IxvavoBoard.IxvavoBoardDataTracking ixvavoNew = IxvavoBoard.getDivyboardDataTracking();
                // Takes the static ARKit record object itself. Frame callbacks keep writing into
                // it, and it is stored in the hybrid record below by reference.
                ARKitController.ArkitDataTracking arkit = ARKitController.arkit_data_tracking;

                // Both branches store ixvavoNew, so an unchanged timestamp means no board packet
                // arrived since the last pass.
                if(ixvavoOld.timestamp != ixvavoNew.timestamp)
                {
                    Debug.Log("Dato seatrac arrivato");
                    // Seatrac pose sample detected
                    last_acoustic_position = ixvavoNew.acoustic_position;
                    Vector3 current_arkit_position = arkit.position;
                    HybridTrackingController.hybrid_position_strategy1 = last_acoustic_position;
                    // Example: acoustic (10, -5, 4) and ARKit (8, -5, 6) give strategy 1 = (10,
                    // -5, 4) and strategy 2 = (9, -5, 5).
                    HybridTrackingController.hybrid_position_strategy2 = (last_acoustic_position + current_arkit_position) / 2;
                    Debug.Log("Hybrid1: Z -> " + HybridTrackingController.hybrid_position_strategy1.z + " X -> " + HybridTrackingController.hybrid_position_strategy1.x);
                    Debug.Log("Hybrid2: Z -> " + HybridTrackingController.hybrid_position_strategy2.z + " X -> " + HybridTrackingController.hybrid_position_strategy2.x);

                    // Update hybrid tracking data
                    HybridTrackingController.mut.WaitOne();
                    // Storing ixvavoNew here is what makes the timestamp comparison see this packet
                    // as old on the next pass.
                    HybridTrackingController.hybrid_data_tracking.divyboard_data_tracking = ixvavoNew;
                    HybridTrackingController.hybrid_data_tracking.isNewIxvavoBoardPacket = true;
                    HybridTrackingController.hybrid_data_tracking.arkit_data_tracking = arkit;
                    HybridTrackingController.hybrid_data_tracking.hybrid_strategy_1 = HybridTrackingController.hybrid_position_strategy1;
                    HybridTrackingController.hybrid_data_tracking.hybrid_strategy_2 = HybridTrackingController.hybrid_position_strategy2;
                    // Logged while the lock is held; write_trackingLOG drops calls that come
                    // within framerate_seconds of its last printed line.
                    LOGControllerIMC.write_trackingLOG(HybridTrackingController.hybrid_data_tracking);
                    HybridTrackingController.mut.ReleaseMutex();

                    // Baseline for the dead-reckoning steps of later passes.
                    last_arkit_position = current_arkit_position;
                }
                else
                {
                    // Visual inertial (pure) tracking
                    Vector3 current_arkit_position = arkit.position;
                    // Dead reckoning from the last fix. Example: ARKit moving from (8, -5, 6) to
                    // (8.5, -5, 6.2) shifts both strategies by (0.5, 0, 0.2).
                    HybridTrackingController.hybrid_position_strategy1 += current_arkit_position - last_arkit_position;
                    HybridTrackingController.hybrid_position_strategy2 += current_arkit_position - last_arkit_position;

                    // Update hybrid tracking data
                    HybridTrackingController.mut.WaitOne();
                    HybridTrackingController.hybrid_data_tracking.divyboard_data_tracking = ixvavoNew;
                    HybridTrackingController.hybrid_data_tracking.isNewIxvavoBoardPacket = false;
                    HybridTrackingController.hybrid_data_tracking.arkit_data_tracking = arkit;
                    HybridTrackingController.hybrid_data_tracking.hybrid_strategy_1 = HybridTrackingController.hybrid_position_strategy1;
                    HybridTrackingController.hybrid_data_tracking.hybrid_strategy_2 = HybridTrackingController.hybrid_position_strategy2;
                    LOGControllerIMC.write_trackingLOG(HybridTrackingController.hybrid_data_tracking);
                    HybridTrackingController.mut.ReleaseMutex();

                    last_arkit_position = current_arkit_position;
                }
                // About ten passes per second, plus the time each pass takes.
                Thread.Sleep(100);
            }
            // Runs only after a stop; readers of the static strategy fields then see the origin.
            last_acoustic_position = Vector3.zero;
            HybridTrackingController.hybrid_position_strategy1 = Vector3.zero;
            HybridTrackingController.hybrid_position_strategy2 = Vector3.zero;
        }

        /// <summary>
        /// Gets the hybride data tracking: a copy taken under the lock, which the worker's later
        /// updates leave as it is.
        /// </summary>
        /// <returns> HybridDataTracking </returns>
        public static HybridDataTracking getHybridDataTracking()
        {
            // The worker itself calls this at the start of each pass, before it takes the lock for
            // its own write.
            HybridTrackingController.mut.WaitOne();
            HybridDataTracking data = new HybridDataTracking(HybridTrackingController.hybrid_data_tracking);
            HybridTrackingController.mut.ReleaseMutex();
            return data;
        }

        void OnDestroy()
        {
            stopHybridTracking();
        }
    }
}
