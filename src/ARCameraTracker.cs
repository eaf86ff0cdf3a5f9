/*
 * Copies the AR session's camera pose and projection onto a Unity camera each frame, starting only
 * after the first AR frame arrives; a one-shot frame handler sets the flag that Update checks.
 */
using UnityEngine;
using UnityEngine.XR.iOS;
public class ARCameraTracker : MonoBehaviour {
	[SerializeField]
	private Camera trackedCamera;
	/// <summary>
	/// Stays false until the first AR frame, so Update never reads a pose before the session
	/// delivers one.
	/// </summary>
	bool sessionStarted = false;

	// Use this for initialization
	void Start () {
		UnityARSessionNativeInterface.ARFrameUpdatedEvent += FirstFrameUpdate;
	}
		
	void OnDestroy() {
		// Covers the case where no frame came before destruction, so the handler is still
		// subscribed.
		UnityARSessionNativeInterface.ARFrameUpdatedEvent -= FirstFrameUpdate;
	}
		
	void FirstFrameUpdate(UnityARCamera cam)
	{
		sessionStarted = true;
		UnityARSessionNativeInterface.ARFrameUpdatedEvent -= FirstFrameUpdate;
	}

	void Update () {
		if (trackedCamera != null && sessionStarted) {
			Matrix4x4 matrix = UnityARSessionNativeInterface.GetARSessionNativeInterface().GetCameraPose();

			trackedCamera.transform.localPosition = UnityARMatrixOps.GetPosition(matrix);
			trackedCamera.transform.localRotation = UnityARMatrixOps.GetRotation(matrix);

			trackedCamera.projectionMatrix = UnityARSessionNativeInterface.GetARSessionNativeInterface ().GetCameraProjection ();
		}
	}
}
