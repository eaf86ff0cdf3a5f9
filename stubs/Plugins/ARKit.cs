// Stands in for the Unity ARKit plug-in (its part of UnityEngine.XR.iOS): a plain device whose camera pose stays at the origin.
// The session runs while a UnityARCameraManager is in the scene: ARFrameUpdatedEvent is raised each frame.

namespace UnityEngine.XR.iOS
{
    public enum ARTrackingState { ARTrackingStateNotAvailable, ARTrackingStateLimited, ARTrackingStateNormal }

    public enum ARTrackingStateReason
    {
        ARTrackingStateReasonNone, ARTrackingStateReasonInitializing, ARTrackingStateReasonExcessiveMotion,
        ARTrackingStateReasonInsufficientFeatures, ARTrackingStateReasonRelocalizing
    }

    public struct UnityARCamera
    {
        public ARTrackingState trackingState;
        public ARTrackingStateReason trackingReason;
    }

    public class UnityARSessionNativeInterface
    {
        public delegate void ARFrameUpdate(UnityARCamera camera);
        public static event ARFrameUpdate ARFrameUpdatedEvent;

        // As in Unity, a destroyed subscriber's handler does nothing (there it throws a MissingReferenceException).
        internal static void RaiseFrame(UnityARCamera camera)
        {
            foreach (ARFrameUpdate h in ARFrameUpdatedEvent?.GetInvocationList() ?? new System.Delegate[0])
                if (!(h.Target is Object o) || o != null) h(camera);
        }

        static readonly UnityARSessionNativeInterface instance = new UnityARSessionNativeInterface();
        public static UnityARSessionNativeInterface GetARSessionNativeInterface() => instance;

        // ARKit's pose (right-handed); identity: the device where it started.
        public Matrix4x4 GetCameraPose() => Matrix4x4.identity;
        public Matrix4x4 GetCameraProjection() => Matrix4x4.Perspective(60f, 4f / 3f, 0.01f, 30f);
    }

    // The scene's session runner (the plug-in's camera manager): the session runs from its first frame and tracks.
    public class UnityARCameraManager : MonoBehaviour
    {
        void Update() => UnityARSessionNativeInterface.RaiseFrame(new UnityARCamera { trackingState = ARTrackingState.ARTrackingStateNormal });
    }

    // Converts ARKit's right-handed matrices to Unity's left-handed space (z mirrored).
    public static class UnityARMatrixOps
    {
        public static Vector3 GetPosition(Matrix4x4 m) => new Vector3(m.m03, m.m13, -m.m23);

        public static Quaternion GetRotation(Matrix4x4 m) =>
            Quaternion.LookRotation(new Vector3(-m.m02, -m.m12, m.m22), new Vector3(m.m01, m.m11, -m.m21));
    }
}
