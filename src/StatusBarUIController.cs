/*
 * Shows a status message in a bar that slides into place, stays for stayVisibleSeconds and then
 * slides away. Setting StatusString makes the children visible, stops any running slide and starts
 * fadeIn, which chains fadeOut when it arrives. setStatusStringWithoutFadeOut leaves the bar in
 * place instead. Slide speed is derived from the bar height and fadeDurationSeconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Ixvavo.Core.Helpers.Misc;

public class StatusBarUIController : MonoBehaviour {

    [Range(0.1f,1f)]
    public float fadeDurationSeconds = 0.5f;

    [Range(2f,20f)]
    public float stayVisibleSeconds = 5f;

    float pixelsPerSecond;

    bool faidingIN = false;
    RectTransform mRectTransform;

    /// <summary>
    /// Read in Start. The slides move between initialYPosition (shown) and a y equal to height
    /// (slid out).
    /// </summary>
    float height, initialYPosition;
    Text statusBarText;

    public string StatusString
    {
        get
        {
            return statusBarText.text;
        }
        set
        {
            setStatusBarVisible(true);
            statusBarText.text = value;
            StopAllCoroutines();
            StartCoroutine(fadeIn());
        }
    }
    
    void Awake()
    {
        statusBarText = GetComponentInChildren<Text>();
        setStatusBarVisible(false);
    }

	// Use this for initialization
	void Start ()
    {
        mRectTransform = GetComponent<RectTransform>();
        height = mRectTransform.rect.height;
        initialYPosition = mRectTransform.anchoredPosition.y;
    }

    public IEnumerator fadeOut()
    {
        yield return new WaitForSeconds(stayVisibleSeconds);

        Vector2 lastPosition = mRectTransform.anchoredPosition;
        // Speed is rounded up to whole pixels per second. Example: height 60 and
        // fadeDurationSeconds 0.5 give 120 px/s, so 60 px take half a second, moving 2 px per
        // frame at 60 fps.
        pixelsPerSecond = (float) Math.Ceiling(height/fadeDurationSeconds);

        // lastPosition is read before the move, so the loop runs one more frame after the bar
        // reaches the end.
        while (lastPosition.y < height)
        {
            lastPosition = mRectTransform.anchoredPosition;

            float fadeQuantity = pixelsPerSecond * Time.deltaTime;

            float newYPosition =  lastPosition.y + fadeQuantity;

            // The clamp stops the bar exactly at the end instead of overshooting by the last
            // frame's step.
            if(newYPosition > height) newYPosition = height;

            mRectTransform.anchoredPosition = new Vector2(lastPosition.x, newYPosition);

            yield return null;
        }
    }

    public IEnumerator fadeIn()
    {
        Vector2 lastPosition = mRectTransform.anchoredPosition;
        pixelsPerSecond = (float) Math.Ceiling(height/fadeDurationSeconds);

        while(lastPosition.y > initialYPosition)
        {
            lastPosition = mRectTransform.anchoredPosition;

            float fadeQuantity = pixelsPerSecond * Time.deltaTime;

            float newYPosition =  lastPosition.y - fadeQuantity;

            if(newYPosition < initialYPosition) newYPosition = initialYPosition;

            mRectTransform.anchoredPosition = new Vector2(lastPosition.x, newYPosition);

            yield return null;
        }
        
        // Only a finished slide-in starts the stay timer, and each new message restarts that
        // timer.
        StartCoroutine(fadeOut());
        
    }

 

    /// <summary>
    /// Stopping right after the setter cancels the slide in after its first step, so the bar is put
    /// at rest at once; no slide out follows and the text stays until the next set.
    /// </summary>
    public void setStatusStringWithoutFadeOut(string status)
    {
        StatusString = status;
        StopAllCoroutines();
        mRectTransform.anchoredPosition = new Vector2(mRectTransform.anchoredPosition.x, initialYPosition);
    }

    /// <summary>
    /// Only the children are toggled, so this object stays active and can keep running its
    /// coroutines.
    /// </summary>
    void setStatusBarVisible(bool visible)
    {
        foreach(Transform child in transform)
        {
            child.gameObject.SetActive(visible);
        }
    }

}
