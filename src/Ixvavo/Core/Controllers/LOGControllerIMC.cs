using Ixvavo.Core.Helpers.Misc;
using UnityEngine;

namespace Ixvavo.Core.Controllers
{
    public class LOGControllerIMC : MonoBehaviour
    {
        public static int framerate_seconds = 1;


        /// <summary>
        /// Called from the worker thread while it holds the tracking mutex.
        /// </summary>
        public static void write_trackingLOG(HybridTrackingController.HybridDataTracking hybrid_data_packet)
        {
        }
    }
}
