/*
 * Builds the 3D scene for the selected dive profile and controls how it is shown.
 * loadBasemapsInEnvironment loads the profile's OBJ models one after another. Each finished load
 * places, rotates and scales its model under baseMapsParent, records its content type and starts
 * the next index; once all are in, only bathymetry basemaps are visible. The grid and the basemaps
 * are shown alternately, and the AR switch swaps bathymetry for hypothesis basemaps using the same
 * recorded types. Other members choose between a third-person and an orthographic top camera, zoom
 * the top camera and track the diver's path, firing an EventManager event on each change.
 */
using Assets.ObjImporter.Scripts.Core;
using Ixvavo.Core.Helpers.Cache;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Helpers.SRT;
using Ixvavo.Core.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class EnvironmentManager : MonoBehaviour, IGameManager
{
    public GameObject baseMapsParent;
    public GameObject diver;
    public GameObject grid;
    /// <summary>
    /// Serialized start value for the grid; loading overwrites it from the profile's content count.
    /// </summary>
    public bool isGridActive = false;

    #region state
    public enum ENVIRONMENT_LOADING_STATUS
    {
        BASEMAPS_LOADING,
        BASEMAPS_LOADING_FAILED,
        BASEMAPS_LOADED
    };

    public enum VIEW_MODALITY
    {
        THIRD_PERSON_VIEW,
        TOP_VIEW,
        /// <summary>
        /// TOP_VIEW_MODIFIED is the top view after a zoom; unlike the other two modes it keeps the
        /// camera's changed size and position.
        /// </summary>
        TOP_VIEW_MODIFIED
    };

    // Public
    public ManagerStatus status
    {
        get;
        private set;
    }

    /// <summary>
    /// Progress text for the basemap being loaded, such as "2/5 (Elapsed seconds: 3s)", cleared
    /// when that basemap finishes.
    /// </summary>
    public string ExtraStatusMessage
    {
        get;
        private set;
    } = "";

    private ENVIRONMENT_LOADING_STATUS environmentLoadingStatus;

    /// <summary>
    /// Captured once in Startup so resetTopCamera can undo zooms.
    /// </summary>
    private float initialTopCameraSize;
    private Vector3 initialTopCameraLocalPosition;

    DiverLineTrackingController diverLineTrackingController;
    private bool isDiverLineTrackingActive;

    /// <summary>
    /// Pairs a GPS reference point with the matching point in Unity space; it starts with no GPS
    /// point at the origin and is filled from the first basemap only.
    /// </summary>
    public WorldUnityReferencePoint worldUnityReferencePoint = new WorldUnityReferencePoint(null, Vector3.zero);
    /// <summary>
    /// Maps each basemap's GameObject name, "basemap_" plus its index, to its content type;
    /// setActiveBasemapsPerType and isArSwitchingAvailable read it.
    /// </summary>
    private Dictionary<string, Content3DType> basemapsTypes = new Dictionary<string, Content3DType>();

    public Camera thirdPersonCamera;
    public Camera topCamera;
    private VIEW_MODALITY viewModality;
    private bool isARenabled;
    /// <summary>
    /// Orthographic size change per zoom step; zoomIN subtracts it and zoomOUT adds it.
    /// </summary>
    public float zoomQuantity = 2f;
    #endregion

    #region IGameMangaer
    public ENVIRONMENT_LOADING_STATUS EnvironmentLoadingStatus
    {
        get
        {
            return environmentLoadingStatus;
        }
        // Fires ENVIRONMENT_LOADING_STATUS_CHANGED on every assignment, including each progress
        // report while a basemap loads.
        private set
        {
            environmentLoadingStatus = value;
            EventManager.TriggerEvent(Event.ENVIRONMENT_LOADING_STATUS_CHANGED);
        }
    }

    public void Startup()
    {
        status = ManagerStatus.Initializing;

        // Applies the serialized isGridActive so the grid and basemaps start in opposite states.
        updateGridStatus();

        diverLineTrackingController = diver.GetComponent<DiverLineTrackingController>();
        // Disables the tracking component and clears its points; if the diver has no
        // DiverLineTrackingController the flag simply stays false.
        IsDiverLineTrackingActive = false;

        initialTopCameraLocalPosition = (topCamera.transform.position);
        initialTopCameraSize = topCamera.orthographicSize;

        // Set through the field, so camera depths are not changed and no event is fired here.
        viewModality = VIEW_MODALITY.TOP_VIEW;


        status = ManagerStatus.Started;
    }

    public void ResetAll()
    {

    }

    public bool IsDiverLineTrackingActive
    {
        get
        {
            return isDiverLineTrackingActive;
        }
        // The flag follows the controller only when one exists; turning tracking on or off also
        // clears any recorded points, so each run starts a fresh line.
        set
        {
            if (diverLineTrackingController != null)
            {
                diverLineTrackingController.enabled = value;
                diverLineTrackingController.clearPoints();
                isDiverLineTrackingActive = value;
            }
            else
            {
                isDiverLineTrackingActive = false;
            }
            EventManager.TriggerEvent(Event.DIVER_LINE_TRACKING_STATUS_CHANGED);
        }
    }

    public void switchDiverLineTracking()
    {
        // Toggles from the component's enabled state rather than the stored flag.
        IsDiverLineTrackingActive = !diverLineTrackingController.enabled;
    }

    public void switchGridOnOff()
    {
        // Reads the grid's own active state, so the toggle follows the scene even if isGridActive
        // was changed elsewhere.
        isGridActive = !grid.activeSelf;
        updateGridStatus();
    }

    private void updateGridStatus()
    {
        // Grid and basemaps are shown alternately: isGridActive true hides baseMapsParent.
        grid.SetActive(isGridActive);
        baseMapsParent.SetActive(!isGridActive);
        EventManager.TriggerEvent(Event.GRID_STATUS_CHANGED);
    }

    public void loadBasemapsInEnvironment()
    {
        // A new load starts from no types, so its basemap names can be added again.
        basemapsTypes.Clear();
        StartCoroutine(coroutine_basemapsInstantiation(0));
    }

    private IEnumerator coroutine_basemapsInstantiation_old(int currentIndex)
    {
        DiveProfile selectedDiveProfile = Managers.projectManager.selectedDiveProfile;

        Debug.Log("coroutine_basemapsInstantiation Count: " + selectedDiveProfile.contents3D.Count);

        isGridActive = selectedDiveProfile.contents3D.Count == 0;
        updateGridStatus();

        if (currentIndex == selectedDiveProfile.contents3D.Count)
        {
            setActiveBasemapsPerType(Content3DType.BATHYMETRY);
            EnvironmentLoadingStatus = ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADED;
            yield break;
        }

        char directorySeparator = FileSystemHelper.getDirectorySeparator();

        GameObject basemapGameObject = new GameObject();
        basemapGameObject.transform.name = "basemap_" + currentIndex;
        basemapGameObject.transform.parent = baseMapsParent.transform;

        Content3D c3D = selectedDiveProfile.contents3D[currentIndex];
        string obj_filename = "file:///" + c3D.absolute_cache_resource_pathfolder + directorySeparator + c3D.obj_filename;

        Debug.Log("_-----> " + obj_filename);

        OBJ.LoadObj(basemapGameObject,
                        obj_filename,
                        false,
                        (string _onStartResponse) => {
                        },
                        (float _onProgressResponse) => {

                            // A fraction of 0.42 becomes 42 and is shown as "(42%)" after the
                            // truncating cast.
                            float progress = _onProgressResponse * 100;
                            ExtraStatusMessage = currentIndex + "/" + selectedDiveProfile.contents3D.Count + " (" + (int)progress + "%)";

                            EnvironmentLoadingStatus = ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADING;

                        },
                        (GameObject _onSuccessResponse) => {

                            try
                            {
                                ExtraStatusMessage = "";

                                if (c3D.transformations != null)
                                {
                                    float[,] rotationMatrix = new float[3, 3];
                                    rotationMatrix[0, 0] = c3D.transformations.rotation_matrix[0];
                                    rotationMatrix[0, 1] = c3D.transformations.rotation_matrix[1];
                                    rotationMatrix[0, 2] = c3D.transformations.rotation_matrix[2];

                                    rotationMatrix[1, 0] = c3D.transformations.rotation_matrix[3];
                                    rotationMatrix[1, 1] = c3D.transformations.rotation_matrix[4];
                                    rotationMatrix[1, 2] = c3D.transformations.rotation_matrix[5];

                                    rotationMatrix[2, 0] = c3D.transformations.rotation_matrix[6];
                                    rotationMatrix[2, 1] = c3D.transformations.rotation_matrix[7];
                                    rotationMatrix[2, 2] = c3D.transformations.rotation_matrix[8];

                                    SRTransformerHelper.rotate3DObjectUsingRotationMatrix(basemapGameObject, rotationMatrix);
                                    basemapGameObject.transform.localScale = c3D.transformations.axis_scale_factor;

                                    if (currentIndex == 0)
                                    {
                                        Vector3 modelFixedPoint = SRTransformerHelper.rotate3DPointUsingRorationMatrix(c3D.transformations.model_reference_point, rotationMatrix);
                                        worldUnityReferencePoint = new WorldUnityReferencePoint(c3D.transformations.gps_world_reference_point, modelFixedPoint);
                                    }


                                }
                                else
                                {
                                    DebugLogHelper.printLog("IXVAVO-CORE", "No transformation for content 3D index: " + currentIndex, DebugLogHelper.LOG_TYPE.ERROR);
                                }

                                basemapsTypes.Add(basemapGameObject.transform.name, c3D.content_3D_type);

                                StartCoroutine(coroutine_basemapsInstantiation_old(++currentIndex));

                            }
                            catch (Exception ex)
                            {
                                DebugLogHelper.printLog(name, "Error during Basemap Instantiation: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                            }

                        },
                        (string _onErrorResponse) => {
                            EnvironmentLoadingStatus = ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADING_FAILED;
                        });

    }

    /// <summary>
    /// Each call handles one index: it either finishes when currentIndex equals the content count,
    /// or starts an async load whose success callback starts a new coroutine for the next index, so
    /// models load strictly one at a time. The coroutine itself never yields a value; all waiting
    /// happens inside the loader.
    /// </summary>
    private IEnumerator coroutine_basemapsInstantiation(int currentIndex)
    {
        DiveProfile selectedDiveProfile = Managers.projectManager.selectedDiveProfile;

        Debug.Log("coroutine_basemapsInstantiation Count: " + selectedDiveProfile.contents3D.Count);

        // Recomputed on every step: an empty profile shows the grid, and any content shows the
        // basemaps.
        isGridActive = selectedDiveProfile.contents3D.Count == 0;
        updateGridStatus();

        // For an empty profile index 0 equals the count, so loading ends at once with LOADED and
        // no basemaps.
        if (currentIndex == selectedDiveProfile.contents3D.Count)
        {
            // Only bathymetry basemaps are shown at the end; hypothesis basemaps stay hidden until
            // switchAR.
            setActiveBasemapsPerType(Content3DType.BATHYMETRY);
            EnvironmentLoadingStatus = ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADED;
            yield break;
        }

        char directorySeparator = FileSystemHelper.getDirectorySeparator();


        Content3D c3D = selectedDiveProfile.contents3D[currentIndex];
        string obj_filename = c3D.absolute_cache_resource_pathfolder + directorySeparator + c3D.obj_filename;

        Debug.Log("_-----> " + obj_filename);

        // Holds the loader component for this single load; it is destroyed once the model has been
        // placed.
        GameObject objLoaderGameObject = new GameObject();
        Dummiesman.OBJLoader objLoader = objLoaderGameObject.AddComponent<Dummiesman.OBJLoader>();

        objLoader.LoadAsync(obj_filename,
                                (int _onProgressResponse) => {

                                    // The progress value is a count of elapsed seconds: index 1 of
                                    // 3 after 4 seconds reads "1/3 (Elapsed seconds: 4s)".
                                    ExtraStatusMessage = currentIndex + "/" + selectedDiveProfile.contents3D.Count + " (Elapsed seconds: " + (_onProgressResponse) + "s)";

                                    EnvironmentLoadingStatus = ENVIRONMENT_LOADING_STATUS.BASEMAPS_LOADING;

                                },
                                (GameObject _onSuccessResponse) => {

                                    try
                                    {
                                        GameObject basemapGameObject = _onSuccessResponse;
                                        basemapGameObject.transform.name = "basemap_" + currentIndex;
                                        // The loaded object is renamed to match its basemapsTypes
                                        // key and moved under baseMapsParent, so grid toggling and
                                        // type filtering reach it.
                                        basemapGameObject.transform.parent = baseMapsParent.transform;

                                        ExtraStatusMessage = "";

                                        if (c3D.transformations != null)
                                        {
                                            // The nine values are read in row-major order: entry
                                            // [r, c] comes from index r * 3 + c, so [1, 2] comes
                                            // from index 5.
                                            float[,] rotationMatrix = new float[3, 3];
                                            rotationMatrix[0, 0] = c3D.transformations.rotation_matrix[0];
                                            rotationMatrix[0, 1] = c3D.transformations.rotation_matrix[1];
                                            rotationMatrix[0, 2] = c3D.transformations.rotation_matrix[2];

                                            rotationMatrix[1, 0] = c3D.transformations.rotation_matrix[3];
                                            rotationMatrix[1, 1] = c3D.transformations.rotation_matrix[4];
                                            rotationMatrix[1, 2] = c3D.transformations.rotation_matrix[5];

                                            rotationMatrix[2, 0] = c3D.transformations.rotation_matrix[6];
                                            rotationMatrix[2, 1] = c3D.transformations.rotation_matrix[7];
                                            rotationMatrix[2, 2] = c3D.transformations.rotation_matrix[8];

                                            Ixvavo.Core.Helpers.SRT.SRTransformerHelper.rotate3DObjectUsingRotationMatrix(basemapGameObject, rotationMatrix);
                                            // Multiplies component-wise with the loader's scale:
                                            // (1, 1, 1) times (1, -1, 2) gives (1, -1, 2).
                                            basemapGameObject.transform.localScale = Vector3.Scale(basemapGameObject.transform.localScale, c3D.transformations.axis_scale_factor);

                                            // Only the first basemap anchors the GPS mapping; its
                                            // model reference point is rotated with the same
                                            // matrix so it lines up with the rotated mesh.
                                            if (currentIndex == 0)
                                            {
                                                Vector3 modelFixedPoint = Ixvavo.Core.Helpers.SRT.SRTransformerHelper.rotate3DPointUsingRorationMatrix(c3D.transformations.model_reference_point, rotationMatrix);
                                                worldUnityReferencePoint = new WorldUnityReferencePoint(c3D.transformations.gps_world_reference_point, modelFixedPoint);
                                            }


                                        }
                                        else
                                        {
                                            // Without transformations the model keeps the loader's
                                            // orientation and scale and is still recorded and
                                            // counted.
                                            DebugLogHelper.printLog("IXVAVO-CORE", "No transformation for content 3D index: " + currentIndex, DebugLogHelper.LOG_TYPE.ERROR);
                                        }

                                        basemapsTypes.Add(basemapGameObject.transform.name, c3D.content_3D_type);

                                        Destroy(objLoaderGameObject);

                                        // The next load starts only after this model is placed and
                                        // recorded.
                                        StartCoroutine(coroutine_basemapsInstantiation(++currentIndex));

                                    }
                                    catch (Exception ex)
                                    {
                                        // The next coroutine is started only at the end of the
                                        // try, so after an exception later basemaps are not loaded
                                        // and EnvironmentLoadingStatus keeps its last value.
                                        DebugLogHelper.printLog(name, "Error during Basemap Instantiation: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                                    }

                                });

    }

    /// <summary>
    /// c3Type is compared with each recorded Content3DType.type; children of baseMapsParent with no
    /// entry in basemapsTypes are always hidden.
    /// </summary>
    private void setActiveBasemapsPerType(String c3Type)
    {
        foreach (Transform basemap in baseMapsParent.transform)
        {
            Content3DType basemapType;
            bool isBasemapActive = basemapsTypes.TryGetValue(basemap.name, out basemapType) && basemapType.type.Equals(c3Type);
            basemap.gameObject.SetActive(isBasemapActive);

        }
    }

    public VIEW_MODALITY ViewModality
    {
        get
        {
            return viewModality;
        }
        set
        {
            viewModality = value;

            // The camera with the higher depth renders last, so the one given depth 2 is seen.
            // Both plain modes reset the top camera, while TOP_VIEW_MODIFIED keeps the zoom it was
            // set for.
            switch (viewModality)
            {
                case VIEW_MODALITY.THIRD_PERSON_VIEW:
                    resetTopCamera();
                    thirdPersonCamera.GetComponent<Camera>().depth = 2;
                    topCamera.GetComponent<Camera>().depth = 1;
                    break;
                case VIEW_MODALITY.TOP_VIEW:
                    resetTopCamera();
                    thirdPersonCamera.GetComponent<Camera>().depth = 1;
                    topCamera.GetComponent<Camera>().depth = 2;
                    break;
                case VIEW_MODALITY.TOP_VIEW_MODIFIED:
                    thirdPersonCamera.GetComponent<Camera>().depth = 1;
                    topCamera.GetComponent<Camera>().depth = 2;
                    break;
            }

            EventManager.TriggerEvent(Event.VIEW_MODALITY_CHANGED);
        }
    }

    public void resetTopCamera()
    {
        topCamera.transform.localPosition = initialTopCameraLocalPosition;
        topCamera.orthographicSize = initialTopCameraSize;
    }

    public void switchViewModality()
    {
        // Both top modes switch to third person; third person returns to an unzoomed TOP_VIEW.
        switch (viewModality)
        {
            case VIEW_MODALITY.THIRD_PERSON_VIEW:
                ViewModality = VIEW_MODALITY.TOP_VIEW;
                break;
            default:
                ViewModality = VIEW_MODALITY.THIRD_PERSON_VIEW;
                break;
        }
    }



    /// <summary>
    /// A smaller orthographic size gives a closer view. With zoomQuantity 2, size 5 after zoomIN
    /// becomes 3, while size 2 would become 0, outside 1 to 50, so it stays 2. The mode becomes
    /// TOP_VIEW_MODIFIED either way, even from third-person view.
    /// </summary>
    private void zoom(float quantity)
    {
        float newSize = topCamera.orthographicSize - quantity;

        if (newSize >= 1f && newSize <= 50)
        {
            topCamera.orthographicSize = newSize;
        }

        ViewModality = VIEW_MODALITY.TOP_VIEW_MODIFIED;
    }
    public void zoomIN()
    {
        zoom(zoomQuantity);
    }
    public void zoomOUT()
    {
        zoom(-zoomQuantity);
    }

    public bool isZoomEnabled()
    {
        return viewModality != VIEW_MODALITY.THIRD_PERSON_VIEW;
    }

    public bool isViewModified()
    {
        return viewModality == VIEW_MODALITY.TOP_VIEW_MODIFIED;
    }

    public bool isThirdPersonViewModality()
    {
        return viewModality == VIEW_MODALITY.THIRD_PERSON_VIEW;
    }

    public Camera getCurrentCamera()
    {
        switch (viewModality)
        {
            case VIEW_MODALITY.THIRD_PERSON_VIEW:
                return thirdPersonCamera;

            default:
                return topCamera;
        }
    }

    /// <summary>
    /// Stores whether hypothesis basemaps are shown instead of bathymetry; setting it fires
    /// AR_STATUS_CHANGED but does not itself change which basemaps are visible.
    /// </summary>
    public bool IsARpast
    {
        get
        {
            return isARenabled;
        }
        set
        {
            isARenabled = value;
            EventManager.TriggerEvent(Event.AR_STATUS_CHANGED);
        }
    }

    public void switchAR()
    {
        IsARpast = !isARenabled;

        // Visibility is applied after the flag, so listeners of AR_STATUS_CHANGED run before the
        // basemaps are switched.
        setActiveBasemapsPerType(IsARpast ? Content3DType.HYPOTHESIS : Content3DType.BATHYMETRY);
    }

    /// <summary>
    /// Builds probe values with only type set and asks whether the recorded types hold both a
    /// bathymetry and a hypothesis basemap; the match depends on Content3DType's own equality.
    /// </summary>
    public bool isArSwitchingAvailable()
    {
        Content3DType bathymetryC3Dtype = new Content3DType();
        bathymetryC3Dtype.type = Content3DType.BATHYMETRY;
        Content3DType hypothesisC3Dtype = new Content3DType();
        hypothesisC3Dtype.type = Content3DType.HYPOTHESIS;

        return basemapsTypes.ContainsValue(bathymetryC3Dtype) && basemapsTypes.ContainsValue(hypothesisC3Dtype);
    }
    #endregion
}
