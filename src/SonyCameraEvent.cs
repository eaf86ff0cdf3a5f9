/*
 * OnEnable sets finishCoroutine to true on the first enable; later enables leave it unchanged, and
 * Start and Update do nothing.
 */
using UnityEngine;
using SimpleJSON;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SonyCameraEvent : MonoBehaviour
{
    JSONNode jsonResult;

    bool finishCoroutine;
    bool lastActicationPanel;

    void Start()
    {
    }

    private void Update()
    {
    }
    void OnEnable()
    {
        if (!finishCoroutine)
        {
            finishCoroutine = true;
        }
    }
}
