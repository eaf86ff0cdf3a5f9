/*
 * Places point-of-interest markers in the scene and tracks which one is nearest the diver.
 * loadPOIs walks the selected dive profile's itinerary and creates one object per content kind
 * attached to each POI: a pin under the matching target parent, or a streamed OBJ model under the
 * base maps. The add methods build a note or photo from the current computer board position and
 * sensors and persist it into the dive session through the cache helper. Only when that save
 * succeeds do they append it to the session list and spawn a pin named "new_" plus its index. A
 * coroutine polls once per second and publishes the nearest in-range POI through ActualCloserPoi.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.ObjImporter.Scripts.Core;
using Ixvavo.Core.Helpers.SRT;
using UnityEngine;
using UnityEngine.Networking;
using Ixvavo.Core.Models;
using Ixvavo.Core.Helpers.Cache;
using static Ixvavo.Core.Models.ComputerBoard;
using UnityEngine.UI;
using Ixvavo.Core.Helpers.Misc;
/// <summary>
/// loadPOIs and the add methods dereference the public target parent fields and the project,
/// environment, device and dive session managers reached through Managers, so these must be set
/// before either is called; Startup only marks the manager as started.
/// </summary>
public class PoiManager : MonoBehaviour, IGameManager
{
    public ManagerStatus status { get; private set; }
    public string ExtraStatusMessage { get; private set; }
    /// <summary>
    /// Until something assigns it, this holds POI_LOADING, the enum's first member and default
    /// value.
    /// </summary>
    private PoiManager.POI_LOADING_STATUS poiLoadingStatus;
    public PoiManager.POI_LOADING_STATUS PoiLoadingStatus
    {
        get
        {
            return this.poiLoadingStatus;
        }
        // The event fires on every assignment, even when the value is unchanged, so each progress
        // callback of a 3D load while loading raises POI_LOADING_STATUS_CHANGED again.
        private set
        {
            this.poiLoadingStatus = value;
            Debug.Log(poiLoadingStatus);
            EventManager.TriggerEvent(Event.POI_LOADING_STATUS_CHANGED);
        }
    }


    /// <summary>
    /// Search radius in scene units used by checkCloserPOI; a POI at exactly 5 or farther is never
    /// picked.
    /// </summary>
    private float minDistanceCloserPOI = 5f;
    /// <summary>
    /// Nothing in this class sets this to false, so the polling loop keeps running for as long as
    /// the coroutine is alive.
    /// </summary>
    private bool checkCloserPOIEnabled = true;

    /// <summary>
    /// Added only to the y of each created pin; the nearest-POI search uses the raw model
    /// coordinates without it.
    /// </summary>
    private float poiExtraHeight = 0;
    public GameObject targetsPhotoParent;
    public GameObject targetsSketchNoteParent;
    public GameObject targetsTextualNoteParent;
    public GameObject targetsGenericParent;
    public GameObject targetsArtefactParent;

    /// <summary>
    /// The setter skips the event when the same value is assigned again, so the once-per-second
    /// poll raises ACTUAL_CLOSER_POI_CHANGED only when the nearest POI changes, including to or
    /// from null.
    /// </summary>
    private ItineraryPOI actualCloserPoi;
    public ItineraryPOI ActualCloserPoi
    {
        get
        {
            return this.actualCloserPoi;
        }
        set
        {
            if (this.actualCloserPoi == value)
                return;
            this.actualCloserPoi = value;
            EventManager.TriggerEvent(Event.ACTUAL_CLOSER_POI_CHANGED);
        }
    }

    public void Startup()
    {
        this.status = ManagerStatus.Started;
    }

    public void ResetAll()
    {
    }
    /// <summary>
    /// A single POI can produce several objects. For example, a POI with both a photo and a generic
    /// part gets two pins, both named by poi.id, under different parents; sketch and textual pins
    /// are named by their note's id instead.
    /// </summary>
    public void loadPOIs()
    {
        // Joins the cached resource folder and the OBJ filename below.
        char directorySeparator = FileSystemHelper.getDirectorySeparator();

        foreach (ItineraryPOI poi in Managers.projectManager.selectedDiveProfile.itinerary_pois)
        {
            if (poi.photo != null)
            {
                GameObject newPoi = (GameObject) Instantiate(Resources.Load("Prefabs/3D/POI-Pins/POIs/POI"));
                newPoi.transform.name = poi.id.ToString();
                newPoi.transform.parent = targetsPhotoParent.transform;
                newPoi.transform.position = new Vector3(poi.x_model_coordinate, poi.y_model_coordinate + poiExtraHeight, poi.z_model_coordinate);
            }

            if (poi.sketch_note != null)
            {
                GameObject newPoi = (GameObject)Instantiate(Resources.Load("Prefabs/3D/POI-Pins/POIs/SketchNotePOI"));
                newPoi.transform.name = poi.sketch_note.id.ToString();
                newPoi.transform.parent = targetsSketchNoteParent.transform;
                newPoi.transform.position = new Vector3(poi.x_model_coordinate, poi.y_model_coordinate + poiExtraHeight, poi.z_model_coordinate);
            }

            if (poi.textual_note != null)
            {
                GameObject newPoi = (GameObject)Instantiate(Resources.Load("Prefabs/3D/POI-Pins/POIs/TextualNotePOI"));
                newPoi.transform.name = poi.textual_note.id.ToString();
                newPoi.transform.parent = targetsTextualNoteParent.transform;
                newPoi.transform.position = new Vector3(poi.x_model_coordinate, poi.y_model_coordinate + poiExtraHeight, poi.z_model_coordinate);
            }

            if (poi.generic != null)
            {
                GameObject newPoi = (GameObject)Instantiate(Resources.Load("Prefabs/3D/POI-Pins/POIs/POI"));
                newPoi.transform.name = poi.id.ToString();
                newPoi.transform.parent = targetsGenericParent.transform;
                newPoi.transform.position = new Vector3(poi.x_model_coordinate, poi.y_model_coordinate + poiExtraHeight, poi.z_model_coordinate);
                // The pin of the POI whose order_poi is 1 is flagged through SetFirstPoi; later
                // POIs keep the prefab's default.
                if (poi.order_poi == 1)
                {
                    newPoi.GetComponent<PoiController>().SetFirstPoi();
                }
            }

            if (poi.content_3D != null)
            {
                // An empty container that OBJ.LoadObj fills; it goes under baseMapsParent and,
                // unlike the pins, is given no position from the POI coordinates.
                GameObject newPoi = new GameObject();
                newPoi.transform.name = poi.id.ToString();
                newPoi.transform.parent = Managers.environmentManager.baseMapsParent.transform;

                string absolute_device_poi_path = poi.content_3D.absolute_cache_resource_pathfolder + directorySeparator + poi.content_3D.obj_filename;
                string absolute_device_poi_path_to_use = "file:///" + absolute_device_poi_path;

                OBJ.LoadObj(newPoi, absolute_device_location: absolute_device_poi_path_to_use,
                    onStart: (_onStartResponse) => {
                    },
                    onProgress: (_onProgressResponse) =>
                    {
                        // Progress arrives as a fraction: 0.42 becomes 42 and the message "(42%)";
                        // the int cast truncates, so 0.999 shows "(99%)".
                        float _onProgressResponseInPercentage = _onProgressResponse * 100;
                        ExtraStatusMessage = "(" + (int) _onProgressResponseInPercentage + "%)";
                        // Raised again only while loading: progress after the loop's success or
                        // after a failure leaves the status as it is.
                        if (PoiLoadingStatus == POI_LOADING_STATUS.POI_LOADING)
                            PoiLoadingStatus = POI_LOADING_STATUS.POI_LOADING;
                    },
                    onSuccess: (_onSuccessResponse) =>
                    {
                        ExtraStatusMessage = "";
                    },
                    onError: (_onErrorResponse) =>
                    {
                        ExtraStatusMessage = "";
                        // Because the loop sets success right after starting the loads, an error
                        // reported later overrides that success with the failed status.
                        PoiLoadingStatus = POI_LOADING_STATUS.POI_LOADING_FAILED;
                    }
                );
            }



        }

        // This is set once the loop has started every load. The 3D load callbacks run on their own
        // and can set it to failed later.
        PoiLoadingStatus = POI_LOADING_STATUS.POI_LOADING_SUCCESS;
        // Raised once after the whole itinerary is processed, not once per created object.
        EventManager.TriggerEvent(Event.NEW_POI_CREATED);
    }



    /// <summary>
    /// Saves a sketch image, passed in as ready-made bytes with its pixel size, as a new sketch
    /// note at the diver's current board position, then spawns its pin.
    /// </summary>
    public void addSketchPoi(byte[] sketchNoteImage, int width, int height)
    {
        try
        {
            // The board's position is in scene space; it is converted to GPS only when a world
            // reference point exists, otherwise the default GPSCoordinate is kept.
            Vector3 unityPosition = Managers.deviceManager.computerBoard.getComputerBoardData().unityPosition;
            GPSCoordinate gpsPosition = new GPSCoordinate();
            if (Managers.environmentManager.worldUnityReferencePoint != null)
                gpsPosition = GeoConverterHelper.unity2gps(unityPosition, Managers.environmentManager.worldUnityReferencePoint);
            // A null conversion result falls back to (0, 0, 0).
            if (gpsPosition == null)
                gpsPosition = new GPSCoordinate(0, 0, 0);

            SketchNote sketchNote = new SketchNote();
            sketchNote.timestamp = DateTime.Now;
            sketchNote.comment = "";
            sketchNote.filename = "image";
            sketchNote.fileExtension = "jpg";
            sketchNote.gps_coordinate = gpsPosition;
            sketchNote.width = width;
            sketchNote.height = height;
            Debug.Log("SKETCH NOTE DIMENSIONE: " + sketchNote.width + " x " + sketchNote.height);


            float waterTemperature = Managers.deviceManager.computerBoard.getComputerBoardData().waterTemperature;
            float compass = Managers.deviceManager.CompassOrientation;
            // Builds the sensor JSON by concatenation, e.g. 18.5 and 270 give
            // {"water_temperature":18.5,"compass":270}.
            sketchNote.sensors_values = "{\"water_temperature\":" + waterTemperature + ",\"compass\":" + compass + "}";

            // The count before adding becomes the storage key, so it matches the note's list
            // position after Add: with 3 notes the new one is saved under key 3 and its pin is
            // named "new_3". This order of save, then Add, keeps that match.
            int keyIndex = Managers.diveSessionManager.diveSession.sketchNotes.Count;
            string nameFolder = Managers.diveSessionManager.diveSession.keystring_name;

            // If the save returns false, nothing is added, no pin appears and nothing is logged;
            // thrown exceptions are caught and logged below.
            if (IxvavoCacheHelper.saveTargetSketchNoteIntoDiveSession(nameFolder, keyIndex, sketchNote, sketchNoteImage))
            {
                Managers.diveSessionManager.diveSession.sketchNotes.Add(sketchNote);
                GameObject newPoi = (GameObject)Instantiate(Resources.Load("Prefabs/3D/POI-Pins/POIs/SketchNotePOI"));
                newPoi.transform.name = "new_" + (Managers.diveSessionManager.diveSession.sketchNotes.Count - 1); //aggiungo "new_" per distinguermi dagli altri poi
                newPoi.transform.parent = targetsSketchNoteParent.transform;
                newPoi.transform.position = new Vector3(unityPosition.x, unityPosition.y + poiExtraHeight, unityPosition.z);
                EventManager.TriggerEvent(Event.NEW_POI_CREATED);
            }
        }
        catch (Exception ex)
        {
            DebugLogHelper.printLog("IXVAVO-LAB4DIVE", "CANNOT SAVE SKETCH NOTE IMAGE, WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
        }
    }


    /// <summary>
    /// Same flow as addSketchPoi, but the note carries only text in its comment and no image.
    /// </summary>
    public void addTextualPoi(string text)
    {
        try
        {
            // Null or empty text returns before anything is read or saved.
            if (string.IsNullOrEmpty(text))
                return;

            Vector3 unityPosition = Managers.deviceManager.computerBoard.getComputerBoardData().unityPosition;
            GPSCoordinate gpsPosition = new GPSCoordinate();
            if (Managers.environmentManager.worldUnityReferencePoint != null)
                gpsPosition = GeoConverterHelper.unity2gps(unityPosition, Managers.environmentManager.worldUnityReferencePoint);
            if (gpsPosition == null)
                gpsPosition = new GPSCoordinate(0, 0, 0);

            TextualNote textualNote = new TextualNote();
            textualNote.timestamp = DateTime.Now;
            textualNote.comment = text;

            textualNote.gps_coordinate = gpsPosition;


            float waterTemperature = Managers.deviceManager.computerBoard.getComputerBoardData().waterTemperature;
            float compass = Managers.deviceManager.CompassOrientation;
            textualNote.sensors_values = "{\"water_temperature\":" + waterTemperature + ",\"compass\":" + compass + "}";

            int keyIndex = Managers.diveSessionManager.diveSession.textualNotes.Count;
            string nameFolder = Managers.diveSessionManager.diveSession.keystring_name;

            if (IxvavoCacheHelper.saveTargetTextualNoteIntoDiveSession(nameFolder, keyIndex, textualNote))
            {
                Managers.diveSessionManager.diveSession.textualNotes.Add(textualNote);
                GameObject newPoi = (GameObject)Instantiate(Resources.Load("Prefabs/3D/POI-Pins/POIs/TextualNotePOI"));
                newPoi.transform.name = "new_" + (Managers.diveSessionManager.diveSession.textualNotes.Count - 1); //aggiungo "new_" per distinguermi dagli altri poi
                newPoi.transform.parent = targetsTextualNoteParent.transform;
                newPoi.transform.position = new Vector3(unityPosition.x, unityPosition.y + poiExtraHeight, unityPosition.z);
                EventManager.TriggerEvent(Event.NEW_POI_CREATED);
            }
        }
        catch (Exception ex)
        {
            DebugLogHelper.printLog("IXVAVO-LAB4DIVE", "CANNOT SAVE TEXTUAL NOTE, WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
        }
    }



    /// <summary>
    /// Unlike the note methods, takes GPS directly from the board's gpsCoordinate instead of
    /// converting the scene position, and gets the image bytes and size from the texture.
    /// </summary>
    public void addPhotoPoi(Texture2D photoTexture)
    {
        // A null texture returns silently, before the try block.
        if (photoTexture == null)
            return;
        try
        {
            ComputerBoardData computerBoardLastData = Managers.deviceManager.computerBoard.getComputerBoardData();
            GPSCoordinate gps_coordinate;
            if (computerBoardLastData.gpsCoordinate != null)
            {
                gps_coordinate = computerBoardLastData.gpsCoordinate;
            }
            else
            {
                gps_coordinate = new GPSCoordinate();
            }

            string nameFolder = Managers.diveSessionManager.diveSession.keystring_name;
            int keyIndex = Managers.diveSessionManager.diveSession.photos.Count;
            // The texture is encoded to JPG before saving; width and height below come from the
            // same texture.
            byte[] imageBytes = photoTexture.EncodeToJPG();

            Ixvavo.Core.Models.Photo photo = new Ixvavo.Core.Models.Photo();
            photo.timestamp = DateTime.Now;
            photo.type = "recreative";
            photo.comment = "";
            photo.filename = "image";
            photo.fileExtension = "jpg";
            photo.gps_coordinate = gps_coordinate;
            photo.width = photoTexture.width;
            photo.height = photoTexture.height;


            float waterTemperature=Managers.deviceManager.computerBoard.getComputerBoardData().waterTemperature;
            float compass = Managers.deviceManager.CompassOrientation;
            photo.sensors_values = "{\"water_temperature\":"+ waterTemperature +",\"compass\":"+ compass +"}";
            

            if (IxvavoCacheHelper.saveTargetPhotoIntoDiveSession(nameFolder, keyIndex, photo, imageBytes))
            {
                //creo oggetto poi
                Managers.diveSessionManager.diveSession.photos.Add(photo);
                GameObject newPoi = (GameObject) Instantiate(Resources.Load("Prefabs/3D/POI-Pins/POIs/POI"));
                // Photo pins share the generic POI prefab and are switched over through
                // SetPhotoPoi.
                newPoi.GetComponent<PoiController>().SetPhotoPoi();
                newPoi.transform.name = "new_" + (Managers.diveSessionManager.diveSession.photos.Count - 1); //aggiungo "new_" per distinguermi dagli altri poi
                newPoi.transform.parent = targetsPhotoParent.transform;
                // Uses the board data read at the start of the method, so the pin and the stored
                // GPS come from the same sample.
                newPoi.transform.position = new Vector3(computerBoardLastData.unityPosition.x, computerBoardLastData.unityPosition.y + poiExtraHeight, computerBoardLastData.unityPosition.z);
                EventManager.TriggerEvent(Event.NEW_POI_CREATED);
            }
        }
        catch (Exception ex)
        {
            DebugLogHelper.printLog("IXVAVO-LAB4DIVE", "CANNOT SAVE PHOTO IMAGE, WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
        }
    }

    /// <summary>
    /// Each call starts a separate polling loop.
    /// </summary>
    public void startCheckingCloserPOI()
    {
        StartCoroutine(checkCloserPOI());
    }

    /// <summary>
    /// Each pass keeps the POI that is both under the radius and nearer than any found so far. With
    /// distances 7, 3 and 4, the 7 is rejected, 3 is chosen and 4 does not replace it. Ties keep
    /// the earlier POI, and if none is in range the result is null.
    /// </summary>
    private IEnumerator checkCloserPOI()
    {
        while (checkCloserPOIEnabled)
        {
            Vector3 diverPosition = Managers.environmentManager.diver.transform.position;
            float actualDistance = float.MaxValue;
            ItineraryPOI closerPoi = null;
            foreach (ItineraryPOI poi in Managers.projectManager.selectedDiveProfile.itinerary_pois)
            {
                Vector3 poiPosition = new Vector3(poi.x_model_coordinate, poi.y_model_coordinate, poi.z_model_coordinate);
                float dist = Vector3.Distance(diverPosition, poiPosition);
                // actualDistance starts at float.MaxValue, so the first POI within the radius is
                // always accepted.
                if (dist < minDistanceCloserPOI && dist < actualDistance)
                {
                    closerPoi = poi;
                    actualDistance = dist;
                }
            }

            // Assigned on every pass, but the setter raises its event only on a change.
            ActualCloserPoi = closerPoi;
            // WaitForSeconds uses scaled time, so the interval stretches or pauses with
            // Time.timeScale.
            yield return new WaitForSeconds(1);
        }
    }

    public bool existsActualCloserPoi()
    {
        return ActualCloserPoi != null;
    }

    /// <summary>
    /// POI_LOADING is the default, SUCCESS is set after the loadPOIs loop, and FAILED is set by an
    /// OBJ load error.
    /// </summary>
    public enum POI_LOADING_STATUS
    {
        POI_LOADING,
        POI_LOADING_FAILED,
        POI_LOADING_SUCCESS
    }
}
