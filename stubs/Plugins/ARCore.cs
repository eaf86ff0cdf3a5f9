// Stands in for the GoogleARCore plug-in: a plain device whose session tracks while an ARCoreSession component is enabled.
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
    public enum SessionStatus { None, Initializing, Tracking, LostTracking, NotTracking, FatalError }

    public enum LostTrackingReason { None, BadState, InsufficientLight, ExcessiveMotion, InsufficientFeatures }

    public static class Session
    {
        internal static readonly HashSet<ARCoreSession> enabledSessions = new HashSet<ARCoreSession>();
        internal static bool started;

        public static SessionStatus Status =>
            enabledSessions.Count > 0 ? SessionStatus.Tracking : started ? SessionStatus.NotTracking : SessionStatus.None;

        public static LostTrackingReason LostTrackingReason => LostTrackingReason.None;
    }

    public class ARCoreSession : MonoBehaviour
    {
        void OnEnable() { Session.enabledSessions.Add(this); Session.started = true; }
        void OnDisable() { Session.enabledSessions.Remove(this); }
        void OnDestroy() { Session.enabledSessions.Remove(this); }
    }
}
