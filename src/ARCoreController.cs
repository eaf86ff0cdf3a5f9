/*
 * Runs an ARCore session as the tracking back end behind the VioController interface.
 * initVioEngine starts a coroutine that takes down any earlier session, spawns a new one from the
 * prefab and samples the compass every frame until ARCore reports tracking. It then stores the
 * averaged heading, in radians, in the static TrueHeading. Position queries copy the session
 * camera's local-to-world matrix. The north-oriented query premultiplies that matrix by a rotation
 * about the vertical axis built from TrueHeading, so until calibration finishes that rotation is
 * the identity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Net.Sockets;
using System.Linq;
using GoogleARCore;
using Ixvavo.Core.Helpers;


public class ARCoreController : VioController
{
    //Informacion relativa a la transformacion    
    Matrix4x4 DevicePoseARCore;
    Matrix4x4 DevicePoseARCoreTONorth;
    Matrix4x4 Ry;
    /// <summary>
    /// Shared by all instances. It holds degrees only between the averaging and the conversion in
    /// the coroutine, radians afterwards, and stays 0 until the first calibration ends.
    /// </summary>
    public static float TrueHeading = 0;
    
    [SerializeField]
    GameObject ARCoreSessionPrefab;
    
    /// <summary>
    /// Instance named ARCoreDevice; its first child is taken as the tracking camera.
    /// </summary>
    GameObject newARCoreSession;
    GameObject newARCoreSessionCamera;

    ARCoreSession arCoreSession;

    // Initiates the device
    public override void initVioEngine()
    {
        // Returns at once; the session exists after the coroutine's first step, but the heading is
        // ready only once tracking starts.
        StartCoroutine(InitializeARCoreSession());
    }

    public override bool isTracking()
    {
        return (Session.Status == SessionStatus.Tracking);
    }

    public override string getTrackingStatusString()
    {
        return Session.Status.ToString();
    }

    public override string getTrackingProblemString()
    {
        return Session.LostTrackingReason.ToString();
    }

    public override Camera getVioCamera()
    {
        // Unity's overloaded bool test also treats a destroyed object as absent, so this returns
        // null rather than a dead camera.
        if (newARCoreSessionCamera)
        {            
            return newARCoreSessionCamera.GetComponent<Camera>();
        }
        else
        {
            return null;
        }
    }

    public override Vector3 getPositionOrientedToNorth()
    {
        if (newARCoreSessionCamera)
        {            
            PopulateDevicePoseARCore();
            PopulateRy(TrueHeading);
            // Ry multiplies from the left, so the device pose turns about the up axis: with
            // TrueHeading = π/2, a camera at (1, 0, 0) maps to (0, 0, -1).
            DevicePoseARCoreTONorth = Ry * DevicePoseARCore;

            // Column 3 of the affine matrix holds the translation.
            return new Vector3(DevicePoseARCoreTONorth[0, 3], DevicePoseARCoreTONorth[1, 3], DevicePoseARCoreTONorth[2, 3]);
        }
        else
        {
            return Vector3.zero;
        }
    }

    public override Vector3 getPosition()
    {
        // Reads the camera set by CreateSession, so initVioEngine must have run first.
        PopulateDevicePoseARCore();
        return new Vector3(DevicePoseARCore[0, 3], DevicePoseARCore[1, 3], DevicePoseARCore[2, 3]);
    }

    private IEnumerator InitializeARCoreSession(){

        //Clear ARCore
        if(arCoreSession != null)
            arCoreSession.enabled = false;

        // Found by the name CreateSession gives, so the previous session object is gone before a
        // new one is made.
        if (newARCoreSession != null)        
            Destroy(GameObject.Find("ARCoreDevice"));
        
        // Turned on before the first reading so trueHeading reports values inside the loop.
        Input.compass.enabled = true;

        // Wait for ARCore Compass Initialization
        List<float> TrueHeadingValues = new List<float>();
        CreateSession();

        // Compass readings are collected every frame until tracking starts; the heading is their
        // circular mean.
        while (Session.Status != SessionStatus.Tracking)
        {
            float angle = Input.compass.trueHeading;
            TrueHeadingValues.Add(Input.compass.trueHeading);           
            Debug.Log("ARcore calibration. Compass=" + angle);
            yield return null;
        }

        // The mean of the unit vectors holds across north: readings 359 and 1 give 0, not 180.
        TrueHeading = Mathf.Atan2(TrueHeadingValues.Average(h => Mathf.Sin(DegreeToRadian(h))), TrueHeadingValues.Average(h => Mathf.Cos(DegreeToRadian(h)))) * Mathf.Rad2Deg;
        Debug.Log("ARcore calibration. Average Compass=" + TrueHeading);       

        // Converted in place because PopulateRy takes radians. Atan2 keeps the mean within
        // -180..180, so a heading near 270 becomes about -π/2.
        TrueHeading = DegreeToRadian(TrueHeading);

        yield return null;
        
    }

    private void CreateSession()
    {
        newARCoreSession = Instantiate(ARCoreSessionPrefab, Vector3.zero, Quaternion.identity);
        newARCoreSession.name = "ARCoreDevice";
        // The prefab's first child must carry the Camera that getVioCamera returns.
        newARCoreSessionCamera = newARCoreSession.transform.GetChild(0).gameObject;
        arCoreSession = newARCoreSession.GetComponent<ARCoreSession>();
        arCoreSession.enabled = true;
        Debug.Log("ARCore status is: " + Session.Status.ToString());
    }

    /// <summary>
    /// Copies all sixteen entries, rotation and translation, into the field read by both position
    /// getters.
    /// </summary>
    void PopulateDevicePoseARCore()
    {
        DevicePoseARCore[0, 0] = newARCoreSessionCamera.transform.localToWorldMatrix.m00;
        DevicePoseARCore[0, 1] = newARCoreSessionCamera.transform.localToWorldMatrix.m01;
        DevicePoseARCore[0, 2] = newARCoreSessionCamera.transform.localToWorldMatrix.m02;
        DevicePoseARCore[0, 3] = newARCoreSessionCamera.transform.localToWorldMatrix.m03;
        DevicePoseARCore[1, 0] = newARCoreSessionCamera.transform.localToWorldMatrix.m10;
        DevicePoseARCore[1, 1] = newARCoreSessionCamera.transform.localToWorldMatrix.m11;
        DevicePoseARCore[1, 2] = newARCoreSessionCamera.transform.localToWorldMatrix.m12;
        DevicePoseARCore[1, 3] = newARCoreSessionCamera.transform.localToWorldMatrix.m13;
        DevicePoseARCore[2, 0] = newARCoreSessionCamera.transform.localToWorldMatrix.m20;
        DevicePoseARCore[2, 1] = newARCoreSessionCamera.transform.localToWorldMatrix.m21;
        DevicePoseARCore[2, 2] = newARCoreSessionCamera.transform.localToWorldMatrix.m22;
        DevicePoseARCore[2, 3] = newARCoreSessionCamera.transform.localToWorldMatrix.m23;
        DevicePoseARCore[3, 0] = newARCoreSessionCamera.transform.localToWorldMatrix.m30;
        DevicePoseARCore[3, 1] = newARCoreSessionCamera.transform.localToWorldMatrix.m31;
        DevicePoseARCore[3, 2] = newARCoreSessionCamera.transform.localToWorldMatrix.m32;
        DevicePoseARCore[3, 3] = newARCoreSessionCamera.transform.localToWorldMatrix.m33;
    }

    /// <summary>
    /// Builds a rotation of value radians about Unity's Y (up) axis with zero translation; value 0
    /// yields the identity.
    /// </summary>
    void PopulateRy(float value)
    {
        Ry[0, 0] = Mathf.Cos(value);
        Ry[0, 1] = 0;
        Ry[0, 2] = Mathf.Sin(value);
        Ry[0, 3] = 0;
        Ry[1, 0] = 0;
        Ry[1, 1] = 1;
        Ry[1, 2] = 0;
        Ry[1, 3] = 0;
        Ry[2, 0] = -Mathf.Sin(value);
        Ry[2, 1] = 0;
        Ry[2, 2] = Mathf.Cos(value);
        Ry[2, 3] = 0;
        Ry[3, 0] = 0;
        Ry[3, 1] = 0;
        Ry[3, 2] = 0;
        Ry[3, 3] = 1;
    }

    float DegreeToRadian(float angle)
    {
        // For example, 90 gives π/2 and -90 gives -π/2.
        return Mathf.PI * angle / 180.0f;
    }

}
