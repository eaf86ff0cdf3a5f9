/*
 * Downloads place lists and dive profiles from a remote REST service into the local cache, and
 * uploads recorded dive sessions with their photos, sketch notes, textual notes and log.
 * updateWebServiceURLs builds every endpoint URL from the host in the project settings, so Startup
 * must run before any coroutine here, or requests go to empty URLs. Each public operation is a
 * Unity coroutine. It waits on HTTPRESTHelper sub-coroutines one after another and reports back
 * only through the caller's Action callbacks. getCacheFileInfo and toCacheFileNamePart turn
 * resource URLs into file names for the cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ixvavo.Core.Models;
using Ixvavo.Core.Helpers;
using Ixvavo.Core.Helpers.Cache;
using Ixvavo.Core.Helpers.Misc;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using System.Linq;
using Ixvavo.Core.Helpers.Network;


#pragma warning disable 0649   // Field is never assigned to, and will always have its default value null



/// <summary>
/// Implements IGameManager through Startup, ResetAll and status. Its only own state is the set of
/// endpoint URLs and the status flag. Every download or upload keeps its progress in coroutine
/// locals and in the model objects passed in by the caller.
/// </summary>
public class WebServiceManager : MonoBehaviour, IGameManager
{

  // -------------------------
  // Attributes
  // -------------------------

// the following url links are going to be updated
  // at the StartUp of the WebServiceManager

  private string WEBSERVICE_BASE_URL = "";
  /// <summary>
  /// Each endpoint field, like the base URL above, starts empty and is filled only by
  /// updateWebServiceURLs, which derives all of them from the same base. A request made before that
  /// call is sent to an empty URL.
  /// </summary>
  private string WEBSERVICE_URL_DOWNLOAD_DIVEPLACE_LIST = "";
  private string WEBSERVICE_URL_DOWNLOAD_DIVE_PROFILE = "";
  private string WEBSERVICE_URL_UPLOAD_DIVE_SESSION = "";
  private string WEBSERVICE_URL_UPLOAD_PHOTO = "";
  private string WEBSERVICE_URL_UPLOAD_SKETCH_NOTE = "";
  private string WEBSERVICE_URL_UPLOAD_TEXTUAL_NOTE = "";
  private string WEBSERVICE_URL_UPLOAD_LOG = "";
  private string WEBSERVICE_URL_DIVESESSION_COMPLETED = "";


  // ----- PROG STATUS -------
  public ManagerStatus status { get; private set; }

    

  // -------------------------
  // LifeCycle
  // -------------------------
  public void Startup()        // VERY STARTUP
  {
  
    // The URLs are computed before status changes, so anything that sees status Started can
    // already issue requests.
    updateWebServiceURLs();
    
    // Marks the manager ready. OnEnable reads this value before it subscribes to settings changes.
    status = ManagerStatus.Started;

  }

  /// <summary>
  /// Returns only the base host URL, without any API path. It stays empty until
  /// updateWebServiceURLs has run.
  /// </summary>
  public string getWebServiceUrl()
  {

    return WEBSERVICE_BASE_URL;

  }


  /// <summary>
  /// The subscription depends on status. If the component is enabled while status is not yet
  /// Started, no listener is added here, and the URLs then change only through explicit calls to
  /// updateWebServiceURLs.
  /// </summary>
  void OnEnable()
  {
    // listen to a ixvavo event,
    // this is fired whenever the ixvavo settings change

    if (this.status == ManagerStatus.Started)
    {
      EventManager.StartListening(Event.IXVAVO_SETTINGS_CHANGED, updateWebServiceURLs);
    }

  }

  void OnDisable()
  {


    // The listener is removed whatever status is, so disabling always detaches the handler that
    // OnEnable may have added.
    EventManager.StopListening(Event.IXVAVO_SETTINGS_CHANGED, updateWebServiceURLs);
  }



  /// <summary>
  /// Rebuilds every endpoint from the current ixvavoCloudIp setting. It is also the
  /// IXVAVO_SETTINGS_CHANGED handler. Inside a running coroutine, each new request reads its URL
  /// field at the moment it is started, so a settings change redirects later requests of the same
  /// run. Managers.projectManager must already be set up when Startup calls this.
  /// </summary>
  public void updateWebServiceURLs()
  {

    // The host setting is appended after the scheme with no checks, so it may include a port, as
    // in host:8080.
    this.WEBSERVICE_BASE_URL = "http://" + Managers.projectManager.ixvavoSettings.ixvavoCloudIp;
    // All endpoints share the same API prefix under the base, so changing the host moves every
    // endpoint together.
    this.WEBSERVICE_URL_DOWNLOAD_DIVEPLACE_LIST = this.WEBSERVICE_BASE_URL + "/divycloudws/public/api/places";
    this.WEBSERVICE_URL_DOWNLOAD_DIVE_PROFILE = this.WEBSERVICE_BASE_URL + "/divycloudws/public/api/diveprofile";
    this.WEBSERVICE_URL_UPLOAD_DIVE_SESSION = this.WEBSERVICE_BASE_URL + "/divycloudws/public/api/createDiveSession";
    this.WEBSERVICE_URL_UPLOAD_PHOTO = this.WEBSERVICE_BASE_URL + "/divycloudws/public/api/uploadPhoto";
    this.WEBSERVICE_URL_UPLOAD_SKETCH_NOTE = this.WEBSERVICE_BASE_URL + "/divycloudws/public/api/loadSketchNote";
    this.WEBSERVICE_URL_UPLOAD_TEXTUAL_NOTE = this.WEBSERVICE_BASE_URL + "/divycloudws/public/api/loadTextualNote";
    this.WEBSERVICE_URL_UPLOAD_LOG = this.WEBSERVICE_BASE_URL + "/divycloudws/public/api/loadLog";
    this.WEBSERVICE_URL_DIVESESSION_COMPLETED = this.WEBSERVICE_BASE_URL + "/divycloudws/public/api/diveSessionCompleted";
    

  }



  public void ResetAll()
  {
    
  }



    /**
     * Download places list from server
     * @return
     */
  public System.Collections.IEnumerator downloadPlaces(string code_language, string project, System.Action<string> onStart,
        System.Action<string, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE> onDebugProgress,
        System.Action<List<Place>> onDownloadPlaceListSuccess, System.Action<string> onDownloadPlaceListError)
    {
        // Filled during parsing and handed to onDownloadPlaceListSuccess only after every place's
        // folders and images have been processed. On any abort the caller never receives the list.
        List<Place> places = new List<Place>();

        // The request is a form post with a single field, data, whose value is a JSON object
        // holding the language code and the project name.
        Dictionary<string, string> simpleData = new Dictionary<string, string>();
        try
        {
            JObject json_root = new JObject();
            json_root.Add("language", code_language);
            json_root.Add("project", project);
            simpleData.Add("data", json_root.ToString());
        }
        catch (Exception ex)
        {
            // A failure while building the request ends the coroutine at once, and only the error
            // callback hears about it.
            if (onDownloadPlaceListError != null)
                onDownloadPlaceListError("FAILED TO DOWNLOAD PLACE LIST, WHAT: " + ex);
            yield break;
        }
        // The callbacks below write these locals while the nested request runs. They are read only
        // after the yield, once the request has finished.
        string json_server_response = "";
        bool error = false;
        // Yielding on the started coroutine suspends this one until the POST completes, so the
        // steps below see either the final response or the error flag.
        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_POST_downloadText(WEBSERVICE_URL_DOWNLOAD_DIVEPLACE_LIST, simpleData, null, (string _onStartResponse) => {
            // The helper's own start text is ignored and replaced by a fixed message.
            if (onStart != null)
                onStart("START DOWNLOADING PLACES");
        }, (string _onProgressResponse) => {
            if (onDebugProgress != null)
                onDebugProgress(_onProgressResponse, DebugLogHelper.LOG_TYPE.INFO);
        }, (string _onSuccessResponse) => {
            // Only the raw text is kept here. Parsing waits until the request is over, so that
            // parse failures go through the decode error path below.
            json_server_response = _onSuccessResponse;            
            if (onDebugProgress != null)
            {
                onDebugProgress("Place list downloaded!", DebugLogHelper.LOG_TYPE.INFO);
            }
        }, (string _onErrorResponse) => {
            if (onDownloadPlaceListError != null)
                onDownloadPlaceListError("FAILED TO DOWNLOAD PLACE LIST, WHAT: " + _onErrorResponse);
            // Setting this flag is what stops the method after the yield. Calling the error
            // callback alone does not end it.
            error = true;
        }));
        if (error)
            yield break;
        

        // parse json        
        try {
            // The response must be an object with a data array. For example,
            // {"data":[{...},{...}]} yields two Place objects. A missing data key or an element
            // that is not an object throws, and the error is reported as a decode failure.
            JObject jsonObject_root = JObject.Parse(json_server_response);
            JArray jsonArray_Places = jsonObject_root["data"].Value<JArray>();
            foreach (JObject jsonObject_Place in jsonArray_Places)
            {
                // Each element is turned back into text and deserialized into Place with Json.NET,
                // so Place's JSON mapping decides which keys are read.
                Place place = JsonConvert.DeserializeObject<Place>(jsonObject_Place.ToString());
                places.Add(place);
            }
        } catch (Exception ex)
        {
            if (onDownloadPlaceListError != null)
                onDownloadPlaceListError("FAILED TO DECODE PLACE JSON, WHAT: " + ex);
            // A decode failure ends the run before anything is written to the cache.
            yield break;
        }

        // update cache!
        if (!IxvavoCacheHelper.savePlaceJsonIntoLocalCache(json_server_response))
        {
            // The whole raw response is cached, not the parsed list. When saving fails, no images
            // are fetched and the success callback is skipped, although the coroutine still ends
            // normally.
            if (onDownloadPlaceListError != null)
                onDownloadPlaceListError("FAILED TO SAVE PLACE JSON IN CACHE");
        }
        else
        {
            // From here on, a folder creation failure aborts the whole run, while an image
            // download failure is only reported as an ALERT through onDebugProgress and the loop
            // goes on.
            if (onDebugProgress != null) onDebugProgress("Cache updating...", Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);

            // all right, now we must download all places images
            foreach (Place place in places)
            {
                
                // A place's folders are made before any of its images or underwater sites are
                // saved into them. If one place fails, the places after it are never processed.
                if (!IxvavoCacheHelper.createPathFolders_Place(place))
                {
                    if (onDownloadPlaceListError != null)
                        onDownloadPlaceListError("Error to generate cache for place: " + place);
                    yield break;
                }


                // ok lets download the thumbnails for each place
                if (place.image != null)
                {
                    // Places without an image or with an empty image path simply have no
                    // thumbnail. Their underwater sites are still processed.
                    if (!string.IsNullOrEmpty(place.image.web_resource_path))
                    {
                        // These defaults are used when the URL cannot be split. If
                        // getCacheFileInfo returns null, fileinfo[0] throws before any assignment
                        // and both defaults stay. An array of one element sets the name but leaves
                        // the extension at jpeg.
                        string filename = "image";
                        string fileext = "jpeg";
                        try
                        {
                            string[] fileinfo = getCacheFileInfo(place.image.web_resource_path);
                            filename = fileinfo[0];
                            fileext = fileinfo[1];
                        }
                        catch (Exception ex)
                        {
                            // An extraction failure is only logged, and the download still goes
                            // ahead under the default name.
                            DebugLogHelper.printLog("IXVAVO", "CANNOT EXTRACT FILE INFORMATION FROM WEB URL, WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                        }

                        // Download image Place!!!!
                        string url = place.image.web_resource_path;
                        // The per-image start callback does nothing, because the list-level start
                        // message was already sent.
                        var onDownloadStart = new Action<string>((_onStartResponse) => { });
                        // Images are fetched one at a time. Each yield waits for the download and
                        // its save callback before the next place or site is touched.
                        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url, onDownloadStart,
                            (_onProgressResponse) => {
                                if (onDebugProgress != null)
                                    onDebugProgress(_onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                            }, (_onSuccessResponse) => {
                                // The downloaded texture is re-encoded to JPEG bytes before
                                // saving, whatever extension came from the URL. A failed save
                                // produces no message.
                                if (IxvavoCacheHelper.saveThumbnailImageOfPlace(place.id, filename, fileext, _onSuccessResponse.EncodeToJPG()))
                                {
                                    if (onDebugProgress != null) onDebugProgress("Place Image SAVED!!!!", Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                }
                                // Destroying the texture after the save releases its memory, so a
                                // long list of places does not keep every thumbnail loaded.
                                Destroy(_onSuccessResponse);
                            }, (_onErrorResponse) => {
                                // A failed thumbnail does not stop the run. The place is still
                                // delivered to the success callback without its image.
                                if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD PLACE IMAGE " + _onErrorResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.ALERT);
                            }));
                    }
                }

                // thumbnails was downloaded calmly

                // now lets download the under water sites
                foreach (UnderwaterSite uwSite in place.underwater_sites)
                {
                    // Underwater site folders sit under the place id, so they are created only
                    // after the place folders above. A failure here aborts every remaining place
                    // and site.
                    if (!IxvavoCacheHelper.createUnderwaterSite(uwSite, place.id))
                    {
                        if (onDownloadPlaceListError != null)
                            onDownloadPlaceListError("Error to generate cache for underwater site: " + uwSite.id );
                        yield break;
                    }

                    // underwater site was created then
                    if (uwSite.image != null)
                    {
                        // An empty site image path skips only the thumbnail. The site folder has
                        // already been created.
                        if (!string.IsNullOrEmpty(uwSite.image.web_resource_path))
                        {
                            // The same fallback rule as for place thumbnails applies: the defaults
                            // stay unless the URL yields both a name and an extension.
                            string filename = "image";
                            string fileext = "jpeg";
                            try
                            {
                                string[] fileinfo = getCacheFileInfo(uwSite.image.web_resource_path);
                                filename = fileinfo[0];
                                fileext = fileinfo[1];
                            }
                            catch (Exception ex)
                            {
                                DebugLogHelper.printLog("IXVAVO", "CANNOT EXTRACT FILE INFORMATION FROM WEB URL, WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                            }

                            // Download image Place!!!!
                            string url = uwSite.image.web_resource_path;
                            // As for places, the start callback does nothing and progress is
                            // forwarded with INFO level.
                            var onDownloadStart = new Action<string>((_onStartResponse) => { });
                            yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url, onDownloadStart,
                                (_onProgressResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress(_onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                }, (_onSuccessResponse) => {
                                    // Site thumbnails are saved with both the place id and the
                                    // site id, which locate the folder created just above.
                                    if (IxvavoCacheHelper.saveThumbnailImageOfUnderwaterSite(place.id, uwSite.id, filename, fileext, _onSuccessResponse.EncodeToJPG()))
                                    {
                                        if (onDebugProgress != null) onDebugProgress("Place Image SAVED!!!!", Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                    }
                                    // The site texture is freed right after it has been encoded
                                    // and saved.
                                    Destroy(_onSuccessResponse);
                                }, (_onErrorResponse) => {
                                    // As with places, a failure here is only reported, and the
                                    // next site continues.
                                    if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD PLACE IMAGE " + _onErrorResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.ALERT);
                                }));
                        }
                    }

                }
            }
            // main loop ending
            // oh yeahh everything has been downloaded calmly

            // update the list of places
            if (onDownloadPlaceListSuccess != null)
                onDownloadPlaceListSuccess(places);
        }

        // Reached both after success and after the cache-save failure branch. The callbacks are
        // the only way the caller can tell these apart.
        yield break;

    }


    /**
     * Download a single dive profile
     * @param code_language Language for resource
     * @param onStart Download start event
     * @param onDebugProgress Debug event for progress
     * @param onDownloadDiveProfileSuccess Download Success event
     * @param onDownloadDiveProfileError Download Error event
     * @return
     */
    public System.Collections.IEnumerator downloadDiveProfile(int idDiveProfile, int idPlace, string code_language, System.Action<string> onStart, 
        System.Action<string, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE> onDebugProgress, 
        System.Action<DiveProfile> onDownloadDiveProfileSuccess, System.Action<string> onDownloadDiveProfileError, System.Action onUserStopRequest = null)
    {
        // Replaced by the deserialized profile. This empty instance never reaches a callback,
        // because every failure returns before the success call.
        DiveProfile diveProfile = new DiveProfile();

        // prepare request data
        Dictionary<string, string> simpleData = new Dictionary<string, string>();
        // The request body is the data form field holding a JSON object with id_dive_profile and
        // language. idPlace is not sent and is only used for cache paths.
        try
        {
            JObject json_root = new JObject();
            json_root.Add("id_dive_profile", idDiveProfile);
            json_root.Add("language", code_language);
            simpleData.Add("data", json_root.ToString());
        }
        catch (Exception ex)
        {
            if (onDownloadDiveProfileError != null)
                onDownloadDiveProfileError("FAILED TO BUILD JSON REQUEST, WHAT: " + ex.ToString());
            yield break;
        }

        // send to webservice
        string json_server_response = "";
        bool error = false;
        // The download is a POST to the profile endpoint. Unlike downloadPlaces, it passes the
        // helper's own start text through to onStart.
        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_POST_downloadText(WEBSERVICE_URL_DOWNLOAD_DIVE_PROFILE, simpleData, null, (string _onStartResponse) => {
            if (onStart != null)
                onStart(_onStartResponse);
        }, (string _onProgressResponse) => {
            if (onDebugProgress != null)
                onDebugProgress("Getting info " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
        }, (string _onSuccessResponse) => {
            // The full response text is also echoed to onDebugProgress, so the progress channel
            // receives the whole profile JSON.
            json_server_response = _onSuccessResponse;
            if (onDebugProgress != null)
                onDebugProgress(json_server_response, DebugLogHelper.LOG_TYPE.INFO);
        }, (string _onErrorResponse) => {
            // Failures are reported twice: once on the progress channel at ERROR level and once on
            // the error callback.
            if (onDebugProgress != null)
                onDebugProgress("FAILED TO DOWNLOAD DIVE PROFILE, WHAT: " + _onErrorResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.ERROR);
            if (onDownloadDiveProfileError != null)
                onDownloadDiveProfileError("FAILED TO DOWNLOAD DIVE PROFILE, WHAT: " + _onErrorResponse);
            error = true;
        }));
        // The flag set in the error callback is the only way this method stops after a failed
        // request.
        if (error)
            yield break;


        // parse json
        try
        {
            // Expects {"data":{...}}, and the object under data becomes the DiveProfile. If data
            // is missing or is not an object, the lookup or the cast throws and the parse-failure
            // branch runs.
            JObject jsonObject_root = JObject.Parse(json_server_response);
            jsonObject_root = jsonObject_root["data"].Value<JObject>();
            // The cache and folder calls below use diveProfile.id from the response, not
            // idDiveProfile, so the files are stored under the server's id.
            diveProfile = JsonConvert.DeserializeObject<DiveProfile>(jsonObject_root.ToString());
        }
        catch (Exception ex)
        {
            if (onDownloadDiveProfileError != null)
                onDownloadDiveProfileError("FAILED TO PARSE JSON DIVE PROFILE, WHAT: " + ex.ToString());
            // A parse failure ends the coroutine before any cache write or folder creation.
            yield break;
        }

        // ok everything was parsed then update the cache system
        // update cache!
        if (!IxvavoCacheHelper.saveDiveProfileJsonIntoLocalCache(diveProfile.id, json_server_response))
        {
            // A cache save failure reports the error and skips every download, but it never calls
            // the success callback.
            if (onDownloadDiveProfileError != null)
                onDownloadDiveProfileError("FAILED TO SAVE DIVE PROFILE JSON IN CACHE");
        } else
        {

            
            // lets build the cache system dive profile structure
            if (!IxvavoCacheHelper.createPathFoldersDiveProfile(diveProfile, idPlace, diveProfile.id_underwater_site))
            {
                // The profile folder sits under idPlace and the profile's own underwater site id.
                // Every POI folder created later is nested under the same three ids.
                if (onDownloadDiveProfileError != null)
                    onDownloadDiveProfileError("FAILED TO CREATE DIVE PROFILE ID DIRECTORY IN CACHE");
                yield break;
            }


            // now we must download the basemap
            foreach (Content3D content3D in diveProfile.contents3D)
            {
                // 1. Create directory structure guys
                if (!IxvavoCacheHelper.createPathFolders_Basemap(content3D.id))
                {
                    // Basemap folders are keyed by the content id alone, apart from the profile
                    // folders. A failure aborts the whole profile with no success callback.
                    if (onDownloadDiveProfileError != null)
                        onDownloadDiveProfileError("FAILED TO CREATE BASEMAP FOLDERS");
                    yield break;
                }

                // 2. Download the textures
                if (content3D.image != null)
                {
                    // A content item without an image path skips only its texture preview. Its
                    // file list below is still downloaded.
                    if (!string.IsNullOrEmpty(content3D.image.web_resource_path))
                    {
                        // extract the file name and file extension
                        string filename = "image";
                        string fileext = "jpeg";
                        // Extraction has the same fallback as the place thumbnails: the defaults
                        // image and jpeg stay unless the URL yields both parts.
                        try
                        {
                            string[] fileinfo = getCacheFileInfo(content3D.image.web_resource_path);
                            filename = fileinfo[0];
                            fileext = fileinfo[1];
                        }
                        catch (Exception ex)
                        {
                            DebugLogHelper.printLog("IXVAVO", "CANNOT EXTRACT FILE INFORMATION FROM WEB URL, WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                        }

                        // Download image
                        string url = content3D.image.web_resource_path;
                        // Each basemap preview image is fetched and saved before the file list of
                        // the same content starts.
                        var onDownloadStart = new Action<string>((_onStartResponse) => { });
                        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url, onDownloadStart,
                            (_onProgressResponse) => {
                                if (onDebugProgress != null)
                                    onDebugProgress("Getting basemap " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                            }, (_onSuccessResponse) => {
                                // Note the argument order: content id, then bytes, then name and
                                // extension, unlike the place thumbnail save.
                                if (IxvavoCacheHelper.saveThumbnailImageIntoBasemapFolder(content3D.id, _onSuccessResponse.EncodeToJPG(), filename, fileext))
                                {
                                    if (onDebugProgress != null) onDebugProgress("Content 3D Image SAVED!!!!", Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                }
                                Destroy(_onSuccessResponse);
                            }, (_onErrorResponse) => {
                                // A failed preview image is only reported with ALERT level, and
                                // the content's files are still downloaded.
                                if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD Content 3D IMAGE " + _onErrorResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.ALERT);
                            }));

                    }
                }

                // 3. Download content 3d files: (.obj,  .mtl,  image texture.jpg  otherimage.jpg  etc)
                foreach (File f in content3D.web_resources_path)
                {
                    // The name and extension are computed once per file, outside any try, and the
                    // success callbacks below read them directly by index.
                    string[] fileinfo = getCacheFileInfo(f.web_resource_path);
                    // Only obj and material entries are kept as raw bytes. Any other type is
                    // treated as an image, decoded to a texture and re-encoded as JPEG before
                    // saving. For example, a PNG texture is stored as JPEG data under the name and
                    // extension taken from its URL.
                    if (f.type == "obj" || f.type == "material")
                    {
                        // download file data bytes
                        string url = f.web_resource_path;
                        var onDownloadStart = new Action<string>((_onStartResponse) => { });
                        // The byte downloader delivers the raw body unchanged, so model and
                        // material text reaches the cache exactly as the server sent it.
                        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadBytes(url, onDownloadStart,
                            (_onProgressResponse) => {
                                if (onDebugProgress != null)
                                    onDebugProgress("Getting basemap " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                            }, (_onSuccessResponse) => {
                                Debug.Log("Here On Success");
                                // The raw bytes are saved into the basemap folder of this content
                                // id. The save result is used only for the progress message.
                                if (IxvavoCacheHelper.saveContent3DFileOfBasemap(_onSuccessResponse, fileinfo[0], fileinfo[1], content3D.id))
                                {
                                    if (onDebugProgress != null) onDebugProgress("Content 3D File : " + f.web_resource_path + " SAVED!!!!", Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                }
                            }, (_onErrorResponse) => {
                                if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD Content 3D File " + _onErrorResponse, DebugLogHelper.LOG_TYPE.ALERT);
                            }));
                    }
                    else
                    {
                        // download image content 3d
                        string url = f.web_resource_path;
                        var onDownloadStart = new Action<string>((_onStartResponse) => { });
                        // Non-model files go through the image downloader, so they must be formats
                        // the image helper can decode.
                        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url, onDownloadStart,
                            (_onProgressResponse) => {
                                if (onDebugProgress != null)
                                    onDebugProgress("Getting 3D Content " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                            }, (_onSuccessResponse) => {
                                if (IxvavoCacheHelper.saveContent3DFileOfBasemap(_onSuccessResponse.EncodeToJPG(), fileinfo[0], fileinfo[1], content3D.id))
                                {
                                    if (onDebugProgress != null) onDebugProgress("Content 3D File : " + f.web_resource_path + " SAVED!!!!", DebugLogHelper.LOG_TYPE.INFO);
                                }
                                // The texture is destroyed after the save, so the files of a large
                                // model do not keep their textures in memory.
                                Destroy(_onSuccessResponse);
                            }, (_onErrorResponse) => {
                                if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD Content 3D File " + _onErrorResponse, DebugLogHelper.LOG_TYPE.ALERT);
                            }));
                    }


                    // 4. Download content 3D transformation
                    if (content3D.transformations != null)
                    {
                        // This step sits inside the per-file loop, so it runs once for every file
                        // entry of the content. A content with no file entries fetches no
                        // transformations.
                        string url = content3D.transformations.web_resource_path;
                        var onDownloadStart = new Action<string>((_onStartResponse) => { });
                        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadBytes(url, onDownloadStart,
                            (_onProgressResponse) => {
                                if (onDebugProgress != null)
                                    onDebugProgress("Getting transformation " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                            }, (_onSuccessResponse) =>
                            {
                                // The saved name is always transformations with extension json. It
                                // is never derived from the URL.
                                if (IxvavoCacheHelper.saveContent3DTransformationsOfBasema(_onSuccessResponse, "transformations", "json", content3D.id))
                                {
                                    if (onDebugProgress != null) onDebugProgress("Content 3D Transformations : " + f.web_resource_path + " SAVED!!!!", Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                }
                            }, (_onErrorResponse) => {
                                // A failed transformations download is reported with ALERT level
                                // and does not stop the loop.
                                if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD Content 3D Transformations File " + _onErrorResponse, DebugLogHelper.LOG_TYPE.ALERT);
                            }));
                    }
                }

            } // end foreach( content 3D)


            // now what we really would like to get is each itinerary poi
            // an itinerary poi represent a photo
            // we have to download at least all images


            // for each itinerary poi
            //      1. create itinerary poi cache system folders
            //      2. download poi photo
            //      3. download poi content 3d geometries and textures
            //      4. download poi sketch note
            foreach (ItineraryPOI itineraryPoi in diveProfile.itinerary_pois)
            {

                // {1} create itineray poi cache system folder structure
                if (!IxvavoCacheHelper.createPathFolders_ItinerayPOI(idPlace, diveProfile.id_underwater_site, diveProfile.id, itineraryPoi.id))
                {
                    // POI folders are nested under the place, underwater site, profile and POI
                    // ids. A failure here ends the whole profile download.
                    if (onDownloadDiveProfileError != null)
                        onDownloadDiveProfileError("Failed to create itinerary poi path folders");
                    yield break;
                }

                // {2} download itinerary poi photo
                if (itineraryPoi.image != null)
                {
                    // this is the case of a photo that does not caused any type
                    // of augmentation
                    if (!string.IsNullOrEmpty(itineraryPoi.image.web_resource_path))
                    {
                        Debug.Log("web_resource_path: " + itineraryPoi.image.web_resource_path);

                        // Download image !!!!
                        string url = itineraryPoi.image.web_resource_path;
                        var onDownloadStart = new Action<string>((_onStartResponse) => { });
                        // The POI image is stored as JPEG bytes. No fallback name is prepared
                        // before the request, unlike the thumbnail paths.
                        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url, onDownloadStart,
                            (_onProgressResponse) => {
                                if (onDebugProgress != null)
                                    onDebugProgress("Getting itinerary poi " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                            }, (_onSuccessResponse) => {
                                // Here the file info is computed inside the success callback, from
                                // the same URL that was requested.
                                string[] fileinfo = getCacheFileInfo(itineraryPoi.image.web_resource_path);

                                // The image is saved into the POI folder created above, using the
                                // name and extension taken from the URL.
                                if (IxvavoCacheHelper.saveImageOfItineraryPoi(idPlace, diveProfile.id_underwater_site, diveProfile.id, itineraryPoi.id,
                                                                                fileinfo[0], fileinfo[1], _onSuccessResponse.EncodeToJPG()))
                                {
                                    if (onDebugProgress != null) onDebugProgress("POI Image SAVED!!!!", Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                }

                                // Each POI texture is released after its bytes are written.
                                Destroy(_onSuccessResponse);
                            }, (_onErrorResponse) => {
                                if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD POI IMAGE " + _onErrorResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.ALERT);
                            }));



                    }
                }


                // {3} download itineray poi content 3d
                if (itineraryPoi.content_3D != null)
                {
                    // Each file of the POI's 3D content is handled like the basemap files: obj and
                    // material as raw bytes, anything else as a JPEG-encoded image.
                    foreach (File f in itineraryPoi.content_3D.web_resources_path)
                    {
                        string[] fileinfo = getCacheFileInfo(f.web_resource_path);


                        // CREATE CACHE STRUCTURE FOR THIS POI
                        if (!IxvavoCacheHelper.createPathFolders_Content3DArtefact(itineraryPoi.content_3D, idPlace, diveProfile.id_underwater_site, diveProfile.id, itineraryPoi.id))
                        {
                            // Folder creation for the artefact is repeated for every file entry.
                            // Its failure aborts the profile download with no success callback.
                            if (onDownloadDiveProfileError != null)
                                onDownloadDiveProfileError("Failed to create poi content 3d ARTEFACT path folders");
                            yield break;
                        }


                        // The type string decides the download path, and the comparison is exact
                        // and case-sensitive.
                        if (f.type == "obj" || f.type == "material")
                        {
                            // download file data bytes
                            string url = f.web_resource_path;
                            var onDownloadStart = new Action<string>((_onStartResponse) => { });
                            // Raw model and material bytes are stored without any re-encoding.
                            yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadBytes(url, onDownloadStart,
                                (_onProgressResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress("Getting 3D Content: " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                }, (_onSuccessResponse) =>
                                {
                                      // Artefact files are stored under the place, site, profile,
                                      // POI and content ids, so all five must match those used for
                                      // the folders above.
                                      if (IxvavoCacheHelper.saveContent3DFileOfArtefact(_onSuccessResponse, fileinfo[0], fileinfo[1], 
                                                                                        idPlace, diveProfile.id_underwater_site, diveProfile.id, itineraryPoi.id,
                                                                                            itineraryPoi.content_3D.id))
                                      {
                                          if (onDebugProgress != null) onDebugProgress("POI Content 3D  ARTEFACT File : " + f.web_resource_path + " SAVED!!!!", Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                      }
                                }, (_onErrorResponse) => {
                                    if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD POI Content 3D ARTEFACT File " + _onErrorResponse, DebugLogHelper.LOG_TYPE.ALERT);
                                }));
                        }
                        else
                        {
                            // download image content 3d
                            string url = f.web_resource_path;
                            var onDownloadStart = new Action<string>((_onStartResponse) => { });
                            // Every other artefact file is decoded as an image and saved as JPEG
                            // bytes under its URL name.
                            yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url, onDownloadStart,
                                (_onProgressResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress("Getting 3D Content " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                                }, (_onSuccessResponse) => {
                                    if (IxvavoCacheHelper.saveContent3DFileOfArtefact(_onSuccessResponse.EncodeToJPG(), fileinfo[0], fileinfo[1],
                                                                                        idPlace, diveProfile.id_underwater_site, diveProfile.id, itineraryPoi.id,
                                                                                            itineraryPoi.content_3D.id))
                                    {
                                        if (onDebugProgress != null) onDebugProgress("POI Content 3D ARTEFACT IMAGE : " + f.web_resource_path + " SAVED!!!!", DebugLogHelper.LOG_TYPE.INFO);
                                    }
                                    // The texture is destroyed once its JPEG bytes have been
                                    // handed to the cache.
                                    Destroy(_onSuccessResponse);
                                }, (_onErrorResponse) => {
                                    if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD POI Content 3D ARTEFACT IMAGE " + _onErrorResponse, DebugLogHelper.LOG_TYPE.ALERT);
                                }));
                        }
                    }
                }



                // {4} download itinerary poi target photo
                if (itineraryPoi.photo != null)
                {
                    // The target photo is requested whenever photo is not null, and it goes
                    // through the image downloader like the POI image.
                    string url = itineraryPoi.photo.web_resource_path;
                    var onDownloadStart = new Action<string>((_onStartResponse) => { });
                    yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url, onDownloadStart,
                        (_onProgressResponse) => {
                            if (onDebugProgress != null)
                                onDebugProgress("Getting Photos " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                        }, (_onSuccessResponse) => {
                            // The name and extension come from the photo URL itself and are
                            // computed only once the download has succeeded.
                            string[] fileinfo = getCacheFileInfo(itineraryPoi.photo.web_resource_path);

                            // The bytes are passed before the name and extension here, unlike
                            // saveImageOfItineraryPoi.
                            if (IxvavoCacheHelper.saveTargetPhotoIntoItinerayPOI(idPlace, diveProfile.id_underwater_site, diveProfile.id, itineraryPoi.id,
                                                                                _onSuccessResponse.EncodeToJPG(), fileinfo[0], fileinfo[1]))
                            {
                                if (onDebugProgress != null) onDebugProgress("Target Photo: " + itineraryPoi.photo.web_resource_path + " SAVED!!!!", DebugLogHelper.LOG_TYPE.INFO);
                            }
                            
                            Destroy(_onSuccessResponse);
                        }, (_onErrorResponse) => {
                            if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD Target Photo, WHAT: " + _onErrorResponse, DebugLogHelper.LOG_TYPE.ALERT);
                        }));
                }


                 // {5} download itinerary poi sketch note
                 if (itineraryPoi.sketch_note != null)
                 {
                     // Sketch notes are also fetched as images and re-encoded to JPEG before they
                     // are saved into the POI folder.
                     string url = itineraryPoi.sketch_note.web_resource_path;
                     var onDownloadStart = new Action<string>((_onStartResponse) => { });
                     yield return StartCoroutine(HTTPRESTHelper.httpRestCall_GET_downloadImage(url, onDownloadStart,
                         (_onProgressResponse) => {
                             if (onDebugProgress != null)
                                 onDebugProgress("Getting Sketch Note " + _onProgressResponse, Ixvavo.Core.Helpers.Misc.DebugLogHelper.LOG_TYPE.INFO);
                         }, (_onSuccessResponse) => {
                             string[] fileinfo = getCacheFileInfo(itineraryPoi.sketch_note.web_resource_path);

                             // The save uses the same four ids as the POI folder created at the
                             // start of this iteration.
                             if (IxvavoCacheHelper.saveTargetSketchNoteIntoItinerayPOI(idPlace, diveProfile.id_underwater_site, diveProfile.id, itineraryPoi.id,
                                                                                _onSuccessResponse.EncodeToJPG(), fileinfo[0], fileinfo[1]))
                             {
                                 if (onDebugProgress != null) onDebugProgress("Target Sketch Note: " + itineraryPoi.sketch_note.web_resource_path + " SAVED!!!!", DebugLogHelper.LOG_TYPE.INFO);
                             }

                             Destroy(_onSuccessResponse);
                         }, (_onErrorResponse) => {
                             if (onDebugProgress != null) onDebugProgress("FAILED TO DOWNLOAD Target Sketch Note , WHAT: " + _onErrorResponse, DebugLogHelper.LOG_TYPE.ALERT);
                         }));
                 }




            } // end foreach(ItineraryPOI)



            // Success is reported only after every POI has been processed. Individual download
            // failures seen earlier went only to onDebugProgress.
            if (onDownloadDiveProfileSuccess != null)
                onDownloadDiveProfileSuccess(diveProfile);
        }

        yield break;
    }




    /**
    * Method to upload a dive session to the server
    * @param diveSession The DiveSession to upload
    * 
    * @return
    */
    public System.Collections.IEnumerator uploadDiveSessions (List<DiveSession> diveSessions, System.Action<string> onStart, System.Action<string> onDebugProgress, 
                System.Action<string> onDiveSessionUploadSuccess, System.Action<string> onDiveSessionUploadFail, System.Action onUserStopRequest)
    {
    

        // notify dive session to upload
        if (onStart != null)
            onStart("DIVE SESSION UPLOAD PROCESS STARTED: " + diveSessions.Count + " will be uploaded...");

        // select dive session to upload
        int diveSessionCounter = 0;
        // Sessions are processed strictly one after another. A failure in any stage of a session
        // jumps to the next session with continue, so the failure callback may fire several times
        // in one run, once for each session that failed.
        foreach(DiveSession diveSession in diveSessions)
        {
            // for each dive session try to upload!!!
            if (onDebugProgress != null) onDebugProgress("PROCESSING DIVE SESSION (" + (++diveSessionCounter) + "/" + diveSessions.Count + ") ...");

            // A cloud_id of -1 marks a session the server has not registered yet. Sessions that
            // already have an id go straight to the media uploads, so a partly uploaded session is
            // not registered twice.
            if (diveSession.cloud_id == -1)
            {

                if (onDebugProgress != null) onDebugProgress("REQUEST DIVE SESSION ID FROM WEBSERVICE");

                // The registration body carries the session type, the device hardware signature as
                // id_device, the user email, the cloud profile id, the dive date as text and the
                // duration.
                JObject jsonObject_requestDiveSessionID = new JObject();
                jsonObject_requestDiveSessionID.Add("type", diveSession.type);
                jsonObject_requestDiveSessionID.Add("id_device", diveSession.device.hardware_signature);
                jsonObject_requestDiveSessionID.Add("email_user", diveSession.email_user);
                jsonObject_requestDiveSessionID.Add("id_dive_profile", diveSession.cloud_id_dive_profile);
                jsonObject_requestDiveSessionID.Add("dive_date", diveSession.dive_date.ToString());
                jsonObject_requestDiveSessionID.Add("duration", diveSession.duration);



                Dictionary<string, string> simpleData = new Dictionary<string, string>();
                try
                {
                    // The registration JSON travels in the data form field, like the download
                    // requests.
                    simpleData.Add("data", jsonObject_requestDiveSessionID.ToString());
                }
                catch (Exception ex)
                {
                    if (onDiveSessionUploadFail != null)
                        onDiveSessionUploadFail("FAILED TO BUILD JSON REQUEST FOR DIVE SESSION UPLOADING, WHAT: " + ex);
                    yield break;
                }

                UnityEngine.Debug.Log(jsonObject_requestDiveSessionID);


                string json_server_response = "";
                bool error = false;
                // The start callback does nothing for uploads. Progress and the raw response go to
                // onDebugProgress.
                yield return StartCoroutine(HTTPRESTHelper.httpRestCall_POST_downloadText(WEBSERVICE_URL_UPLOAD_DIVE_SESSION, simpleData,
                                null,
                                (string _onStartResponse) => { },
                                (string _onProgressResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress(_onProgressResponse);
                                },
                                (string _onSuccessResponse) => {
                                    json_server_response = _onSuccessResponse;
                                    if (onDebugProgress != null)
                                        onDebugProgress(json_server_response);
                                }, (string _onErrorResponse) => {
                                    // A failed registration skips this session entirely, but the
                                    // next session is still attempted.
                                    if (onDiveSessionUploadFail != null)
                                        onDiveSessionUploadFail("FAILED TO REQUEST DIVE SESSINO ID, WHAT: " + _onErrorResponse);
                                    error = true;
                                }));
                
                // oh sh**t wtf happend
                if (error)
                    continue;


                // obtain the id of the dive session and update to the dive session
                try
                {
                    // The response must hold id_dive_session as an integer and user_registered as
                    // a boolean. If only user_registered is missing, cloud_id is already set when
                    // the exception skips the session.
                    JObject jsonObject_response = JObject.Parse(json_server_response);
                    // From here on the id is kept on the session object, so a later call with the
                    // same object sends no second registration.
                    diveSession.cloud_id = jsonObject_response["id_dive_session"].Value<int>();
                    bool userAlreadyRegistered = jsonObject_response["user_registered"].Value<bool>();
                } catch (Exception ex)
                {
                    if (onDiveSessionUploadFail != null)
                        onDiveSessionUploadFail("FAILED TO READ DIVE SESSION ID FROM RESPONSE, WHAT: " + ex);
                    continue;
                }

                

                // ok dive session id is now setuped, let's save the id into the file?
                try
                {
                    // The id is appended as a line to dive_general_info.txt in the session base
                    // folder. For an id of 23, the appended text is [cloud_id]:23.
                    FileSystemHelper.appendTextToFile("[cloud_id]:" + diveSession.cloud_id, diveSession.absolute_basepath, "dive_general_info", "txt");
                    if (onDebugProgress != null) onDebugProgress("DIVE SESSION ID RECEIVED FROM CLOUD" + diveSession.cloud_id);
                } catch (Exception ex)
                {
                    if (onDiveSessionUploadFail != null)
                        onDiveSessionUploadFail("FAILED TO ADD CLOUD_ID INTO DIVE_GENERAL_INFO FILE, WHAT: " + ex);
                    // If the append fails, the session is skipped even though cloud_id is already
                    // set in memory.
                    continue;
                }

                
            }


            // lets upload all photos!!!!!

            // for each dive session upload all photos
            int photosCounter = 0;
            // The total is captured before the loop because the list shrinks as photos succeed.
            // The progress text reads 0/3, then 1/3, and so on.
            int photosTotals = diveSession.photos.Count;
            // A single budget of three failed attempts is shared by all photos of the session and
            // is not reset per photo. Example: photo one fails twice and then succeeds, then photo
            // two fails once. The count reaches 3, the loop stops, and the session is skipped.
            int photo_upload_retry = 0;
            // The loop always takes the head of the list, so a photo that keeps failing is retried
            // until the budget runs out, and later photos wait behind it.
            while (diveSession.photos.Count > 0 && photo_upload_retry < 3)
            {
                if (onDebugProgress != null) onDebugProgress("UPLOADING PHOTOS : (" + (photosCounter) + "/" + photosTotals + ") ...");

                // upload photo n
                Photo photo = diveSession.photos[0];

                // read photo image file
                byte[] image_bytes = FileSystemHelper.readFileBytes(photo.absolute_cache_resource_pathfolder, photo.filename, photo.fileExtension); ;
                // A missing cache file counts as a failed attempt, and the same photo is tried
                // again on the next pass.
                if (image_bytes == null)
                {
                    if (onDebugProgress != null)
                        onDebugProgress("FAILED TO LOAD PHOTO FROM CACHE!: path: " + photo.absolute_cache_resource_pathfolder + " filename: " + photo.filename + " extension: " + photo.fileExtension);
                    photo_upload_retry++;
                    continue;
                }

                // prepare request
                JObject json_root = new JObject();
                try
                {
                    // The info JSON carries the session id, creation date, type, comment, size,
                    // sensor log and a nested gps_coordinate object. The image bytes travel
                    // separately.
                    json_root.Add("id_dive_session", diveSession.cloud_id);
                    json_root.Add("creation_date", photo.timestamp.ToString());
                    json_root.Add("type", photo.type);
                    json_root.Add("comment", photo.comment);
                    json_root.Add("width", photo.width);
                    json_root.Add("height", photo.height);
                    json_root.Add("sensor_log", photo.sensors_values);
                    JObject jsonObject_gps = new JObject();
                    jsonObject_gps.Add("latitude", photo.gps_coordinate.latitude);
                    jsonObject_gps.Add("longitude", photo.gps_coordinate.longitude);
                    jsonObject_gps.Add("altitude", photo.gps_coordinate.altitude);
                    json_root.Add("gps_coordinate", jsonObject_gps);

                    DebugLogHelper.printLog("IXVAVO-CORE", json_root.ToString(), DebugLogHelper.LOG_TYPE.ALERT);
                }
                catch (Exception ex)
                {
                    // A failure to build the JSON uses one attempt and retries the same photo.
                    if (onDebugProgress != null) onDebugProgress("FAILED TO BUILD JSON FOR PHOTO UPLOAD: " + ex);
                    photo_upload_retry++;
                    continue;
                }


                Dictionary<string, string> simpleData = new Dictionary<string, string>();
                Dictionary<string, HTTPRESTHelper.BINARY_POST_DATA_T> binaryData = new Dictionary<string, HTTPRESTHelper.BINARY_POST_DATA_T>();


                // The metadata goes in the info form field, and the file goes in the image binary
                // field, named filename.extension.
                simpleData.Add("info", json_root.ToString());

                HTTPRESTHelper.BINARY_POST_DATA_T postData = new HTTPRESTHelper.BINARY_POST_DATA_T();
                postData.filename = photo.filename + "." + photo.fileExtension;
                postData.bytes = image_bytes; 
                binaryData.Add("image", postData);

                DebugLogHelper.printLog("IXVAVO", simpleData["info"], DebugLogHelper.LOG_TYPE.ALERT);

                // Upload Photo
                string json_server_response = "";
                bool error = false;
                // Unlike the registration request, this POST carries both text and binary parts.
                yield return StartCoroutine(HTTPRESTHelper.httpRestCall_POST_downloadText(WEBSERVICE_URL_UPLOAD_PHOTO, simpleData, binaryData,
                                (string _onStartResponse) => { },
                                (string _onProgressResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress(_onProgressResponse);
                                },
                                (string _onSuccessResponse) => {
                                    json_server_response = _onSuccessResponse;
                                    if (onDebugProgress != null)
                                        onDebugProgress(json_server_response);
                                }, (string _onErrorResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress("FAILED TO UPLOAD PHOTO, WHAT: " + _onErrorResponse);
                                    error = true;
                                }));

                // Transport errors, a false result and unparseable replies each cost one attempt.
                // Only a true result removes the photo.
                if (error)
                {
                    photo_upload_retry++;
                } else
                {
                    try
                    {
                        JObject jsonObject_response = JObject.Parse(json_server_response);
                        // The server reply must be an object with a boolean result key. A missing
                        // key throws and is counted as a failed attempt.
                        if (jsonObject_response["result"].Value<bool>())
                        {
                            if (onDebugProgress != null) onDebugProgress("PHOTO UPLOAD SUCCESS");
                            // On success the photo's cache folder is deleted and the photo leaves
                            // the session list. The next pass then picks the following photo, and
                            // a later call does not send this one again.
                            FileSystemHelper.deleteDirectory(photo.absolute_cache_resource_pathfolder);
                            diveSession.photos.Remove(photo);
                            photosCounter++;
                        }
                        else
                        {
                            if (onDebugProgress != null) onDebugProgress("FAILED TO UPLOAD PHOTO");
                            photo_upload_retry++;
                        }


                        // ok photo uploaded lets remove it!!!!!
                    }
                    catch (Exception ex)
                    {
                        if (onDebugProgress != null) onDebugProgress("FAILED TO PARSE JSON RESPONSE, WHAT: " + ex);
                        photo_upload_retry++;
                    }
                }
            } // end while photo


            // verify photo total remainder!
            if (photo_upload_retry == 3)
            {   
                // The counter can only reach 3 through a failure that left a photo in the list. So
                // this branch means some photos are unsent, and the session's notes, log and
                // completion are skipped.
                if (onDiveSessionUploadFail != null)
                    onDiveSessionUploadFail("FAILED TO UPLOAD PHOTOS, MAX RETRY EXCEEDED!");
                continue;
            }


            // Upload All Sketch Notes stored into this dive session
            int sketchNote_Counter = 0;
            // Sketch notes follow the same pattern as photos: the head of the list is processed
            // first, three failed attempts are shared, and a success removes the note and deletes
            // its folder.
            int sketchNote_Totals = diveSession.sketchNotes.Count;
            int sketchNote_upload_retry = 0;
            while (diveSession.sketchNotes.Count > 0 && sketchNote_upload_retry < 3)
            {
                // alright, upload this sketch note n:
                if (onDebugProgress != null) onDebugProgress("UPLOAD SKETCH NOTES : (" + (sketchNote_Counter) + "/" + sketchNote_Totals + ") ...");


                // upload photo n
                SketchNote sketchN = diveSession.sketchNotes[0];

                // read photo image file
                byte[] image_bytes = FileSystemHelper.readFileBytes(sketchN.absolute_cache_resource_pathfolder, sketchN.filename, sketchN.fileExtension); ;
                // An unreadable sketch note file costs one attempt, and the same note is tried
                // again.
                if (image_bytes == null)
                {
                    if (onDebugProgress != null)
                        onDebugProgress("FAILED TO LOAD SKETCH NOTE FROM CACHE!: path: " + sketchN.absolute_cache_resource_pathfolder + " filename: " + sketchN.filename + " extension: " + sketchN.fileExtension);
                    sketchNote_upload_retry++;
                    continue;
                }

                // prepare request
                JObject json_root = new JObject();
                try
                {
                    // The sketch note info JSON has the same fields as a photo's, except type and
                    // comment.
                    json_root.Add("id_dive_session", diveSession.cloud_id);
                    json_root.Add("creation_date", sketchN.timestamp.ToString());
                    json_root.Add("width", sketchN.width);
                    json_root.Add("height", sketchN.height);
                    json_root.Add("sensor_log", sketchN.sensors_values);
                    JObject jsonObject_gps = new JObject();
                    jsonObject_gps.Add("latitude", sketchN.gps_coordinate.latitude);
                    jsonObject_gps.Add("longitude", sketchN.gps_coordinate.longitude);
                    jsonObject_gps.Add("altitude", sketchN.gps_coordinate.altitude);
                    json_root.Add("gps_coordinate", jsonObject_gps);
                }
                catch (Exception ex)
                {
                    if (onDebugProgress != null)
                        onDebugProgress("FAILED TO BUILD JSON FOR SKETCH NOTE UPLOAD: " + ex);
                    sketchNote_upload_retry++;
                    continue;
                }


                Dictionary<string, string> simpleData = new Dictionary<string, string>();
                Dictionary<string, HTTPRESTHelper.BINARY_POST_DATA_T> binaryData = new Dictionary<string, HTTPRESTHelper.BINARY_POST_DATA_T>();


                // The request is sent as the info field plus an image binary field, the same shape
                // as a photo upload but to the sketch note endpoint.
                simpleData.Add("info", json_root.ToString());

                HTTPRESTHelper.BINARY_POST_DATA_T postData = new HTTPRESTHelper.BINARY_POST_DATA_T();
                postData.filename = sketchN.filename + "." + sketchN.fileExtension;
                postData.bytes = image_bytes;
                binaryData.Add("image", postData);

                // Upload Photo
                string json_server_response = "";
                bool error = false;
                yield return StartCoroutine(HTTPRESTHelper.httpRestCall_POST_downloadText(WEBSERVICE_URL_UPLOAD_SKETCH_NOTE, simpleData, binaryData,
                                (string _onStartResponse) => { },
                                (string _onProgressResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress(_onProgressResponse);
                                },
                                (string _onSuccessResponse) => {
                                    json_server_response = _onSuccessResponse;
                                    if (onDebugProgress != null)
                                        onDebugProgress(json_server_response);
                                }, (string _onErrorResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress("FAILED TO UPLOAD SKETCH NOTE, WHAT: " + _onErrorResponse);
                                    error = true;
                                }));

                // The same rule as for photos applies: any failed outcome uses one of the three
                // shared attempts.
                if (error)
                {
                    sketchNote_upload_retry++;
                }
                else
                {
                    try
                    {
                        JObject jsonObject_response = JObject.Parse(json_server_response);
                        // Only a true result removes the note and deletes its cache folder.
                        if (jsonObject_response["result"].Value<bool>())
                        {
                            if (onDebugProgress != null) onDebugProgress("SKETCH NOTE UPLOAD SUCCESS");

                            FileSystemHelper.deleteDirectory(sketchN.absolute_cache_resource_pathfolder);
                            diveSession.sketchNotes.Remove(sketchN);
                            sketchNote_Counter++;
                        }
                        else
                        {
                            if (onDebugProgress != null) onDebugProgress("FAILED TO UPLOAD SKETCH NOTE");
                            sketchNote_upload_retry++;
                        }


                        // ok photo uploaded lets remove it!!!!!
                    }
                    catch (Exception ex)
                    {
                        if (onDebugProgress != null) onDebugProgress("FAILED TO PARSE JSON RESPONSE, WHAT: " + ex);
                        sketchNote_upload_retry++;
                    }
                }
            }

            // verify photo total remainder!
            if (sketchNote_upload_retry == 3)
            {
                // Reaching 3 here means at least one sketch note is left, so textual notes, the
                // log and completion are not attempted for this session.
                if (onDiveSessionUploadFail != null)
                    onDiveSessionUploadFail("FAILED TO UPLOAD SKETCH NOTES, MAX RETRY EXCEEDED: ");
                continue; 
            }

            // Upload All Textual Notes
            int textNoteCounter = 0;
            // Textual notes use the same shared budget of three attempts but carry no binary part.
            int textNoteTotals = diveSession.textualNotes.Count;
            int textNote_upload_retry = 0;

            while (diveSession.textualNotes.Count > 0 && textNote_upload_retry < 3)
            {
                if (onDebugProgress != null) onDebugProgress("UPLOADING TEXTUAL NOTE : (" + (textNoteCounter) + "/" + textNoteTotals + ") ...");

                // upload total note n
                TextualNote textualNote = diveSession.textualNotes[0];

                // prepare request
                JObject json_root_tn = new JObject();

                // {"id_dive_session":23, "textual_note":{"creation_date":"todays", "comment":"i'm textual note", "sensor_log":"{teste..}", "gps_coordinate":{"latitude":-25.233, "longitude":34.233, "altitude":200}}}'
                try
                {
                    // Unlike photos and sketch notes, the note fields are nested under
                    // textual_note instead of sitting beside id_dive_session.
                    json_root_tn.Add("id_dive_session", diveSession.cloud_id);
                    JObject jsonObject_TextNote = new JObject();
                    jsonObject_TextNote.Add("creation_date", textualNote.timestamp.ToString());
                    jsonObject_TextNote.Add("comment", textualNote.comment);
                    jsonObject_TextNote.Add("sensor_log", textualNote.sensors_values);
                    JObject jsonObject_gps = new JObject();
                    jsonObject_gps.Add("latitude", textualNote.gps_coordinate.latitude);
                    jsonObject_gps.Add("longitude", textualNote.gps_coordinate.longitude);
                    jsonObject_gps.Add("altitude", textualNote.gps_coordinate.altitude);
                    jsonObject_TextNote.Add("gps_coordinate", jsonObject_gps);
                    json_root_tn.Add("textual_note", jsonObject_TextNote);
                }
                catch (Exception ex)
                {
                    if (onDebugProgress != null)
                        onDebugProgress("FAILED TO BUILD JSON FOR TEXTUAL NOTE UPLOAD: " + ex);
                    textNote_upload_retry++;
                    continue;
                }


                Dictionary<string, string> simpleData = new Dictionary<string, string>();
                // The JSON goes in the data form field, not info, since this request has no file
                // part.
                simpleData.Add("data", json_root_tn.ToString());

                // Do the sent!=!=!=!=!=!=!=!=!=!=!=!
                string json_server_response = "";
                bool error = false;
                yield return StartCoroutine(HTTPRESTHelper.httpRestCall_POST_downloadText(WEBSERVICE_URL_UPLOAD_TEXTUAL_NOTE, simpleData, null,
                                (string _onStartResponse) => { },
                                (string _onProgressResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress(_onProgressResponse);
                                },
                                (string _onSuccessResponse) => {
                                    json_server_response = _onSuccessResponse;
                                    if (onDebugProgress != null)
                                        onDebugProgress(json_server_response);
                                }, (string _onErrorResponse) => {
                                    if (onDebugProgress != null)
                                        onDebugProgress("FAILED TO UPLOAD TEXTUAL NOTE, WHAT: " + _onErrorResponse);
                                    error = true;
                                }));

                // A transport failure uses one attempt, and the same note is sent again on the
                // next pass.
                if (error)
                {
                    textNote_upload_retry++;
                }
                else
                {
                    try
                    {
                        JObject jsonObject_response = JObject.Parse(json_server_response);
                        // A false result or a missing result key keeps the note in the list for
                        // another attempt.
                        if (jsonObject_response["result"].Value<bool>())
                        {
                            if (onDebugProgress != null) onDebugProgress("TEXTUAL NOTE UPLOAD SUCCESS");

                            // On success the note's cache folder is deleted, as with photos,
                            // although nothing was read from it for this request.
                            FileSystemHelper.deleteDirectory(textualNote.absolute_cache_resource_pathfolder);
                            diveSession.textualNotes.Remove(textualNote);
                            textNoteCounter++;
                            DebugLogHelper.printLog("[IXVAVO]", "Textual Note uploaded!", DebugLogHelper.LOG_TYPE.DONE);
                        }
                        else
                        {
                            if (onDebugProgress != null) onDebugProgress("FAILED TO UPLOAD TEXTUAL NOTE");
                            textNote_upload_retry++;
                        }


                        // ok photo uploaded lets remove it!!!!!
                    }
                    catch (Exception ex)
                    {
                        if (onDebugProgress != null) onDebugProgress("FAILED TO PARSE JSON RESPONSE, WHAT: " + ex);
                        textNote_upload_retry++;
                    }
                }
            }

            // check if textual note was already uploaded or we still have some error to be fixed!!!
            if (textNote_upload_retry == 3)
            {
                // Remaining textual notes block the log and completion steps for this session.
                if (onDiveSessionUploadFail != null)
                    onDiveSessionUploadFail("FAILED TO TEXTUAL NOTES, MAX RETRY EXCEEDED ");
                continue;
            }

            // If all notes were uploades then notify the server about the log file
            //
            if (diveSession.log != null)
            {
                UnityEngine.Debug.Log("ESISTE ====> " + diveSession.log.file_name);

                // The log folder is the session base path plus log, joined with the separator from
                // FileSystemHelper.
                char directorySeparator = FileSystemHelper.getDirectorySeparator();
                String path = diveSession.absolute_basepath + directorySeparator + "log";

                // create a json to build the data
                // Function: readFileLines
                string[] logFileLines = FileSystemHelper.readFileLines(path, diveSession.log.file_name, "txt");
                // A null from readFileLines skips the rest of this session, so completion is not
                // sent while a declared log cannot be read.
                if (logFileLines == null)
                {
                    if (onDiveSessionUploadFail != null)
                        onDiveSessionUploadFail("FAILED TO LOAD LOG FILE FROM CACHE: ");
                    continue;
                }  else
                {
                    // turn it into json
                    JArray j_root_array = new JArray();
                    // Each line must be one JSON object, and the lines become the elements of a
                    // single JSON array. Example: the lines {"t":1} and {"t":2} give
                    // [{"t":1},{"t":2}]. An unparseable line is logged and dropped, and the upload
                    // goes ahead with fewer entries.
                    foreach (string log_line in logFileLines)
                    {
                        try
                        {


                            JObject jItem = new JObject( JObject.Parse(log_line));


                            j_root_array.Add(jItem);
                        }
                        catch (Exception ex)
                        {
                            DebugLogHelper.printLog("IXVAVO-CORE", "ERROR TO PARSE LOG, WHAT: " + ex, DebugLogHelper.LOG_TYPE.ERROR);
                        }
                    }

                    // ok then save the file and read it again!
                    byte[] logFileBytes;
                    // The array is written to log.json in the same folder and read back as bytes,
                    // and those bytes are what is uploaded. The read happens once, before the
                    // retry loop, so every attempt sends the same bytes.
                    if (FileSystemHelper.saveFile(j_root_array.ToString(), path, "log", "json"))
                    {
                       logFileBytes = FileSystemHelper.readFileBytes(path, "log", "json");
                    }
                    else
                    {
                        if (onDiveSessionUploadFail != null)
                            onDiveSessionUploadFail("FAILED TO SAVE LOG FILE FROM CACHE: ");
                        // If the JSON file cannot be written, the session stops here, and the text
                        // log stays on disk.
                        continue;
                    }


                    // ok json file is ready with data, lets upload!
                    int logFileRetryCounter = 0;
                    // Unlike the note loops, this retry counter guards a single file. A true
                    // result breaks out early with the counter below 3.
                    while(logFileRetryCounter < 3)
                    {
                        if (onDebugProgress != null) onDebugProgress("UPLOADING LOG JSON FILE...");

                        JObject json_root_filelog = new JObject();
                        // The info field carries only the session id. The content goes as a binary
                        // field named data with the file name log.json.
                        json_root_filelog.Add("id_dive_session", diveSession.cloud_id);

                        Dictionary<string, string> simpleData = new Dictionary<string, string>();
                        Dictionary<string, HTTPRESTHelper.BINARY_POST_DATA_T> binaryData = new Dictionary<string, HTTPRESTHelper.BINARY_POST_DATA_T>();


                        simpleData.Add("info", json_root_filelog.ToString());

                        HTTPRESTHelper.BINARY_POST_DATA_T postData = new HTTPRESTHelper.BINARY_POST_DATA_T();
                        postData.filename = "log.json";
                        postData.bytes = logFileBytes;
                        binaryData.Add("data", postData);

                        // http request!
                        string json_server_response = "";
                        bool error = false;
                        // The upload POST goes to the log endpoint with both the info text and the
                        // log.json file.
                        yield return StartCoroutine(HTTPRESTHelper.httpRestCall_POST_downloadText(WEBSERVICE_URL_UPLOAD_LOG, simpleData, binaryData,
                                        (string _onStartResponse) => { },
                                        (string _onProgressResponse) => {
                                            if (onDebugProgress != null)
                                                onDebugProgress(_onProgressResponse);
                                        },
                                        (string _onSuccessResponse) => {
                                            json_server_response = _onSuccessResponse;
                                            if (onDebugProgress != null)
                                                onDebugProgress(json_server_response);
                                        }, (string _onErrorResponse) => {
                                            if (onDebugProgress != null)
                                                onDebugProgress("FAILED TO UPLOAD LOG FILE, WHAT: " + _onErrorResponse);
                                            error = true;
                                        }));

                        // Any failed outcome uses one of the three attempts, and the same bytes
                        // are sent again.
                        if (error)
                        {
                            logFileRetryCounter++;
                        }
                        else
                        {
                            try
                            {
                                JObject jsonObject_response = JObject.Parse(json_server_response);
                                if (jsonObject_response["result"].Value<bool>())
                                {
                                    // After a true result, the files log.txt and log.json in the
                                    // log folder are removed and diveSession.log is cleared, so a
                                    // later call skips this step.
                                    if (onDebugProgress != null) onDebugProgress("LOG JSON FILE UPLOADED!");

                                    // ok everything is ok now remove the .txt nad .json files
                                    FileSystemHelper.deleteFile(path, "log", "txt");
                                    FileSystemHelper.deleteFile(path, "log", "json");

                                    // set the nuls of log file into general info!!!!
                                    diveSession.log = null;
                                    break;

                                }
                                else
                                {
                                    if (onDebugProgress != null)
                                        onDebugProgress("FAILED TO UPLOAD LOG JSON FILE");
                                    // A false result keeps the files and tries the upload again
                                    // while attempts remain.
                                    logFileRetryCounter++;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (onDebugProgress != null) onDebugProgress("FAILED TO PARSE JSON RESPONSE, WHAT: " + ex);
                                logFileRetryCounter++;
                            }
                        }

                    }

                    // verify if file log was uploaded succesfully!!! well the sucess condition for while break
                    if (logFileRetryCounter == 3)
                    {
                        // Three failed attempts skip completion and the success callback. The log
                        // files stay on disk for a later call.
                        if (onDiveSessionUploadFail != null)
                            onDiveSessionUploadFail("FAILED TO UPLOAD LOG FILE, MAX RETRY EXCEEDED: ");
                        continue;
                    }


                }

                // End if( file log does not exists)
                // its time to notify the server about the end of this dive session
            }


            // notify the server about the dive session competion (this must be done when the notes are uploaded, nad  the log as well btw)
            if (string.Compare(diveSession.type, "free exploration", true) == 0)
            {
                // Only sessions whose type equals free exploration, ignoring case, are closed on
                // the server. Other types go straight to the success callback once their data is
                // uploaded.
                int numRetryCounter = 0;
                while (numRetryCounter < 3)
                {
                    JObject json_root = new JObject();
                    // The completion request is the data field holding only id_dive_session.
                    json_root.Add("id_dive_session", diveSession.cloud_id);

                    Dictionary<string, string> simpleData = new Dictionary<string, string>();
                    simpleData.Add("data", json_root.ToString());


                    DebugLogHelper.printLog("IXVAVO", json_root.ToString(), DebugLogHelper.LOG_TYPE.ALERT);


                    string json_server_response = "";
                    bool error = false;
                    // Each attempt builds a fresh request and waits for it before the result is
                    // checked.
                    yield return StartCoroutine(HTTPRESTHelper.httpRestCall_POST_downloadText(WEBSERVICE_URL_DIVESESSION_COMPLETED, simpleData, null,
                                    (string _onStartResponse) => { },
                                    (string _onProgressResponse) => {
                                        if (onDebugProgress != null)
                                            onDebugProgress(_onProgressResponse);
                                    },
                                    (string _onSuccessResponse) => {
                                        json_server_response = _onSuccessResponse;
                                        if (onDebugProgress != null)
                                            onDebugProgress(json_server_response);
                                    }, (string _onErrorResponse) => {
                                        if (onDebugProgress != null)
                                            onDebugProgress("FAILED TO CLOSE DIVE SESSION, WHAT: " + _onErrorResponse);
                                        error = true;
                                    }));

                    // Transport errors, a false dive_session_result and parse errors each use one
                    // of the three attempts. Only a true result breaks out with the counter below
                    // 3.
                    if (error)
                    {
                        numRetryCounter++;
                        continue;
                    }


                    try
                    {
                        JObject jsonObject_response = JObject.Parse(json_server_response);
                        // Completion is read from dive_session_result, not from result as in the
                        // upload replies.
                        if (jsonObject_response["dive_session_result"].Value<bool>())
                        {
                            // ok lets remove the dive session from folder!!!!!
                            if (onDebugProgress != null) onDebugProgress("DIVE SESSION " + diveSession.keystring_name + " SUCCESFULLY CLOSED!");
                            break;
                        }
                        else
                        {
                            // try again!
                            if (onDebugProgress != null) onDebugProgress("FAILED TO CLOSE DIVE SESSION");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (onDebugProgress != null) onDebugProgress("FAILED TO  PARSE SERVER JSON RESPONSE, WHAT: " + ex);
                    }

                    numRetryCounter++;
                    continue;
                }


                // oh boooy failed after 3 retryies to close the dive session
                // what happend then?
                if (numRetryCounter == 3)
                {
                    // Closing failed three times, so the session folder is kept and no success
                    // callback is sent, although the session's photos and notes were already
                    // removed from the cache.
                    if (onDiveSessionUploadFail != null)
                        onDiveSessionUploadFail("FAILED TO CLOSE DIVE SESSION, MAX RETRY EXCEEDED!");

                    // How to deal with newxt exectution then?
                    // shal we broke the progress and ask the user to solve the problem befor keep going
                    // shal we continue and try agin the next time the ds manager was started?

                    continue;
                }
            }



            // after upload all notes, call a function implemented on IxvavoApp to perform cleaup and also mark the dive session as uploaded in the db
            if (onDiveSessionUploadSuccess != null)
                onDiveSessionUploadSuccess("DIVE SESSIONS: " + diveSession.keystring_name + " SUCCESFULLY UPLAODED!");

            // ok now let's commit suicide!!!!
            try
            {
                // The success callback has already fired before the session folder is deleted. A
                // delete failure is only reported on onDebugProgress and does not undo the
                // success.
                IxvavoCacheHelper.deleteDiveSession(diveSession.keystring_name);
            }
            catch (Exception ex)
            {
                if (onDebugProgress != null) onDebugProgress("FAILED TO  DELETE DIVE SESSION FOLDER, WHAT: " + ex);
            }

        } // end foreach( DiveSession in diveSessions )

        // The coroutine ends after every session has been tried. The per-session callbacks are the
        // only overall outcome signal.
        yield break;
    }


    /// <summary>
    /// Splits a resource URL into a file name and an extension through FileSystemHelper, then makes
    /// each part usable as a cache file name. A null result is returned as is, so callers must cope
    /// with it. The thumbnail paths do so by catching the failure and keeping their defaults.
    /// </summary>
    private static string[] getCacheFileInfo(string webResourcePath)
    {
        string[] fileinfo = FileSystemHelper.getFileNameAndFileExtension(webResourcePath, true);
        if (fileinfo != null)
        {
            // The array is changed in place, so the caller receives FileSystemHelper's own array
            // with cleaned entries.
            for (int i = 0; i < fileinfo.Length; i++)
                fileinfo[i] = toCacheFileNamePart(fileinfo[i]);
        }
        return fileinfo;
    }

    /// <summary>
    /// Replaces path separators, the colon and every character the platform forbids in file names
    /// with an underscore, keeping the length the same. Null or empty input is returned unchanged.
    /// Example: a\b/c:d becomes a_b_c_d.
    /// </summary>
    private static string toCacheFileNamePart(string part)
    {
        // A null or empty part is passed through unchanged rather than replaced with a
        // placeholder.
        if (string.IsNullOrEmpty(part))
            return part;
        char[] invalid = System.IO.Path.GetInvalidFileNameChars();
        char[] chars = part.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            // Slash, backslash and colon are listed explicitly, so they are replaced even on
            // platforms whose invalid set lacks them, such as Unix-like systems, where only '/'
            // and the null character are listed.
            if (chars[i] == '/' || chars[i] == '\\' || chars[i] == ':' || invalid.Contains(chars[i]))
                chars[i] = '_';
        }
        string result = new string(chars);
        // A part made only of dots, such as . or .., would name the current or parent folder, so
        // it becomes a single underscore. For example, .. returns _.
        if (result.Trim('.').Length == 0)
            return "_";
        return result;
    }



}



#pragma warning restore 0649
