using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Ixvavo.Core.Helpers.Network
{
    /// <summary>
    /// Coroutines for the cloud's REST calls (run them with StartCoroutine). Each calls onStart,
    /// then onProgress while the request runs, then onSuccess or onError once.
    /// </summary>
    public class HTTPRESTHelper
    {
        /// <summary>
        /// A file part of a multipart POST.
        /// </summary>
        public class BINARY_POST_DATA_T
        {
            public string filename;
            public byte[] bytes;

            public BINARY_POST_DATA_T() { }
        }

        /// <summary>
        /// POST of simpleData as form fields and binaryData (may be null) as file parts; the
        /// response body goes to onSuccess.
        /// </summary>
        public static IEnumerator httpRestCall_POST_downloadText(string url, Dictionary<string, string> simpleData,
            Dictionary<string, BINARY_POST_DATA_T> binaryData, Action<string> onStart, Action<string> onProgress,
            Action<string> onSuccess, Action<string> onError)
        {
            WWWForm form = new WWWForm();
            if (simpleData != null)
            {
                foreach (KeyValuePair<string, string> field in simpleData)
                    form.AddField(field.Key, field.Value);
            }
            if (binaryData != null)
            {
                foreach (KeyValuePair<string, BINARY_POST_DATA_T> part in binaryData)
                    form.AddBinaryData(part.Key, part.Value.bytes, part.Value.filename);
            }

            using (UnityWebRequest request = UnityWebRequest.Post(url, form))
            {
                yield return sendRequest(request, url, onStart, onProgress);
                if (isFailed(request))
                {
                    if (onError != null) onError(getError(request, url));
                }
                else if (onSuccess != null)
                {
                    onSuccess(request.downloadHandler.text);
                }
            }
        }

        /// <summary>
        /// GET of an image; onSuccess gets a new Texture2D, which the caller destroys.
        /// </summary>
        public static IEnumerator httpRestCall_GET_downloadImage(string url, Action<string> onStart, Action<string> onProgress,
            Action<Texture2D> onSuccess, Action<string> onError)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return sendRequest(request, url, onStart, onProgress);
                if (isFailed(request))
                {
                    if (onError != null) onError(getError(request, url));
                    yield break;
                }
                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(request.downloadHandler.data))
                {
                    UnityEngine.Object.Destroy(texture);
                    if (onError != null) onError("CANNOT DECODE THE IMAGE: " + url);
                }
                else if (onSuccess != null)
                {
                    onSuccess(texture);
                }
            }
        }

        /// <summary>
        /// GET of the raw body.
        /// </summary>
        public static IEnumerator httpRestCall_GET_downloadBytes(string url, Action<string> onStart, Action<string> onProgress,
            Action<byte[]> onSuccess, Action<string> onError)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return sendRequest(request, url, onStart, onProgress);
                if (isFailed(request))
                {
                    if (onError != null) onError(getError(request, url));
                }
                else if (onSuccess != null)
                {
                    onSuccess(request.downloadHandler.data);
                }
            }
        }

        /// <summary>
        /// Sends the request and reports the download percentage each time it changes.
        /// </summary>
        private static IEnumerator sendRequest(UnityWebRequest request, string url, Action<string> onStart, Action<string> onProgress)
        {
            if (onStart != null) onStart(url);
            AsyncOperation operation = request.SendWebRequest();
            int lastPercentage = -1;
            while (!operation.isDone)
            {
                int percentage = (int)(request.downloadProgress * 100);
                if (percentage != lastPercentage && onProgress != null) onProgress(percentage + "%");
                lastPercentage = percentage;
                yield return null;
            }
            if (lastPercentage != 100 && onProgress != null) onProgress("100%");
        }

        private static bool isFailed(UnityWebRequest request)
        {
            return request.isNetworkError || request.isHttpError;
        }

        private static string getError(UnityWebRequest request, string url)
        {
            return request.error + " (" + url + ")";
        }
    }
}
