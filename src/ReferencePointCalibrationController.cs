/*
 * Lets the user pick a map point with a top-down calibration camera and set the acoustic reference
 * point from it. The point is either stored directly or found by a timed calibration against
 * computer-board positions. openPanel shows the panel, raises the camera's depth, records the
 * ZoomInsensitive scale and rescales those objects with zoom; closePanel restores that scale. Pan
 * buttons move the camera, whose x and z give the selected point. Calibration samples new board
 * positions for calibrationDuration seconds, shifts the stored point by the gap between their
 * average and the selected point, saves the settings and raises a completion event.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using Ixvavo.Core.Models;
using static Ixvavo.Core.Models.ComputerBoard;
using System.Linq;
using Ixvavo.Core.Helpers.SRT;

public class ReferencePointCalibrationController : MonoBehaviour
{
    public Camera calibrationCamera;
    public GameObject calibrationPanel;
    public Text actualReferencePointText;
    public Text pointSelectedOnMapText;

    public float initialLocalScale;

    public StatusBarUIController statusBarUIController;
    public int calibrationDuration = 30;

    public float zoomQuantity = 2;
    public int insensitiveObjectsScaleFactor = 25;

    // Start is called before the first frame update
    void Start()
    {
        closePanel();
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// Runs one loop pass per frame through yield return null, until calibrationDuration seconds
    /// have passed since it started.
    /// </summary>
    IEnumerator calibrationCoroutine()
    {
        statusBarUIController.StatusString = "Calibrating base location...";
        DateTime startTime = DateTime.Now;
        DateTime lastReceivedDataTime = DateTime.Now;
        ComputerBoardData computerBoardData;

        List<Vector3> receivedComputerBoardPositions = new List<Vector3>();

        while ((DateTime.Now - startTime).TotalSeconds < calibrationDuration)
        {
            computerBoardData = Managers.deviceManager.computerBoard.getComputerBoardData();
            // Only readings with a newer timestamp are kept, so one reading polled over many
            // frames counts once.
            if (computerBoardData.timestamp > lastReceivedDataTime)
            {
                receivedComputerBoardPositions.Add(computerBoardData.unityPosition);
                lastReceivedDataTime = computerBoardData.timestamp;
            }
            // The seconds left are truncated: 29.6 remaining shows as 29.
            statusBarUIController.StatusString = string.Format("Calibrating base location... [Position logged = {0}]\n{1} seconds to complete.", receivedComputerBoardPositions.Count,(int) (calibrationDuration - (DateTime.Now - startTime).TotalSeconds));
            yield return null;
        }

        if (receivedComputerBoardPositions.Count > 0)
        {
            Vector3 receivedAverage = Vector3.zero;

            foreach (Vector3 v in receivedComputerBoardPositions)
            {
                receivedAverage += v;
            }

            // Averages the samples: readings (0,0,2) and (0,0,4) give (0,0,3).
            receivedAverage /= receivedComputerBoardPositions.Count;

            Vector3 selectedPoint = getPointSelectedOnMap();

            // The offset is added to the current reference point. With an average of (10,0,5) and
            // a selected point of (12,0,5), the point moves 2 along x; then y is zeroed.
            Managers.projectManager.ixvavoSettings.computerBoardReferencePoint += selectedPoint - receivedAverage;
            Managers.projectManager.ixvavoSettings.computerBoardReferencePoint.y = 0f; //enabling again 2D mapping
            Managers.projectManager.ixvavoSettings.saveSettings();

            Managers.projectManager.AcousticReferencePoint = Managers.projectManager.ixvavoSettings.computerBoardReferencePoint;
            statusBarUIController.StatusString = "Calibration completed!";
            setActualReferencePointText();
        }else
        {
            // With no readings, the board position is set to the selected point and the saved
            // settings are left unchanged.
            Managers.deviceManager.computerBoard.hackComputerBoardPosition(getPointSelectedOnMap());
            statusBarUIController.StatusString = "No position data received. Calibration failed! "; ;
        }

        // Raised after both success and failure, but not when stopCalibration ends the coroutine
        // early.
        EventManager.TriggerEvent(Event.REFERENCE_POINT_CALIBRATION_COMPLETED);
    }

    public void openPanel()
    {
        setActualReferencePointText();
        setPointSelectedOnMapText();
        calibrationPanel.SetActive(true);
        // Depth 3 draws the calibration camera over cameras of lower depth; closePanel sets it
        // back to 0.
        calibrationCamera.depth = 3;
        // Only the first tagged object's x scale is recorded, and closePanel later applies it to
        // all of them. With no object carrying the tag, this throws.
        initialLocalScale = GameObject.FindGameObjectWithTag("ZoomInsensitive").transform.localScale.x;
        scaleZoomInsensitiveObjects();
    }

    public void closePanel()
    {
        // Restoring only when the panel is open keeps the closePanel call in Start from applying
        // initialLocalScale before openPanel has recorded it.
        if (calibrationPanel.activeSelf)
        {
            setZoomInsensitiveObjectsScale(initialLocalScale);
        }
        calibrationPanel.SetActive(false);
        calibrationCamera.depth = 0;
    }


    public void movePinUp()
    {
        moveCamera(Vector3.forward);
    }

    public void movePinDown()
    {
        moveCamera(Vector3.back);
    }

    public void movePinLeft()
    {
        moveCamera(Vector3.left);
    }

    public void movePinRight()
    {
        moveCamera(Vector3.right);
    }

    public void zoomIN()
    {
        zoom(zoomQuantity);
    }

    public void zoomOUT()
    {
        zoom(-zoomQuantity);
    }


    private void zoom(float quantity)
    {
        // Zooming in subtracts: from size 5 with zoomQuantity 2, zoomIN gives 3 and then 1. The
        // next step, to -1, is refused, so a size of 1 or more never drops below 1.
        float newOrtoghonalSize = calibrationCamera.orthographicSize - quantity;
        if (newOrtoghonalSize >= 1)
        {
            calibrationCamera.orthographicSize = newOrtoghonalSize;
        }

        scaleZoomInsensitiveObjects();
    }

    private void scaleZoomInsensitiveObjects()
    {
        // Objects scale with the view: a size of 50 and a factor of 25 give scale 2.
        setZoomInsensitiveObjectsScale(calibrationCamera.orthographicSize / insensitiveObjectsScaleFactor);
    }

    private void setZoomInsensitiveObjectsScale(float scale)
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("ZoomInsensitive");
        foreach (GameObject obj in objs)
        {
            obj.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
    private void moveCamera(Vector3 direction)
    {
        // Each step is a tenth of the orthographic size: at size 20 a press moves 2 units, so
        // panning moves the same share of the view at any zoom.
        float movingConstant = calibrationCamera.orthographicSize / 10;
        calibrationCamera.transform.position += (direction * movingConstant);
        setPointSelectedOnMapText();    
    }

    /// <summary>
    /// A calibration that is still running is stopped first, so only one run adds its offset.
    /// </summary>
    public void startCalibration()
    {
        // A calibration still running is stopped first, so only one adds its offset.
        StopAllCoroutines();
        StartCoroutine(calibrationCoroutine());
    }

    public void stopCalibration()
    {
        StopAllCoroutines();
        statusBarUIController.StatusString = "Calibration cancelled!";
    }

    /// <summary>
    /// Stores the selected point directly as the reference point, with no board data and no
    /// averaging.
    /// </summary>
    public void getReferencePoint()
    {
        Vector3 point = getPointSelectedOnMap();

        Managers.projectManager.ixvavoSettings.computerBoardReferencePoint = point;
        Managers.projectManager.ixvavoSettings.computerBoardReferencePoint.y = 0f; //enabling again 2D mapping
        Managers.projectManager.ixvavoSettings.saveSettings();

        Managers.projectManager.AcousticReferencePoint = Managers.projectManager.ixvavoSettings.computerBoardReferencePoint;


        statusBarUIController.StatusString = "Reference Point saved!";
        setActualReferencePointText();
    }

    private void setActualReferencePointText()
    {
        Vector3 actualReferencePoint = Managers.projectManager.AcousticReferencePoint;
        actualReferencePointText.text = string.Format("Actual acoustic base location\n" + getCoordinatesString(actualReferencePoint));
    }

    private void setPointSelectedOnMapText()
    {
        Vector3 unityPoint = getPointSelectedOnMap();
        pointSelectedOnMapText.text = string.Format("Point selected on map\n" + getCoordinatesString(unityPoint));
    }

    private Vector3 getPointSelectedOnMap()
    {
        // y is dropped, so the selected point and the reference point stay on the horizontal
        // plane.
        return new Vector3(calibrationCamera.transform.position.x, 0f, calibrationCamera.transform.position.z); //Reducing bidimensional mapping
    }

    private String getCoordinatesString(Vector3 unityPoint)
    {
        // When conversion returns null, the GPS parts show NA.
        GPSCoordinate gpsPoint = GeoConverterHelper.unity2gps(unityPoint, Managers.environmentManager.worldUnityReferencePoint);
        string lat = "NA";
        string lon = "NA";
        string alt = "NA";

        if (gpsPoint != null)
        {
            lat = gpsPoint.latitude.ToString("##0.#######");
            lon = gpsPoint.longitude.ToString("##0.#######");
            alt = gpsPoint.altitude.ToString("##0.######");
        }
        // NED order: north is Unity z, east is x, and down is the negated y.
        return string.Format("NED: N={0} E={1} D={2}\nGPS: lat = {3} lon = {4}",
                        unityPoint.z.ToString("##0.00"),
                        unityPoint.x.ToString("##0.00"),
                        ((-unityPoint.y).ToString("##0.00")),
                        lat,
                        lon);
    }

}
