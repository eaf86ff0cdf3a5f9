/*
 * ProjectManager configures the app for one project type and runs the boot sequence that checks
 * the network, verifies the cache, loads the list of places and loads the chosen dive profile.
 * Startup must run first: it fixes the thread culture, applies project-specific settings, reads
 * the saved settings, sets the colors and builds the language cycle. Boot is a chain of callbacks:
 * checkInternetConnection, then boot, then the cache integrity check, then either downloadPlaces
 * or loadPlacesFromCache. Each stage assigns BootStatus, which fires BOOT_STATUS_CHANGED so
 * listeners can read BootStatus and bootStatusMessage. The workingOffline flag, set by the
 * connectivity check, decides whether places and dive profiles come from the network or from the
 * cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ixvavo.Core.Helpers;
using Ixvavo.Core.Models;
using Ixvavo.Core.Helpers.Misc;
using Ixvavo.Core.Helpers.Cache;
using System.Threading;
using System.Globalization;
using UnityEngine.Android;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Events;

public class ProjectManager : MonoBehaviour, IGameManager
{
    public ManagerStatus status { get; private set; }
    /// <summary>
    /// The project type selects the palette in setBaseColors, the settings overrides in
    /// modifySettings and the project string that downloadPlaces sends.
    /// </summary>
    public enum PROJECT_TYPES
    {
        GARBERO,
        CALSAZO,
        FENRODOR,
        GARSATIA,
        JALVILIO,
        TELDERIA
    }

    /// <summary>
    /// Set from the cache in loadDiveProfile or in onSuccess_downloadDP; the latter can leave it
    /// null when the cache read-back fails.
    /// </summary>
    public DiveProfile selectedDiveProfile;
    /// <summary>
    /// Null until a places load succeeds; getPlace, getUnderwaterSite and initDefaultDiveProfile
    /// iterate it, so they must run only after PLACES_LOADED.
    /// </summary>
    public List<Place> places { get; private set; }
    public Place selectedPlace { get; private set; }
    public UnderwaterSite selectedUws { get; private set; }

    public IxvavoSettings ixvavoSettings = new IxvavoSettings();

    public Color32 darkerColor;
    public Color32 lighterColor;

    [System.Serializable]
    public class ActiveLanguages
    {
        public bool italian;
        public bool english;
        public bool greek;
        public bool croatian;
    }

    /// <summary>
    /// Read only by initLanguagesList during Startup, so changes made later do not reach the
    /// language cycle.
    /// </summary>
    public ActiveLanguages activeLanguages = new ActiveLanguages();

    public PROJECT_TYPES projectType;
    /// <summary>
    /// Always in the order English, Italian, Greek, Croatian, whatever order the flags are declared
    /// in.
    /// </summary>
    List<LanguageHelper.LANGUAGE> languagesList;

    public void Startup()
    {
        status = ManagerStatus.Initializing;
        // Makes number formatting and parsing on this thread independent of the device locale, so
        // decimals always use '.'.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        requestPermissions();
        // Runs before readSettings, so the project overrides are already applied when the saved
        // settings are read.
        modifySettings();
        ixvavoSettings.readSettings();
        // Only x and z are taken from the settings, because the property setter ignores y.
        AcousticReferencePoint = ixvavoSettings.computerBoardReferencePoint;
        setBaseColors();
        initLanguagesList();
        status = ManagerStatus.Started;
    }

    public void ResetAll()
    {

    }

    public void quit()
    {
        Managers.diveSessionManager.closeDiveSession();
        Application.Quit();
    }

    /// <summary>
    /// Unlike restartIxvavo, this closes the dive session without reloading the scene.
    /// </summary>
    public void restart()
    {
        Managers.diveSessionManager.closeDiveSession();
    }

    public void restartIxvavo()
    {
        Managers.diveSessionManager.closeDiveSession();
        // Loads the scene at build index 0, after the dive session has been closed.
        SceneManager.LoadScene(0);
    }

    private void requestPermissions()
    {
        // The request is asynchronous and Startup does not wait for the user's answer.
        if (!Permission.HasUserAuthorizedPermission(Permission.Camera))
        {
            Permission.RequestUserPermission(Permission.Camera);
        }
    }

    /// <summary>
    /// The y component keeps its initial 0, because the property setter writes only x and z.
    /// </summary>
    private Vector3 acousticReferencePoint = Vector3.zero;

    public Vector3 AcousticReferencePoint
    {
        get { return acousticReferencePoint; }

        set
        {
            // Example: assigning (3, 7, -2) leaves the stored point at (3, 0, -2).
            acousticReferencePoint.x = value.x;
            acousticReferencePoint.z = value.z;
        }
    }


    /// <summary>
    /// The lowercase name is the project identifier that downloadPlaces sends to the web service;
    /// "no_project" is returned for any value outside the enum.
    /// </summary>
    public string getProjectTypeString()
    {
        switch (projectType)
        {
            case PROJECT_TYPES.GARBERO:
                return "garbero";
            case PROJECT_TYPES.CALSAZO:
                return "calsazo";
            case PROJECT_TYPES.FENRODOR:
                return "fenrodor";
            case PROJECT_TYPES.GARSATIA:
                return "garsatia";
            case PROJECT_TYPES.JALVILIO:
                return "jalvilio";
            case PROJECT_TYPES.TELDERIA:
                return "telderia";
            default:
                return "no_project";
        }
    }

    /// <summary>
    /// JALVILIO is the only project that changes settings: it sets TCP port 8888 and the WSENSE
    /// board type. Every other project keeps the defaults.
    /// </summary>
    private void modifySettings()
    {
        switch (projectType)
        {
            case PROJECT_TYPES.GARBERO:
                break;
            case PROJECT_TYPES.CALSAZO:
                break;
            case PROJECT_TYPES.FENRODOR:
                break;
            case PROJECT_TYPES.GARSATIA:
                break;
            case PROJECT_TYPES.JALVILIO:
                ixvavoSettings.computerBoardTcpPort = 8888;
                ixvavoSettings.computerBoardType = IxvavoSettings.COMPUTER_BOARD_TYPE.WSENSE;
                break;
            case PROJECT_TYPES.TELDERIA:
                break;

            default:
                break;
        }

    }

    /// <summary>
    /// Every color is fully opaque (alpha 255). TELDERIA and any unknown value both get black and
    /// white.
    /// </summary>
    public void setBaseColors()
    {
        switch (projectType)
        {
            case PROJECT_TYPES.GARBERO:
                darkerColor = new Color32(34, 17, 0, 255);
                lighterColor = new Color32(255, 204, 136, 255);
                break;
            case PROJECT_TYPES.CALSAZO:
                darkerColor = new Color32(68, 0, 0, 255);
                lighterColor = new Color32(255, 204, 204, 255);
                break;
            case PROJECT_TYPES.FENRODOR:
                darkerColor = new Color32(0, 0, 68, 255);
                lighterColor = new Color32(204, 204, 255, 255);
                break;
            case PROJECT_TYPES.GARSATIA:
                darkerColor = new Color32(0, 68, 68, 255);
                lighterColor = new Color32(204, 255, 255, 255);
                break;
            case PROJECT_TYPES.JALVILIO:
                darkerColor = new Color32(32, 50, 71, 255);
                lighterColor = new Color32(49, 177, 172, 255);
                break;
            case PROJECT_TYPES.TELDERIA:
                darkerColor = new Color32(0, 0, 0, 255);
                lighterColor = new Color32(255, 255, 255, 255);
                break;

            default:
                darkerColor = new Color32(0, 0, 0, 255);
                lighterColor = new Color32(255, 255, 255, 255);
                break;
        }
    }

    private void initLanguagesList()
    {
        languagesList = new List<LanguageHelper.LANGUAGE>();
        if (activeLanguages.english) languagesList.Add(LanguageHelper.LANGUAGE.enGB);
        if (activeLanguages.italian) languagesList.Add(LanguageHelper.LANGUAGE.itIT);
        if (activeLanguages.greek) languagesList.Add(LanguageHelper.LANGUAGE.elGR);
        if (activeLanguages.croatian) languagesList.Add(LanguageHelper.LANGUAGE.hrHR);
        // The English fallback keeps the list non-empty, so the modulo-like wrap in switchLanguage
        // always finds a valid index.
        if (languagesList.Count == 0) languagesList.Add(LanguageHelper.LANGUAGE.enGB);
    }

    /// <summary>
    /// Example: with the list [enGB, itIT, elGR] and current elGR, the index goes from 2 to 3,
    /// which is at least 3, so it wraps to 0 and enGB is chosen. A current language not in the list
    /// gives IndexOf -1, so the next language is the first entry. The choice is saved at once.
    /// </summary>
    public void switchLanguage()
    {
        int index = languagesList.IndexOf(ixvavoSettings.currentLanguage);
        int newIndex = index + 1;
        if (newIndex >= languagesList.Count) newIndex = 0;
        ixvavoSettings.currentLanguage = languagesList[newIndex];
        ixvavoSettings.saveSettings();
    }

    #region BOOT

    /// <summary>
    /// The members are grouped by boot stage; each stage has an in-progress value and, where it can
    /// end two ways, a failure value and a success or loaded value.
    /// </summary>
    public enum BOOT_STATUS
    {
        OFF,
        BOOT_DISABLED_FOR_DEBUG,
        CHECKING_INTERNET_CONNECTION,
        NO_NETWORK_CONNECTION,

        CHECKING_CACHE_INTEGRITY,
        CHECK_CACHE_INTEGRITY_FAILED,
        CHECK_CACHE_INTEGRITY_SUCCESS,

        PLACES_DOWNLOADING,
        PLACES_DOWNLOAD_FAILED,
        PLACES_LOADED,

        UWS_SELECTION,
        DP_SELECTION,

        CACHE_LOADING,
        CACHE_LOADING_FAILED,
        CACHE_LOADING_SUCCESS,

        DIVE_PROFILE_DOWNLOADING,
        DIVE_PROFILE_DOWNLOADING_FAILED,
        DIVE_PROFILE_DOWNLOADING_SUCCESS,
        BOOT_COMPLETED,

    };
    private BOOT_STATUS bootStatus;

    //public so all the other script can subscribe for the event listener
    public BOOT_STATUS BootStatus
    {
        get
        {
            return bootStatus;
        }
        // Every assignment logs and fires the event, even when the value is unchanged. The
        // callbacks set bootStatusMessage before BootStatus so that listeners see the matching
        // text.
        private set
        {
            bootStatus = value;
            Debug.Log(bootStatus);
            EventManager.TriggerEvent(Event.BOOT_STATUS_CHANGED);
        }
    }

    public string bootStatusMessage { get; private set; }
    /// <summary>
    /// Defaults to false and is set only by the connectivity check. A boot started without that
    /// check therefore takes the download path for places.
    /// </summary>
    public bool workingOffline { get; private set; }

    public bool bootDisabledForDebug = false;

    /// <summary>
    /// The final stage is reported from outside. TrackingManager reacts to BOOT_COMPLETED by
    /// starting VIO once when the project supports it.
    /// </summary>
    public void notifyBootCompleted()
    {
        Debug.Log("Notify BOOT_COMPLETED");
        BootStatus = BOOT_STATUS.BOOT_COMPLETED;
    }

    public void boot()
    {
        if (bootDisabledForDebug)
        {
            BootStatus = BOOT_STATUS.BOOT_DISABLED_FOR_DEBUG;
            return;
        }

        // The integrity check reports through the three callbacks below. The success callback
        // picks the next stage, so the places load always follows a passed check.
        IxvavoCacheHelper.checkingIntegrityCache(Application.persistentDataPath, checkingIntegrityCache_onProgress, checkingIntegrityCache_onSuccess, checkingIntegrityCache_onError);
    }

    public void checkInternetConnection()
    {
        BootStatus = BOOT_STATUS.CHECKING_INTERNET_CONNECTION;
        StartCoroutine(checkInternetConnection((bool isConnected) =>
        {
            // When offline, boot is not started here; workingOffline stays true, so a later call
            // to boot takes the cache path for places.
            workingOffline = !isConnected;
            if (isConnected) boot();
            else BootStatus = BOOT_STATUS.NO_NETWORK_CONNECTION;
            // boot has set the cache paths: the closed dive sessions go up beside the boot.
            if (isConnected) uploadCompletedDiveSessions();
        }));

    }

    /// <summary>
    /// Scans every dive-session folder, keeps only those whose dive_general_info.txt tag
    /// [divesession_completed] reads exactly "true", and skips sessions that fail to load. It then
    /// uploads the whole list in one coroutine, which may be empty. Three callbacks log as info,
    /// one logs as error, and the last is null.
    /// </summary>
    private void uploadCompletedDiveSessions()
    {
        List<DiveSession> diveSessions = new List<DiveSession>();
        string basePath = IxvavoCacheHelper.absolute_pathfolder_dataCache_diveSessions;
        foreach (string keystring in FileSystemHelper.getDirectoriesNameInFolder(basePath))
        {
            if (IxvavoCacheHelper.getTagValueInFile("[divesession_completed]", basePath + FileSystemHelper.getDirectorySeparator() + keystring, "dive_general_info", "txt") != "true") continue;
            DiveSession diveSession = IxvavoCacheHelper.loadDiveSessionFromCache(keystring, null, null, null, null);
            if (diveSession != null) diveSessions.Add(diveSession);
        }
        System.Action<string> log = (string message) => DebugLogHelper.printLog(this.name, message, DebugLogHelper.LOG_TYPE.INFO);
        StartCoroutine(Managers.webServiceManager.uploadDiveSessions(diveSessions, log, log, log,
            (string message) => DebugLogHelper.printLog(this.name, message, DebugLogHelper.LOG_TYPE.ERROR), null));
    }
    IEnumerator checkInternetConnection_old(System.Action<bool> action)
    {
        var www = new WWW(Managers.webServiceManager.getWebServiceUrl());
        yield return www;
        if (www.error != null)
        {
            action(false);
        }
        else
        {
            action(true);
        }
    }

    IEnumerator checkInternetConnection(System.Action<bool> action)
    {
        string uri = Managers.webServiceManager.getWebServiceUrl();
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            // After 5 seconds with no answer, the request ends with a network error and the app is
            // treated as offline.
            webRequest.timeout = 5;
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            // Keeps only the last URL segment for the log line; for example "a/b/status" logs as
            // "status".
            string[] pages = uri.Split('/');
            int page = pages.Length - 1;

            // Only network-level failures count as offline. An HTTP error status such as 404 or
            // 500 still invokes the action with true.
            if (webRequest.isNetworkError)
            {
                action.Invoke(false);
                Debug.Log(pages[page] + ": Error: " + webRequest.error);
            }
            else
            {
                action.Invoke(true);
            }
        }
    }

    /// <summary>
    /// The progress text from the cache check is discarded and the message is cleared.
    /// </summary>
    private void checkingIntegrityCache_onProgress(string status)
    {
        bootStatusMessage = "";
        BootStatus = BOOT_STATUS.CHECKING_CACHE_INTEGRITY;
    }

    private void checkingIntegrityCache_onError(string error)
    {
        bootStatusMessage = error;
        BootStatus = BOOT_STATUS.CHECK_CACHE_INTEGRITY_FAILED;
    }

    /// <summary>
    /// isFirstBootTime is not used; only workingOffline chooses between the cache and the network.
    /// </summary>
    private void checkingIntegrityCache_onSuccess(bool isFirstBootTime)
    {
        bootStatusMessage = "";
        BootStatus = BOOT_STATUS.CHECK_CACHE_INTEGRITY_SUCCESS;

        if (workingOffline)
            loadPlacesFromCache();
        else
            downloadPlaces();
    }

    public void loadPlacesFromCache()
    {
        try
        {
            places = IxvavoCacheHelper.loadPlacesFromCache();
            BootStatus = BOOT_STATUS.PLACES_LOADED;
        }
        catch (System.Exception e)
        {
            DebugLogHelper.printLog("IXVAVO-GARBERO", "Cannot Load places from Cache, WHAT: " + e, DebugLogHelper.LOG_TYPE.ERROR);
            // A failed read reports CACHE_LOADING_FAILED, not PLACES_DOWNLOAD_FAILED, so listeners
            // must handle both outcomes.
            BootStatus = BOOT_STATUS.CACHE_LOADING_FAILED;
        }
        finally
        {
            // The message is cleared after BootStatus has already been assigned, so it does not
            // change the text listeners read during that status change.
            bootStatusMessage = "";
        }
    }

    public void downloadPlaces()
    {
        // Places are always requested in English, whatever currentLanguage is, together with the
        // project string.
        StartCoroutine(Managers.webServiceManager.downloadPlaces(
            LanguageHelper.getCodeLanguageString(LanguageHelper.LANGUAGE.enGB), getProjectTypeString(),
            startDownloadingPlacesCallBack, onProgressCallBack, onSuccessCallBack, onErrorCallBack));
    }

    void startDownloadingPlacesCallBack(string message)
    {
        bootStatusMessage = message;
        DebugLogHelper.printLog(this.name, message, DebugLogHelper.LOG_TYPE.INFO);
        BootStatus = BOOT_STATUS.PLACES_DOWNLOADING;
    }

    void onProgressCallBack(string message, DebugLogHelper.LOG_TYPE logtype)
    {
        bootStatusMessage = message;
        DebugLogHelper.printLog(this.name, message, logtype);
        BootStatus = BOOT_STATUS.PLACES_DOWNLOADING;
    }
    void onSuccessCallBack(List<Place> places)
    {
        // Replaces the whole list, so earlier Place references held by callers are no longer in
        // places.
        this.places = places;
        bootStatusMessage = "";
        BootStatus = BOOT_STATUS.PLACES_LOADED;
    }
    void onErrorCallBack(string message)
    {
        bootStatusMessage = message;
        DebugLogHelper.printLog(this.name, message, DebugLogHelper.LOG_TYPE.ERROR);
        BootStatus = BOOT_STATUS.PLACES_DOWNLOAD_FAILED;
    }

    public void loadDiveProfile(DiveProfile diveProfile, UnderwaterSite underwaterSite)
    {
        selectedUws = underwaterSite;
        // getPlace returns null for an unknown id_place. The download branch reads
        // selectedPlace.id, so the site must belong to a loaded place.
        selectedPlace = getPlace(underwaterSite.id_place);

        // Without a site reference point, the previous value is kept: the settings value or the
        // one from an earlier site.
        if (selectedUws.acoustic_ref_point != null)
        {
            AcousticReferencePoint = selectedUws.acoustic_ref_point.ToVector3();
        }

        DiveProfile cachedDiveprofile = IxvavoCacheHelper.loadDiveProfileFromCache(diveProfile.id, underwaterSite.id_place, underwaterSite.id);
        // Freshness is equality of last_update only. For example, a cached value of 5 and a listed
        // value of 7 make the cached profile stale.
        bool diveProfileIsUpToDate = cachedDiveprofile != null && cachedDiveprofile.last_update == diveProfile.last_update;

        // Offline, a stale cached profile is still used; only a missing one fails.
        if (workingOffline || diveProfileIsUpToDate)
        { 
            if (cachedDiveprofile != null)
            {
                DebugLogHelper.printLog(this.name, "Dive Profile loaded correctly from cache!", DebugLogHelper.LOG_TYPE.INFO);
                selectedDiveProfile = cachedDiveprofile;
                BootStatus = BOOT_STATUS.DIVE_PROFILE_DOWNLOADING_SUCCESS;
            }
            else
            {
                DebugLogHelper.printLog(this.name, "Error loading Dive Profile from cache!", DebugLogHelper.LOG_TYPE.ERROR);
                BootStatus = BOOT_STATUS.DIVE_PROFILE_DOWNLOADING_FAILED;
            }
        }
        else
        {
            // The download result reaches onSuccess_downloadDP, which reads the profile back from
            // the cache by using selectedPlace and selectedUws set above.
            downloadDiveProfile(diveProfile.id, selectedPlace.id);
        }
    }

    public bool diveProfileIsCached(DiveProfile dp, UnderwaterSite uws)
    {
        return IxvavoCacheHelper.loadDiveProfileFromCache(dp.id, uws.id_place, uws.id) != null;
    }

    /// <summary>
    /// Uses the same last_update test as loadDiveProfile, so both agree on what counts as up to
    /// date.
    /// </summary>
    public bool diveProfileIsCachedAndUpdated(DiveProfile dp, UnderwaterSite uws)
    {
        DiveProfile cachedDiveprofile = IxvavoCacheHelper.loadDiveProfileFromCache(dp.id, uws.id_place, uws.id);
        return cachedDiveprofile != null && cachedDiveprofile.last_update == dp.last_update;
    }

    /// <summary>
    /// Returns the first match, searching places in list order and then each place's sites, or null
    /// when no site has that id.
    /// </summary>
    public UnderwaterSite getUnderwaterSite(int underwaterSiteId)
    {
        foreach (Place place in places)
        {
            foreach (UnderwaterSite uws in place.underwater_sites)
            {
                if (uws.id == underwaterSiteId)
                {
                    return uws;
                }
            }
        }
        return null;
    }

    public Place getPlace(int placeId)
    {
        foreach (Place place in places)
        {
            if (placeId == place.id)
            {
                return place;
            }
        }
        return null;
    }

    /// <summary>
    /// Takes the first place, site and profile, and throws if any of those lists is empty. The
    /// profile is then downloaded with the English language code, even when a cached copy exists.
    /// </summary>
    public void initDefaultDiveProfile()
    {
        selectedPlace = places[0];
        selectedUws = selectedPlace.underwater_sites[0];

        int diveProfileId = selectedUws.dive_profiles[0].id;
        int placeId = selectedPlace.id;

        string languageCode = LanguageHelper.getCodeLanguageString(LanguageHelper.LANGUAGE.enGB);

        StartCoroutine(Managers.webServiceManager.downloadDiveProfile(diveProfileId, placeId, languageCode,
           onStart_downloadDP, onProgress_downloadDP, onSuccess_downloadDP, onError_downloadDP));
    }

    public void downloadDiveProfile(int diveProfileId, int placeId)
    {
        // Unlike initDefaultDiveProfile, this passes "-1" rather than a language code from
        // LanguageHelper.
        string languageCode = "-1";
        StartCoroutine(Managers.webServiceManager.downloadDiveProfile(diveProfileId, placeId, languageCode, onStart_downloadDP, onProgress_downloadDP, onSuccess_downloadDP, onError_downloadDP));
    }

    public void onStart_downloadDP(string message)
    {
        bootStatusMessage = message;
        DebugLogHelper.printLog(this.name, message, DebugLogHelper.LOG_TYPE.INFO);
        BootStatus = BOOT_STATUS.DIVE_PROFILE_DOWNLOADING;
    }

    public void onSuccess_downloadDP(DiveProfile diveProfile)
    {
        bootStatusMessage = "";
        // The downloaded object supplies only its id; the selected profile is whatever the cache
        // returns for the current place and site, so both must be set before the download starts.
        selectedDiveProfile = IxvavoCacheHelper.loadDiveProfileFromCache(diveProfile.id, selectedPlace.id, selectedUws.id);

        DebugLogHelper.printLog(this.name, "Dive Profile downloaded correctly!", DebugLogHelper.LOG_TYPE.INFO);

        // A profile that cannot be read back from the cache (e.g. its transformations file did not
        // download) fails as in loadDiveProfile.
        BootStatus = selectedDiveProfile != null ? BOOT_STATUS.DIVE_PROFILE_DOWNLOADING_SUCCESS : BOOT_STATUS.DIVE_PROFILE_DOWNLOADING_FAILED;
    }

    public void onError_downloadDP(string message)
    {
        bootStatusMessage = message;
        DebugLogHelper.printLog(this.name, message, DebugLogHelper.LOG_TYPE.ERROR);
        // Any failure message replaces the previous one, and the status becomes
        // DIVE_PROFILE_DOWNLOADING_FAILED; no retry is scheduled here.
        BootStatus = BOOT_STATUS.DIVE_PROFILE_DOWNLOADING_FAILED;
    }

    public void onProgress_downloadDP(string message, DebugLogHelper.LOG_TYPE typeMessage)
    {
        bootStatusMessage = message;
        DebugLogHelper.printLog(this.name, message, typeMessage);
        // Progress messages keep the status at DIVE_PROFILE_DOWNLOADING but refire the event each
        // time, so listeners can refresh the text.
        BootStatus = BOOT_STATUS.DIVE_PROFILE_DOWNLOADING;
    }

    #endregion BOOT
}
