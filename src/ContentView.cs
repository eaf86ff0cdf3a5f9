/*
 * Shows camera content in a panel: a photo is downloaded with a 10-second limit and shown as a
 * sprite, while any other file type has the parent API component resolve the uri to a playback
 * URL, which is then streamed through the panel's WebStream. The isPlayMovie flag, set by each
 * viewContent call, picks what the close button does: stop the video and streaming, or hide the
 * panel and restore the default sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.Collections;

public class ContentView : MonoBehaviour {

    public GameObject viewPanel;
    
    public Image surfaceView;
    public Button btnClose;

    public Sprite defaultSprite;

    private Sprite photoSprite;
    private bool loop;
    private bool isPlayMovie;

    // Use this for initialization
    void Start () {
        // Closing depends on the last viewContent call, since setActionButton reads isPlayMovie.
        btnClose.onClick.AddListener(() => {
            setActionButton();
            });
    }

    public void viewContent(string urlContent, bool visibility, string typeFile, string uri)
    {
        viewPanel.SetActive(true);

        // Any typeFile other than "Photo" is treated as a movie.
        if (typeFile.Equals("Photo"))
        {
            StartCoroutine(renderingImage(urlContent));
            // This is set at once, while the download keeps running in the coroutine.
            isPlayMovie = false;
        }
        else
        {
            GetComponentInParent<SonyCameraAPICall>().setStreamingContent(uri, (SimpleJSON.JSONArray result) => {

                // Only the first result element is read, and its playbackUrl is streamed with
                // looping on.
                SimpleJSON.JSONNode res = result[0];

                Debug.Log("DA Content view :" + JsonRPCUtility.replaceResult(res["playbackUrl"].ToString()) );
                startStreaming(JsonRPCUtility.replaceResult(res["playbackUrl"].ToString()),true);

                
            });
        }

    }

    IEnumerator renderingImage(string url)
    {
        Debug.Log("UrlImage :" + url);
        WWW www = new WWW(url);
              
        // Polls once per frame; after 10 seconds the loop exits and the unfinished request is
        // handled as a failure below.
        float elapsedTime = 0f;
        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            if (elapsedTime >= 10f)
                break;

            yield return null;
        }

        if (!www.isDone || !string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Load Failed");
            www.Dispose();
            yield break;
        }


        // The 2x2 size is replaced by the image's own size when it loads.
        Texture2D texTmp = new Texture2D(2, 2);
        www.LoadImageIntoTexture(texTmp);
        www.Dispose();

        // The photo viewed before is destroyed with its texture.
        if (photoSprite != null)
        {
            Destroy(photoSprite.texture);
            Destroy(photoSprite);
        }
        // Vector2.zero puts the pivot at the bottom-left corner.
        photoSprite = Sprite.Create(texTmp, new Rect(0, 0, texTmp.width, texTmp.height), Vector2.zero);
        surfaceView.sprite = photoSprite;
        

    }
    private void startStreaming(string playBackUrl, bool loop)
    {

        GetComponentInParent<SonyCameraAPICall>().startStreaming();
        viewPanel.GetComponent<WebStream>().GetVideo(playBackUrl, loop);
        isPlayMovie = true;
    }
    
    private void stopStreaming()
    {
        GetComponentInParent<SonyCameraAPICall>().stopStreaming();
        // Hiding happens here on the movie path, so setActionButton does not hide the panel again.
        viewPanel.SetActive(false);
    }

    private void setActionButton()
    {
        if (isPlayMovie)
        {
            viewPanel.GetComponent<WebStream>().stopVideo();
            stopStreaming();
        }
        else
        {
            viewPanel.SetActive(false);

            // The previous photo sprite stays alive until the next photo load destroys it.
            surfaceView.sprite = defaultSprite;
        }
        
    }

  }
