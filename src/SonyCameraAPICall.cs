/*
 * Wraps camera JSON-RPC methods as calls on a Unity component. Each call builds a request, posts
 * it through CameraHttpClient.cameraHttpPost in a coroutine on this object, and reports the reply
 * through optional callbacks or the log. Every call returns at once and the reply arrives on a
 * later frame; it never arrives if this object is disabled or destroyed first, since its
 * coroutines stop then. Shooting and live view requests go to the camera service, while content
 * listing and streaming go to serviceAv. Live view addresses are handed to the required WebStream,
 * and a day's content list is pushed into an ItemGrid on this object or its children.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System;
using System.Globalization;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;

/// <summary>
/// Guarantees a WebStream on the same object, which Start then caches.
/// </summary>
[RequireComponent(typeof(WebStream))]
/**
* This class manages communication with the camera, using the sony camera api
* */
public class SonyCameraAPICall : MonoBehaviour
{
    /// <summary>
    /// Base address to which each service name is appended directly, so it must end with a slash;
    /// with servicecamera_name, requests go to a path ending in /sony/camera.
    /// </summary>
    public static string actionCamera_url = "http://192.168.53.112:8080/sony/"; //camera services to be sent to the camera
    public static string servicecamera_name = "camera"; //the services to be sent to the camera
    /// <summary>
    /// These names are static, so they are shared by every instance and a change redirects all
    /// later requests.
    /// </summary>
    public static string serviceav_name = "serviceAv"; //the services to be sent to the camera

   
    /// <summary>
    /// Stays null until Start runs; only the live view reply handlers read it, on a later frame.
    /// </summary>
    WebStream webStream;
    /*
     * in methods that use response (Action<string> response or Action<bool> response) principles are:
     * success: response.invoke(something)
     * failed: response.invoke(otherthing)
     */


    void Start()
    {
        webStream = GetComponent<WebStream>();   
    }

    /**
     * The function start the liveview display on the camera
     * "params": []
     * "id": 1
     * "version": "1.0"
     */
    public void startLiveView(Action<bool> callback_response)
    {
        // Builds {"method":"startLiveview","params":[],"id":1,"version":"1.0"}. Every request here
        // uses id 1, so replies are told apart only by the coroutine that sent them.
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "startLiveview";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            Debug.Log("Json request: " + jsonRequest.ToString());
            Debug.Log("Result: " + jsonResult.ToString());
            // The transport marks failure with result -1. replaceResult removes the double quotes
            // the node's text may carry, so "-1" matches either form.
            if (JsonRPCUtility.replaceResult(jsonResult["result"].ToString()).Equals("-1"))
            {
                if (callback_response != null)
                    callback_response.Invoke(false);
            }
            else
            {
                // The callback fires before GetVideo is called, so it reports only that the camera
                // accepted the request.
                if (callback_response != null)
                    callback_response.Invoke(true);
                // The first element of result, with its quotes removed, is the address passed to
                // WebStream.GetVideo.
                webStream.GetVideo(JsonRPCUtility.replaceResult(jsonResult["result"][0].ToString()), true);
                    
            }

        }));

    }   

    //"params": []
    public void stopLiveView(Action<bool> callback_response)
    {
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "stopLiveview";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";
       
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(),1, jsonResult =>
        {
            // Uses the same failure test as startLiveView. On success the callback runs first,
            // then the WebStream video is stopped.
            if (JsonRPCUtility.replaceResult(jsonResult["result"].ToString()).Equals("-1"))
            {
                if (callback_response != null)
                    callback_response.Invoke(false);
            }
            else
            {
                if (callback_response != null)
                    callback_response.Invoke(true);

                webStream.stopVideo();
            }

        }));
    }

    // request
    //  {
    //"method": "setCurrentTime",
    //"params": [{
    //  "dateTime": "2016-01-01T18:00:00+0900",
    //  "timeZoneOffsetMinute": -540,
    //  "dstOffsetMinute": 0
    //}],
    //"id": 1,
    //"version": "1.0"
    //}

    public void setCameraTime(DateTime time, Action<bool> callback_response) {
        JObject jsonRequest = new JObject();
        jsonRequest.Add("method", "setCurrentTime");
        JArray paramsValue = new JArray();
        JObject innerParams = new JObject();
        // The time in UTC, whatever the device's culture, marked "Z".
        innerParams.Add("dateTime", time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + "Z");
        // The offset comes from the device's local time zone at that time, in minutes, and can be
        // fractional or negative.
        innerParams.Add("timeZoneOffsetMinute", TimeZone.CurrentTimeZone.GetUtcOffset(time).TotalMinutes);
        // Example: a local 18:00:00 in a UTC+09:00 zone is sent as a dateTime ending T09:00:00Z
        // with timeZoneOffsetMinute 540. dstOffsetMinute is always 0, since GetUtcOffset already
        // includes any daylight saving.
        innerParams.Add("dstOffsetMinute", 0);
        paramsValue.Add(innerParams);
        jsonRequest.Add("params", paramsValue);
        jsonRequest.Add("id", 1);
        jsonRequest.Add("version", "1.0");    
       

        
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            // Only the transport's -1 marker counts as failure; any other result text reports
            // true.
            if (JsonRPCUtility.replaceResult(jsonResult["result"].ToString()).Equals("-1"))
            {
                if (callback_response != null)
                    callback_response.Invoke(false);
            }
            else
            {
                if (callback_response != null)
                    callback_response.Invoke(true);
            }

        }));
    }


    /**
     * This function need to be called to let know the camera that the developer wanna use 
     * actTakePicture.
     * request : 
     * {"method": "getMethodTypes",
        "params": ["1.0"],
        "id": 1,
        "version": "1.0"
        }
     */

    public void getMethodTypes()
    {
       
        // Params hold the API version "1.0" being asked about. The reply is only logged and a
        // failure is ignored, so the caller gets nothing back.
        JObject json = new JObject();
        JArray jsonParams = new JArray();
        jsonParams.Add("1.0");
        json.Add("method", "getMethodTypes");
        json.Add("params", jsonParams);
        json.Add("id", 1);
        json.Add("version", "1.0");

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, json.ToString(),1, jsonResult =>
        {
            if (JsonRPCUtility.replaceResult(jsonResult["result"].ToString()).Equals("-1"))
            {
                
            }
            else
            {
                Debug.Log(jsonResult);
            }

        }));
    }

    /**
    * This function allows you to select STILL, MOVIE, LTPH, INT_STILL to SET_SHOOT_MODE mode.camCOnstant
    * Request ex :
    *{
    *   "method": "setShootMode",
    *   "params": ["movie"],
    *   "id": 1,
    *   "version": "1.0"
    *}
    *Response
    *{
    *   "id": 1,
    *   "result": [0]
    *}
   */

    public void setShootMode(string mode, Action<bool> onResponse, Action<string> onCameraRawResponse)
    {
       

        // Params becomes a one-element array holding the mode, as in the request example above.
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "setShootMode";
        jsonRequest["params"][0] = mode;
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            try
            {
                 // The raw reply text is delivered before any parsing, so the caller gets it even
                 // when the result check later fails.
                 if(onCameraRawResponse != null)
                    onCameraRawResponse.Invoke(jsonResult.ToString());

                // The SimpleJSON reply is serialized and reparsed with Newtonsoft. Only result[0]
                // equal to 0 counts as success. Any exception while parsing or reading it, such as
                // one from an empty result array, reports false.
                JObject json = JObject.Parse(jsonResult.ToString());
                JArray result = json.GetValue("result").Value<JArray>();
                int resultCode = result[0].Value<int>();
                if(resultCode == 0){                   
                     if(onResponse != null)
                        onResponse.Invoke(true);
                }
                else{
                     if(onResponse != null)
                        onResponse.Invoke(false);
                }
            }catch (Exception ex){
                if(onResponse != null)
                    onResponse.Invoke(false);
            }
            
        }));
    }

    public void getCameraFunction(Action<string> onSuccess, Action<string> onError){
        JObject request = new JObject();
        request.Add("id",  1);
        request.Add("method", "getCameraFunction");
        request.Add("params", new  JArray());
        request.Add("version",  "1.0");
        // This call waits 2 seconds after the reply instead of 1.
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, request.ToString(),2, jsonResult =>
        {
            try
            {
                JObject json = JObject.Parse(jsonResult.ToString());
                JArray result = json.GetValue("result").Value<JArray>();
                
                // String.Compare with true ignores case, so "Remote Shooting" passes and is
                // forwarded in the camera's own spelling. Any other function name yields an empty
                // string, and exceptions reach onError as text.
                if(String.Compare(result[0].Value<string>(), "remote shooting", true) == 0 ||
                    String.Compare(result[0].Value<string>(), "contents transfer", true) == 0 )
                {                   
                     if(onSuccess != null)
                        onSuccess.Invoke(result[0].Value<string>());
                }
                else{
                     if(onSuccess != null)
                        onSuccess.Invoke("");
                }
            }catch (Exception ex){
                if(onError != null)
                    onError.Invoke(ex.ToString());
            }
        }));
    
    
    }

    public void setCameraFunction(string cameraFunction, Action<bool> onResponse, Action<string> onCameraRawResponse){
         JSONNode request = new JSONClass();
        request["id"].AsInt = 1;
        request["method"] = "setCameraFunction";
        request["params"][0] = cameraFunction;
        request["version"] = "1.0";
        

        // The reply is checked as in setShootMode: true only when result[0] is 0, after a 2-second
        // wait.
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, request.ToString(), 2, jsonResult =>
        {
            try
            {
                  Debug.Log("vediamo: " + jsonResult.ToString());
                JObject json = JObject.Parse(jsonResult.ToString());
                JArray result = json.GetValue("result").Value<JArray>();
                int resultCode = result[0].Value<int>();
                if(resultCode == 0){                   
                     if(onResponse != null)
                        onResponse.Invoke(true);
                }
                else{
                     if(onResponse != null)
                        onResponse.Invoke(false);
                }
            }catch (Exception ex){
                if(onResponse != null)
                    onResponse.Invoke(false);
            }
            
        }));
    
    }


    /**
     * This function take a picture.
     * Request ex: 
     * {"method": "actTakePicture",
     * "params": [],
     * "id": 1,
     * "version": "1.0"
     * }
     * 
     */

    public void actTakePicture()
    {
        // There is no callback; the first result element is only written to the log, and nothing
        // returns to the caller.
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "actTakePicture";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(),1, jsonResult =>
        {
            //il risultato che ritorna dà l'url dove si trova l'immagine
            Debug.Log("Url Image: " + jsonResult["result"][0].ToString());
        }));
    }

    /**
     * "method": "awaitTakePicture",
        "params": [],
        "id": 1,
        "version": "1.0"
     */
    public void awaitTakePicture()
    {
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "awaitTakePicture";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        // The reply is discarded.
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            
        }));
    }

    /**
     * This function take a video.
     * Request ex: 
     * "method": "startMovieRec",
     * "params": [],
     * "id": 1,
     * "version": "1.0"
     * }
     * 
     */

    public void startMovieRec()
    {
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "startMovieRec";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        // This log line is written for any reply, including the -1 failure marker; stopMovieRec
        // behaves the same way.
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            Debug.Log("Video recing...");
        }));
    }

    /**
     * This function need setShootMode with "interval-still" option in order to work.
     * This function take a series of camera; "intervalTimeSec contains the time between the
     * sequence of photo
     * request example :
     * { "method": "startIntervalStillRec",
     *   "params": [],
     *   "id": 1,
     *  "version": "1.0"
     *  }
     * 
     */
    public void startIntervalStill(Action<bool> response)
    {
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "startIntervalStillRec";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        // Success needs result[0] to read "0" once quotes are stripped. A reply with result [0]
        // gives true, and any other code gives false.
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(),1, jsonResult =>
        {
            Debug.Log(jsonResult);
            if (JsonRPCUtility.replaceResult(jsonResult["result"][0].ToString()).Equals("0"))
            { 
                Debug.Log(jsonResult);
                if (response != null)
                    response.Invoke(true);
            }
            else
            {
                if (response != null)
                    response.Invoke(false);
            }

        }));
    }


   
    public void setIntervalTime(string interval, Action<bool> onResponse, Action<string> onCameraRawResponse){
        JSONNode param = new JSONClass();
        // Params becomes [{"intervalTimeSec": interval}], with the interval sent as the given
        // string, not a number.
        param["intervalTimeSec"] = interval;
        JSONNode request = new JSONClass();
        request["id"].AsInt = 1;
        request["method"] = "setIntervalTime";
        request["params"][0] = param;
        request["version"] = "1.0";
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, request.ToString(), 1, jsonResult =>
        {  
            try
            {
                JObject json = JObject.Parse(jsonResult.ToString());
                JArray result = json.GetValue("result").Value<JArray>();
                // Unlike in setShootMode, the raw text is passed only after parsing succeeds, and
                // it is Newtonsoft's formatting of the reply.
                if(onCameraRawResponse != null)
                    onCameraRawResponse.Invoke(json.ToString());
                // Success here means an empty result array or a result code of 0.
                if(result.Count == 0 || result[0].Value<int>() == 0)
                {
                     if(onResponse != null)
                        onResponse.Invoke(true);
                }
                else
                {
                    if(onResponse != null)
                        onResponse.Invoke(false);
                }
            }catch (Exception ex){
                if(onResponse != null)
                    onResponse.Invoke(false);
            }
        }));
    }

    /**
     * {"method": "stopIntervalStillRec",
        "params": [],
        "id": 1,
        "version": "1.0"
        }
     */

    public void stoptIntervalStill(Action<bool> onResponse){
         JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "stopIntervalStillRec";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(),1, jsonResult =>
        {
             try
            {
                JObject json = JObject.Parse(jsonResult.ToString());
                JArray result = json.GetValue("result").Value<JArray>();
                // True only when result[0] is 0; other codes and any exception report false.
                int resultCode = result[0].Value<int>();
                if(resultCode == 0){                   
                     if(onResponse != null)
                        onResponse.Invoke(true);
                }
                else{
                     if(onResponse != null)
                        onResponse.Invoke(false);
                }
            }catch (Exception ex){
                if(onResponse != null)
                    onResponse.Invoke(false);
            }
            
        }));
    
    }


    /**
   * This function stop the video recording
   * Request ex:
   * {"method": "stopMovieRec",
   * "params": [],
   * "id": 1,
   * "version": "1.0"
   * }
   */
    public void stopMovieRec()
    {
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "stopMovieRec";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            Debug.Log("Video Stopped...");
        }));
    } 




    /**
   * 
   * Function that allows you to get the status of the various parameters of the camera that may have changed
   * and proposes them in a response.
   * Request ex :
   * { "method": "getEvent",
   * "params": [false],
   * "id": 1,
   * "version": "1.0"
   * }
   */

    public string getCameraStatus(bool pool, Action<Dictionary<string, string>> onResponse, Action<string> onError){
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] ="getEvent";
        jsonRequest["params"][0].AsBool = pool;
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, servicecamera_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            Debug.Log(jsonResult);
        }));

        // Returns the request text at once, not the camera status; the reply is only written to
        // the log when it arrives.
        return jsonRequest.ToString();
    }

    /// <summary>
    /// Shared by both listing methods. It puts param as the single element of params and uses
    /// version "1.3" instead of the "1.0" used elsewhere, then returns the text for cameraHttpPost.
    /// </summary>
    static string getContentList(JSONNode param) {
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "getContentList";
        jsonRequest["params"][0] = param;      
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.3";

       return jsonRequest.ToString();
    }

    /// <summary>
    /// Lists dates in ascending order from memoryCard1 through serviceAv. The callback receives
    /// result[0], the array of date entries shaped like the response example after this method, as
    /// JSON text.
    /// </summary>
    public void getContentDateList(Action<string> jsonResultList) {
        string jsonRequest = null;
       
            JSONNode param = new JSONClass();
            param["sort"] = "ascending";
            param["view"] = "date";
            param["uri"] = "storage:memoryCard1";
       
        jsonRequest = getContentList(param);
       

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, serviceav_name, jsonRequest, 1, jsonResult => {

                Debug.Log("===> " + jsonResult.ToString());
            JSONArray result = jsonResult["result"][0].AsArray;
            Debug.Log("Array di result"+ result.ToString());           
            // jsonResultList must not be null. It gets text, which ItemDateList parses again into
            // a JSON array.
            jsonResultList.Invoke(result.ToString());
        
        }));

    }


    //response
    /*
     * "result": [[{
      "date": "2015-02-03",
      "uri": "storage:memoryCard1?path=/DCIM/200MSDCF&view=date",
      "stillCount": 5,
      "movieCount": 3,
      "movie_xavcsSCount": 0
    }]]
     */

    public void getcontentListOfDay(string uri) {
        string jsonRequest = null;
       
            // The uri is a date entry's uri from getContentDateList. Still images and both movie
            // kinds are requested for that day.
            JSONArray types = new JSONArray();
            types.Add("still");
            types.Add("movie");
            types.Add("movie_xavcs");
            JSONNode param = new JSONClass();
            param["sort"] = "ascending";
            param["view"] = "date";
            param["type"] = types;
            param["uri"] = uri;
        
        jsonRequest = getContentList(param);

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, serviceav_name, jsonRequest, 1, jsonResult => {
            JSONArray result = jsonResult["result"][0].AsArray;
            Debug.Log("Array di result thumbNails" + jsonRequest);
            List<Photothumbnails> itemList = new List<Photothumbnails>();
            // Each entry supplies, in this order, its thumbnail url, the url of its first
            // original, its contentKind and its uri for Photothumbnails.
            for (int i = 0; i < result.Count; i++)
                itemList.Add(new Photothumbnails(result[i]["content"]["thumbnailUrl"], result[i]["content"]["original"][0]["url"], result[i]["contentKind"], result[i]["uri"]));
            // The grid is looked up again on every reply. GetComponentInChildren skips inactive
            // objects, so the grid must be active when the reply arrives.
            GetComponentInChildren<ItemGrid>().populateGridThumbnail(itemList);
        }));
       

    }


    /// <summary>
    /// Asks serviceAv for simple streaming of uri and hands the result array to the callback, which
    /// must not be null.
    /// </summary>
    public void setStreamingContent(string uri, Action<JSONArray> result) {
        JSONNode param = new JSONClass();
        param["remotePlayType"] = "simpleStreaming";
        param["uri"] = uri;
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "setStreamingContent";
        jsonRequest["params"][0] = param;
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, serviceav_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            result.Invoke(jsonResult["result"].AsArray);
        }));
    }

    public void startStreaming() {
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "startStreaming";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        // Both startStreaming and stopStreaming only log a line, whatever the reply says.
        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, serviceav_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            Debug.Log("Start Streaming Video...");
        }));
    }

    public void stopStreaming() {
        JSONNode jsonRequest = new JSONClass();
        jsonRequest["method"] = "stopStreaming";
        jsonRequest["params"] = new JSONArray();
        jsonRequest["id"].AsInt = 1;
        jsonRequest["version"] = "1.0";

        StartCoroutine(CameraHttpClient.cameraHttpPost(actionCamera_url, serviceav_name, jsonRequest.ToString(), 1, jsonResult =>
        {
            Debug.Log("Stop Streaming Video...");
        }));
    }

}
