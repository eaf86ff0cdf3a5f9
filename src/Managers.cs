/*
 * Holds one static reference to each game manager on the same GameObject and starts them in a
 * fixed order. Awake runs Startup, which fills the static properties, calls Startup on each
 * manager and then starts a coroutine. That coroutine polls every frame until each manager reports
 * Started; this object then reports Started and fires MANAGERS_STARTED. ResetAll asks every
 * manager to reset and runs the same poll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// These attributes make Unity add any missing manager component, so GetComponent in Startup finds
/// all seven.
/// </summary>
[RequireComponent(typeof(ProjectManager))]
[RequireComponent(typeof(WebServiceManager))]
[RequireComponent(typeof(DevicesManager))]
[RequireComponent(typeof(PoiManager))]
[RequireComponent(typeof(DiveSessionManager))]
[RequireComponent(typeof(EnvironmentManager))]
[RequireComponent(typeof(TrackingManager))]
public class Managers : MonoBehaviour, IGameManager
{
    public static WebServiceManager webServiceManager { get; private set; }
    public static ProjectManager projectManager { get; private set; }
    public static DevicesManager deviceManager { get; private set; }
    public static PoiManager poiManager { get; private set; }
    public static DiveSessionManager diveSessionManager { get; private set; }
    public static EnvironmentManager environmentManager { get; private set; }
    public static TrackingManager trackingManager { get; private set; }
    /// <summary>
    /// Taken from the first child of this object, so the object needs at least one child before
    /// Awake.
    /// </summary>
    public static GameObject dependeces { get; private set; }
    private List<IGameManager> _startSequence;
    public ManagerStatus status { get; private set; }

    void Awake()
    {
        status = ManagerStatus.Initializing;
        Startup();
    }

    public void Startup()
    {
        dependeces = transform.GetChild(0).gameObject;
        webServiceManager = GetComponent<WebServiceManager>();
        projectManager = GetComponent<ProjectManager>();
        deviceManager = GetComponent<DevicesManager>();
        poiManager = GetComponent<PoiManager>();
        diveSessionManager = GetComponent<DiveSessionManager>();
        environmentManager = GetComponent<EnvironmentManager>();
        trackingManager = GetComponent<TrackingManager>();


        // All static references are set before any Startup call below, so a manager may read the
        // Managers properties in its own Startup; managers start synchronously in this list's
        // order.
        _startSequence = new List<IGameManager>();
        _startSequence.Add(projectManager);
        _startSequence.Add(webServiceManager);
        _startSequence.Add(environmentManager);
        _startSequence.Add(poiManager);
        _startSequence.Add(diveSessionManager);
        _startSequence.Add(deviceManager);
        _startSequence.Add(trackingManager);

        foreach (IGameManager manager in _startSequence)
        {
            manager.Startup();
        }

        StartCoroutine(CheckManagersStatus());
    }

    public void ResetAll()
    {
        status = ManagerStatus.Initializing;
        foreach (IGameManager manager in _startSequence)
        {
            manager.ResetAll();
        }
        StartCoroutine(CheckManagersStatus());
    }

    private IEnumerator CheckManagersStatus()
    {
        // Waits one frame, so the first count happens after the synchronous Startup calls.
        yield return null;

        int numModules = _startSequence.Count;
        int numReady = 0;

        while (numReady < numModules)
        {
            // Counts are recomputed each frame, and progress is logged only when more are ready
            // than on the previous frame. With seven managers: 5 ready logs "Managers progress:
            // 5/7", a later frame still at 5 logs nothing, then 7 logs again and ends the loop.
            int lastReady = numReady;
            numReady = 0;

            foreach (IGameManager manager in _startSequence)
            {
                if (manager.status == ManagerStatus.Started)
                { numReady++; }

            }

            if (numReady > lastReady)
            { Debug.Log("Managers progress: " + numReady + "/" + numModules); }

            if (numReady == numModules)
            { break; }

            yield return null;
        }

        status = ManagerStatus.Started;

        EventManager.TriggerEvent(Event.MANAGERS_STARTED);

        Debug.Log("<color=green>All managers started up</color>");
    }
}
