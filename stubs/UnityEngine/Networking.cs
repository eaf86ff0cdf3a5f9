// Stands in for the Unity engine: HTTP (UnityWebRequest, WWWForm, the obsolete WWW, AsyncOperation) over .NET's HttpClient, off the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Func<bool> done = () => true;
        internal Func<float> prog = () => 1f;
        public bool isDone => done();
        public float progress => prog();
    }

    // One HTTP exchange, run on a worker thread; the fields are read once isDone is true.
    internal sealed class HttpTransfer
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };

        volatile bool done;
        public bool isDone => done;
        public volatile float uploadProgress, downloadProgress;
        public long responseCode;
        public string statusLine;     // e.g. "404 Not Found"
        public string networkError;   // transport failure or timeout
        public byte[] data;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        // make builds the request on the worker, so a malformed URL ends as an error, not an exception.
        public void Start(Func<HttpRequestMessage> make, int timeoutSeconds)
        {
            if (timeoutSeconds > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
            Task.Run(async () =>
            {
                try
                {
                    using (var request = make())
                    using (var resp = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                    {
                        // In this stub upload progress jumps straight to 1 once the response
                        // headers arrive, while Unity reports fractional upload progress as the
                        // request body is sent.
                        uploadProgress = 1f;
                        responseCode = (long)resp.StatusCode;
                        statusLine = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        long? length = resp.Content.Headers.ContentLength;
                        using (var s = await resp.Content.ReadAsStreamAsync(cancel.Token))
                        using (var ms = new MemoryStream())
                        {
                            var buf = new byte[16384];
                            int n;
                            while ((n = await s.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0)
                            {
                                ms.Write(buf, 0, n);
                                if (length > 0) downloadProgress = Math.Min(1f, (float)ms.Length / length.Value);
                            }
                            data = ms.ToArray();
                        }
                    }
                }
                catch (OperationCanceledException) { networkError = aborted ? "Request aborted" : "Request timeout"; }
                catch (HttpRequestException) { networkError = "Cannot connect to destination host"; }
                catch (UriFormatException) { networkError = "Malformed URL"; }
                catch (Exception e) { networkError = e.Message; }
                uploadProgress = 1f;
                downloadProgress = 1f;
                done = true;
            });
        }

        volatile bool aborted;
        public void Abort() { aborted = true; cancel.Cancel(); }
    }

    [Obsolete("Use UnityWebRequest, a fully featured replacement which is more efficient and has additional features")]
    public class WWW : IDisposable
    {
        readonly HttpTransfer transfer = new HttpTransfer();
        public string url { get; }

        public WWW(string url)
        {
            this.url = url;
            transfer.Start(() => new HttpRequestMessage(HttpMethod.Get, url), 0);
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            transfer.Start(() =>
            {
                var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData ?? new byte[0]) };
                if (headers != null)
                    foreach (var h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                return req;
            }, 0);
        }

        public bool isDone => transfer.isDone;
        public float progress => transfer.downloadProgress;

        public string error => !transfer.isDone ? null
            : transfer.networkError ?? (transfer.responseCode >= 400 ? transfer.statusLine : null);

        public byte[] bytes => transfer.isDone ? transfer.data ?? new byte[0] : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);

        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (texture == null || !texture.LoadImage(bytes)) Debug.LogError("WWW: the data is not a JPG or PNG image: " + url);
        }

        public void Dispose() { if (!transfer.isDone) transfer.Abort(); }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal Func<byte[]> source;
        public byte[] data => source();
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class WWWForm
    {
        readonly List<(string name, string value)> fields = new List<(string, string)>();
        readonly List<(string name, byte[] data, string file, string mime)> files = new List<(string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) =>
            files.Add((fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

        // Multipart when a file is present, urlencoded otherwise (as Unity).
        internal HttpContent ToContent()
        {
            if (files.Count == 0) return new FormUrlEncodedContent(fields.ConvertAll(f => new KeyValuePair<string, string>(f.name, f.value)));
            var mp = new MultipartFormDataContent();
            foreach (var f in fields) mp.Add(new StringContent(f.value, Encoding.UTF8), f.name);
            foreach (var f in files)
            {
                var part = new ByteArrayContent(f.data);
                part.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(f.mime);
                mp.Add(part, f.name, f.file);
            }
            return mp;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        HttpTransfer transfer;
        HttpContent content;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            // This stub always attaches a DownloadHandler, even through this constructor, whereas
            // in Unity the (url, method) constructor leaves downloadHandler null and only helpers
            // such as Get and Post attach a buffer handler.
            downloadHandler = new DownloadHandler { source = () => transfer != null && transfer.isDone ? transfer.data : null };
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, "POST") { content = formData?.ToContent() };

        /// <summary>
        /// This stub stores the header even after SendWebRequest has been called, unlike Unity,
        /// which throws InvalidOperationException in that case.
        /// </summary>
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be altered");
            var t = transfer = new HttpTransfer();
            t.Start(() =>
            {
                var req = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
                foreach (var h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                return req;
            }, timeout);
            return new UnityWebRequestAsyncOperation { webRequest = this, done = () => t.isDone, prog = () => t.downloadProgress };
        }

        public bool isDone => transfer != null && transfer.isDone;
        public bool isNetworkError => isDone && transfer.networkError != null;
        public bool isHttpError => isDone && transfer.networkError == null && transfer.responseCode >= 400;
        public long responseCode => isDone ? transfer.responseCode : 0;
        public float uploadProgress => transfer == null ? 0f : transfer.uploadProgress;
        public float downloadProgress => transfer == null ? 0f : transfer.downloadProgress;
        public ulong downloadedBytes => (ulong)(downloadHandler.data?.Length ?? 0);

        public string error => !isDone ? null : transfer.networkError
            ?? (transfer.responseCode >= 400 ? "HTTP/1.1 " + transfer.statusLine : null);

        public void Abort() => transfer?.Abort();

        public void Dispose()
        {
            if (transfer != null && !transfer.isDone) transfer.Abort();
        }
    }
}
