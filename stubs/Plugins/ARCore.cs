// Stands in for the GoogleARCore plug-in: a plain device whose session initialises for a few frames once an ARCoreSession component is enabled, then tracks while it stays enabled.
using System.Collections.Generic;
using System.Linq;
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
            enabledSessions.Any(s => s.frames >= ARCoreSession.InitFrames) ? SessionStatus.Tracking
            : enabledSessions.Count > 0 ? SessionStatus.Initializing : started ? SessionStatus.NotTracking : SessionStatus.None;

        public static LostTrackingReason LostTrackingReason => LostTrackingReason.None;
    }

    public class ARCoreSession : MonoBehaviour
    {
        internal const int InitFrames = 10;
        internal int frames;
        void OnEnable() { frames = 0; Session.enabledSessions.Add(this); Session.started = true; }
        void Update() { frames++; }
        void OnDisable() { Session.enabledSessions.Remove(this); }
        void OnDestroy() { Session.enabledSessions.Remove(this); }
    }
}
