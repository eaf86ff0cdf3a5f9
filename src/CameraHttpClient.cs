/*
 * Sends one JSON-RPC request to the camera as an HTTP POST inside a Unity coroutine and hands the
 * parsed reply to a callback. Callers start the returned enumerator with StartCoroutine. The
 * callback runs once: with the camera's reply after an extra wait, or at once with a node whose
 * result is -1 when the request fails.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using SimpleJSON;
using System.Collections;

/**
  * This is the http client used by the sony camera to comunicate with the camera, 
  * it support only get and post request.
  * @see http://www.w3schools.com/tags/ref_httpmethods.asp
  * @see http://www.w3schools.com/tags/ref_urlencode.asp
  * @see https://msdn.microsoft.com/en-us/library/system.net.httpwebrequest(v=vs.110).aspx
  * @see https://msdn.microsoft.com/en-us/library/system.net.httpwebrequest(v=vs.110).aspx#Anchor_5
  * @see https://developer.sony.com/cameras/camera-control-api-reference/
  */

public class CameraHttpClient : MonoBehaviour
{
    private static readonly int DEFAULT_CONNECTION_TIMEOUT = 10000; //miliseconds
    private static readonly int DEFAULT_READ_TIMEOUT = 10000; //miliseconds


    /// <summary>
    /// The time argument is a delay in seconds added after a successful reply, and callers pass 1
    /// or 2. For example, a url ending in /sony/ plus service "camera" posts to a path ending in
    /// /sony/camera.
    /// </summary>
    public static IEnumerator cameraHttpPost(string url, string service, string postData,int time ,Action<JSONNode> outputJson)
    {
        

        Debug.Log("URL: " + url);
        Debug.Log("SERVICE: " + service);
        Debug.Log("POST: " + postData);
        Debug.Log("TIME: " + time);
        Debug.Log("Post Data: " + postData);
        string cameraUrlRequest = url + service;
        Dictionary<string, string> header = new Dictionary<string, string> ();
        header.Add("Content-Type", "application/json");

        // Characters outside ASCII are sent as '?'.
        byte[] postBytes = Encoding.ASCII.GetBytes(postData.ToCharArray());
        WWW myWww = new WWW(cameraUrlRequest, postBytes, header);
       
        while (!myWww.isDone)
        {
            yield return null;
        }

        // Callers detect this failure by reading "-1" from result once
        // JsonRPCUtility.replaceResult has stripped any quotes.
        if (!myWww.isDone || !string.IsNullOrEmpty(myWww.error))
        {

            JSONNode json = JSON.Parse("{result:-1}");

            outputJson.Invoke(json);
            Debug.Log("Error--> " + myWww.error);
            
        }
        else
        {
             
            
            yield return new WaitForSeconds(time);
            Debug.Log("Success");
            JSONNode json = JSON.Parse(myWww.text);

            outputJson.Invoke(json);
               
        }
        myWww.Dispose();

    }

   

 
}
