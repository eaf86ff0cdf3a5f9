// Stand-in for the Sony action camera: JSON-RPC over HTTP POST at /sony/camera and /sony/serviceAv, the MJPEG live view, its stills and movies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StbImageWriteSharp;

namespace Hosts
{
    public static class CameraHost
    {
        class Item
        {
            public int Id; public string Kind; public DateTime Time;
            public string Name => (Kind == "still" ? "DSC" : "MAH") + Id.ToString("00000") + (Kind == "still" ? ".JPG" : ".MP4");
            public string Uri => (Kind == "still" ? "image" : "video") + ":content?contentId=" + Id;
        }

        static readonly List<Item> items = new List<Item>();
        static readonly object gate = new object();
        static string baseUrl, shootMode = "still", function = "Remote Shooting";
        static int intervalSec = 5, stallSec;
        static bool intervalRec, movieRec, odd, zero;
        static DateTime nextShot, movieStart;
        static readonly string[] camApi = ("startLiveview stopLiveview setCurrentTime getMethodTypes setShootMode getCameraFunction setCameraFunction actTakePicture "
            + "awaitTakePicture startMovieRec stopMovieRec startIntervalStillRec stopIntervalStillRec setIntervalTime getEvent").Split(' ');

        public static int Run(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            int port = 8081;
            bool seed = false;
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--seed") seed = true;
                else if (args[i] == "--odd") odd = true;
                else if (args[i] == "--zero") zero = true;
                else if (args[i] == "--stall" && i + 1 < args.Length) stallSec = int.Parse(args[++i]);
                else { Console.Error.WriteLine("usage: camera [--port N] [--seed] [--odd] [--zero] [--stall S]"); return 2; }
            baseUrl = "http://127.0.0.1:" + port;
            if (seed)
            {
                var y = DateTime.Now.Date.AddDays(-1).AddHours(10);
                Add("still", y); Add("still", y.AddMinutes(1)); Add("movie", y.AddMinutes(2));
            }
            var http = new HttpListener();
            http.Prefixes.Add(baseUrl + "/");
            http.Start();
            Console.WriteLine($"camera: {baseUrl}/sony/camera and {baseUrl}/sony/serviceAv, live view {baseUrl}/liveview/liveviewstream");
            new Thread(() => { for (; ; Thread.Sleep(100)) lock (gate) if (intervalRec && DateTime.Now >= nextShot)
                { nextShot = nextShot.AddSeconds(intervalSec); Console.WriteLine("camera: interval still " + Add("still", DateTime.Now).Name); } }) { IsBackground = true }.Start();
            while (true)
            {
                var ctx = http.GetContext();
                new Thread(() => Serve(ctx)) { IsBackground = true }.Start();
            }
        }

        static Item Add(string kind, DateTime t)
        {
            var it = new Item { Id = items.Count + 1, Kind = kind, Time = t };
            items.Add(it);
            return it;
        }

        static void Serve(HttpListenerContext ctx)
        {
            var res = ctx.Response;
            string path = ctx.Request.Url.AbsolutePath;
            try
            {
                if (ctx.Request.HttpMethod == "POST" && path.StartsWith("/sony/"))
                    Reply(res, "application/json", Encoding.UTF8.GetBytes(Rpc(path.Substring(6), new StreamReader(ctx.Request.InputStream).ReadToEnd())));
                else if (path == "/liveview/liveviewstream") Stream(res, null);
                else
                {
                    Item it;
                    lock (gate) it = items.FirstOrDefault(x => path == "/contents/" + x.Name || path == "/thumb/" + x.Name || path == "/playback/" + x.Id);
                    Console.WriteLine($"camera: GET {path}" + (it == null ? " -> 404" : ""));
                    if (it == null) { res.StatusCode = 404; res.Close(); }
                    else if (path.StartsWith("/playback/")) Stream(res, it);
                    else if (path.StartsWith("/thumb/")) Reply(res, "image/jpeg", Jpeg(160, 120, Colour(it.Id), -1));
                    else Reply(res, "image/jpeg", Jpeg(640, 480, Colour(it.Id), -1));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"camera: {path}: {e.Message}");
                try { res.Abort(); } catch (Exception) { }
            }
        }

        static void Reply(HttpListenerResponse res, string type, byte[] body)
        {
            res.ContentType = type;
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
            res.Close();
        }

        static string Rpc(string service, string body)
        {
            JObject req;
            try { req = JObject.Parse(body); }
            catch (JsonException) { Console.WriteLine("camera: bad request " + body); return "{\"id\":1,\"error\":[5,\"Illegal Request\"]}"; }
            string m = (string)req["method"];
            var p = req["params"] as JArray ?? new JArray();
            JToken result = null;
            JArray error = null;
            JArray Err(int code, string msg) => error = new JArray(code, msg);
            lock (gate)
            {
                if (service == "camera")
                    switch (m)
                    {
                        case "startLiveview": result = new JArray(baseUrl + "/liveview/liveviewstream"); break;
                        case "stopLiveview":
                        case "setCurrentTime": result = new JArray(0); break;
                        case "startMovieRec": movieRec = true; movieStart = DateTime.Now; result = new JArray(0); break;
                        case "stopMovieRec":
                            if (movieRec) Console.WriteLine("camera: movie " + Add("movie", movieStart).Name);
                            movieRec = false; result = new JArray(0); break;
                        case "getMethodTypes": result = new JArray(camApi.Select(x => new JArray(x, new JArray(), new JArray(), "1.0"))); break;
                        case "setShootMode":
                            string mode = (string)p.FirstOrDefault();
                            if (!new[] { "still", "movie", "intervalstill" }.Contains(mode)) Err(3, "Illegal Argument");
                            else if (intervalRec || movieRec) Err(1, "Not Available Now");
                            else { shootMode = mode; result = new JArray(0); }
                            break;
                        case "getCameraFunction": result = new JArray(function); break;
                        case "setCameraFunction":
                            string fn = (string)p.FirstOrDefault();
                            if (fn != "Remote Shooting" && fn != "Contents Transfer") Err(3, "Illegal Argument");
                            else { function = fn; result = new JArray(0); }
                            break;
                        case "actTakePicture": result = new JArray((object)new JArray(baseUrl + "/contents/" + Add("still", DateTime.Now).Name)); break;
                        case "awaitTakePicture": result = new JArray((object)new JArray(items.Where(x => x.Kind == "still").Select(x => baseUrl + "/contents/" + x.Name).TakeLast(1))); break;
                        case "setIntervalTime":
                            if (p.FirstOrDefault() is JObject o && int.TryParse((string)o["intervalTimeSec"], out int sec) && sec > 0) { intervalSec = sec; result = zero ? new JArray(0) : new JArray(); }
                            else Err(3, "Illegal Argument");
                            break;
                        case "startIntervalStillRec":
                            if (shootMode != "intervalstill") Err(1, "Not Available Now");
                            else { intervalRec = true; nextShot = DateTime.Now; result = new JArray(0); }
                            break;
                        case "stopIntervalStillRec": intervalRec = false; result = new JArray(0); break;
                        case "getEvent":
                            result = JArray.Parse($"[{{'type':'cameraStatus','cameraStatus':'{(intervalRec ? "IntervalRecording" : movieRec ? "MovieRecording" : "IDLE")}'}},"
                                + $"{{'type':'shootMode','currentShootMode':'{shootMode}'}},{{'type':'intervalTime','intervalTimeSec':'{intervalSec}'}}]"); break;
                        default: Err(12, "No Such Method"); break;
                    }
                else if (service == "serviceAv")
                    switch (m)
                    {
                        case "getContentList":
                            var q = p.FirstOrDefault() as JObject ?? new JObject();
                            string uri = (string)q["uri"] ?? "";
                            var kinds = (q["type"] as JArray)?.Select(x => (string)x).ToList();
                            IEnumerable<Item> sel = items.Where(x => kinds == null || kinds.Contains(x.Kind)).OrderBy(x => x.Time);
                            if ((string)q["sort"] == "descending") sel = sel.Reverse();
                            int at = uri.IndexOf("path=");
                            if (at < 0)
                                result = new JArray((object)new JArray(sel.GroupBy(x => x.Time.ToString("yyyy-MM-dd")).Select(g => new JObject
                                {
                                    ["date"] = g.Key, ["uri"] = "storage:memoryCard1?path=" + g.Key + "&view=date",
                                    ["stillCount"] = g.Count(x => x.Kind == "still"), ["movieCount"] = g.Count(x => x.Kind == "movie"), ["movie_xavcsSCount"] = 0
                                })));
                            else
                            {
                                string day = uri.Substring(at + 5).Split('&')[0];
                                result = new JArray((object)new JArray(sel.Where(x => x.Time.ToString("yyyy-MM-dd") == day).Select(ItemJson)));
                            }
                            break;
                        case "setStreamingContent":
                            string cu = (string)(p.FirstOrDefault() as JObject)?["uri"];
                            var it = items.FirstOrDefault(x => x.Uri == cu);
                            if (it == null) Err(3, "Illegal Argument");
                            else result = new JArray(new JObject { ["playbackUrl"] = baseUrl + "/playback/" + it.Id });
                            break;
                        case "startStreaming":
                        case "stopStreaming": result = new JArray(); break;
                        default: Err(12, "No Such Method"); break;
                    }
                else Err(404, "No Such Service");
            }
            var reply = new JObject { ["id"] = req["id"] ?? 1 };
            if (error != null) reply["error"] = error; else reply["result"] = result;
            string text = reply.ToString(Formatting.None);
            Console.WriteLine($"camera: {service}.{m} {p.ToString(Formatting.None)} -> {text}");
            return text;
        }

        static JObject ItemJson(Item it)
        {
            string file = baseUrl + "/contents/" + it.Name, thumb = baseUrl + "/thumb/" + it.Name;
            var original = new JObject { ["fileName"] = it.Name, ["url"] = file, ["stillObject"] = it.Kind == "still" ? "jpeg" : null };
            return new JObject
            {
                ["uri"] = it.Uri, ["title"] = it.Name, ["contentKind"] = it.Kind, ["createdTime"] = it.Time.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["isPlayable"] = it.Kind == "movie" ? "true" : "false",
                ["content"] = new JObject { ["original"] = new JArray(original), ["largeUrl"] = file, ["thumbnailUrl"] = thumb }
            };
        }

        // MJPEG: each JPEG starts and ends at an even offset (--odd: one byte before the first part puts them at odd
        // ones) and differs in length from the one before. The live view runs until the client leaves (--stall S: its
        // 10th frame stops halfway for S seconds, as over a weak link); a movie's playback shows 60 moving frames,
        // then repeats its last frame 31 times, which ends WebStream's loop.
        static void Stream(HttpListenerResponse res, Item movie)
        {
            res.ContentType = "multipart/x-mixed-replace; boundary=frame";
            res.SendChunked = true;
            var o = res.OutputStream;
            Console.WriteLine("camera: " + (movie == null ? "live view" : "playback of " + movie.Name) + " started");
            int i = 0, last = 0;
            byte[] f = null;
            try
            {
                if (odd) o.WriteByte(10);
                for (; movie == null || i < 92; i++)
                {
                    if (movie == null || i <= 60) f = Even(Jpeg(160 + i % 5 * 16, 120, Colour(movie?.Id ?? i / 25), i * 6 % 160), ref last);
                    string h = $"--frame\r\nContent-Type: image/jpeg\r\nContent-Length: {f.Length}\r\n\r\n";
                    if (h.Length % 2 == 1) h = h.Insert(h.Length - 4, " ");
                    var hb = Encoding.ASCII.GetBytes(h);
                    o.Write(hb, 0, hb.Length);
                    int part = movie == null && i == 10 && stallSec > 0 ? f.Length / 2 : f.Length;
                    o.Write(f, 0, part);
                    if (part < f.Length) { o.Flush(); Console.WriteLine("camera: live view stalls"); Thread.Sleep(stallSec * 1000); o.Write(f, part, f.Length - part); }
                    o.Write(new byte[] { 13, 10 }, 0, 2);
                    o.Flush();
                    Thread.Sleep(40);
                }
                res.Close();
            }
            catch (Exception) { }
            Console.WriteLine("camera: " + (movie == null ? "live view" : "playback") + $" ended after {i} frames");
        }

        // Inserts a comment segment after SOI so that the frame's length is even and not the previous frame's.
        static byte[] Even(byte[] j, ref int last)
        {
            int n = j.Length % 2 == 0 ? 2 : 1;
            if (j.Length + 4 + n == last) n += 2;
            var r = new byte[j.Length + 4 + n];
            r[0] = 0xFF; r[1] = 0xD8; r[2] = 0xFF; r[3] = 0xFE; r[5] = (byte)(2 + n);
            Array.Copy(j, 2, r, 6 + n, j.Length - 2);
            last = r.Length;
            return r;
        }

        static byte[] Colour(int i) => new[] { 0, 2.1, 4.2 }.Select(o => (byte)(125 + 110 * Math.Sin(i * 2.4 + o))).ToArray();

        // A picture of one colour, with a white bar at column `bar` (none when negative).
        static byte[] Jpeg(int w, int h, byte[] c, int bar)
        {
            var px = new byte[w * h * 3];
            for (int k = 0; k < px.Length; k++)
                px[k] = bar >= 0 && Math.Abs(k / 3 % w - bar) < 4 ? (byte)255 : c[k % 3];
            var ms = new MemoryStream();
            new ImageWriter().WriteJpg(px, w, h, ColorComponents.RedGreenBlue, ms, 75);
            return ms.ToArray();
        }
    }
}
