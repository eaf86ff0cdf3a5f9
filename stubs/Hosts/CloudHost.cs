// Stands in for the Ixvavo cloud web service (hosts.md §B.1): answers places and dive profiles from a data folder,
// serves its resource files by URL and stores uploaded dive sessions under a store folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Hosts
{
    public class CloudHost
    {
        const string Api = "/divycloudws/public/api/";
        public int Port;
        public string DataDir, StoreDir, BaseUrl;
        HttpListener listener;

        public static int Run(string[] args)
        {
            CloudHost host;
            try { host = Start(args); }
            catch (Exception e) { Console.Error.WriteLine("cloud: " + e.Message); return 1; }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        // Options: --port N (8080; 0 picks a free one), --data DIR (the data folder beside the program),
        // --store DIR (<data>/uploads). Serves on a background thread until Stop().
        public static CloudHost Start(string[] args)
        {
            var h = new CloudHost { Port = 8080, DataDir = Path.Combine(AppContext.BaseDirectory, "data") };
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") h.Port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") h.DataDir = args[i + 1];
                else if (args[i] == "--store") h.StoreDir = args[i + 1];
                else throw new ArgumentException("unknown option " + args[i] + " (options: --port N --data DIR --store DIR)");
            }
            h.DataDir = Path.GetFullPath(h.DataDir);
            h.StoreDir = Path.GetFullPath(h.StoreDir ?? Path.Combine(h.DataDir, "uploads"));
            if (h.Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                h.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            h.BaseUrl = "http://127.0.0.1:" + h.Port;
            h.listener = new HttpListener();
            h.listener.Prefixes.Add(h.BaseUrl + "/");
            h.listener.Start();
            Console.WriteLine("cloud: listening on " + h.BaseUrl + ", data " + h.DataDir + ", store " + h.StoreDir);
            new Thread(h.Loop) { IsBackground = true }.Start();
            return h;
        }

        public void Stop() { try { listener.Close(); } catch (Exception) { } }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                var req = ctx.Request;
                string path = req.Url.AbsolutePath, note;
                int status;
                byte[] body;
                string type = "application/json; charset=utf-8";
                try
                {
                    if (req.HttpMethod == "POST" && path.StartsWith(Api))
                    {
                        var form = ReadForm(req);
                        (status, note, var json) = Post(path.Substring(Api.Length), form);
                        body = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
                    }
                    else if (req.HttpMethod == "GET" && path.StartsWith("/resources/"))
                    {
                        string file = Path.GetFullPath(Path.Combine(DataDir, Uri.UnescapeDataString(path).TrimStart('/')));
                        bool ok = file.StartsWith(Path.Combine(DataDir, "resources") + Path.DirectorySeparatorChar) && File.Exists(file);
                        status = ok ? 200 : 404;
                        body = ok ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("not found");
                        type = !ok ? "text/plain" : Path.GetExtension(file).ToLowerInvariant() switch
                        {
                            ".jpg" or ".jpeg" => "image/jpeg", ".png" => "image/png", ".json" => "application/json",
                            ".obj" or ".mtl" => "text/plain", _ => "application/octet-stream"
                        };
                        note = ok ? body.Length + " bytes" : "missing";
                    }
                    else
                    {
                        (status, note, type) = (200, "plain answer", "text/plain");
                        body = Encoding.UTF8.GetBytes("Ixvavo cloud stand-in\n");
                    }
                }
                catch (Exception e)
                {
                    (status, note) = (e is FormatException || e is ArgumentException || e is InvalidCastException ? 400 : 500, e.Message);
                    body = Encoding.UTF8.GetBytes(new JObject { ["error"] = e.Message }.ToString(Newtonsoft.Json.Formatting.None));
                }
                Console.WriteLine(req.HttpMethod + " " + path + " -> " + status + " " + note);
                try
                {
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = type;
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
                catch (Exception e) { Console.WriteLine("  reply failed: " + e.Message); }
            }
        }

        // Text fields, and files as (file name, bytes).
        class Form
        {
            public Dictionary<string, string> Fields = new Dictionary<string, string>();
            public Dictionary<string, (string name, byte[] data)> Files = new Dictionary<string, (string, byte[])>();
            public JObject Json(string field)
            {
                if (!Fields.TryGetValue(field, out var s)) throw new FormatException("missing form field '" + field + "'");
                try { return JObject.Parse(s); }
                catch (Newtonsoft.Json.JsonException e) { throw new FormatException("field '" + field + "': " + e.Message); }
            }
        }

        (int, string, JObject) Post(string call, Form form)
        {
            switch (call)
            {
                case "places":
                {
                    string project = (string)form.Json("data")["project"];
                    var profiles = Directory.GetFiles(Path.Combine(DataDir, "dive_profiles"), "*.json").Select(f => ReadJson(f)).ToList();
                    var places = new JArray();
                    foreach (JObject place in ReadJson(Path.Combine(DataDir, "places.json"))["data"])
                    {
                        if (place["projects"] is JArray pr && !pr.Any(p => (string)p == project)) continue;
                        foreach (JObject site in place["underwater_sites"])
                        {
                            var list = new JArray();
                            foreach (var dp in profiles.Where(d => (int)d["id_underwater_site"] == (int)site["id"]).OrderBy(d => (int)d["id"]))
                            {
                                var summary = (JObject)dp.DeepClone();
                                summary.Remove("itinerary_pois");
                                summary.Remove("contents3D");
                                list.Add(summary);
                            }
                            site["dive_profiles"] = list;
                        }
                        places.Add(place);
                    }
                    return (200, places.Count + " places for " + project, new JObject { ["data"] = places });
                }
                case "diveprofile":
                {
                    int id = (int)form.Json("data")["id_dive_profile"];
                    var dp = Directory.GetFiles(Path.Combine(DataDir, "dive_profiles"), "*.json").Select(f => ReadJson(f)).FirstOrDefault(d => (int)d["id"] == id);
                    return dp == null ? (404, "no dive profile " + id, new JObject { ["data"] = null, ["error"] = "no dive profile " + id })
                                      : (200, "dive profile " + id, new JObject { ["data"] = dp });
                }
                case "createDiveSession":
                {
                    var session = form.Json("data");
                    string root = Path.Combine(StoreDir, "sessions");
                    Directory.CreateDirectory(root);
                    int id = Directory.GetDirectories(root).Select(d => int.TryParse(Path.GetFileName(d), out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                    session.AddFirst(new JProperty("id_dive_session", id));
                    session["received"] = DateTime.Now.ToString("s");
                    session["completed"] = false;
                    Directory.CreateDirectory(Path.Combine(root, id.ToString()));
                    SaveSession(id, session);
                    return (200, "new dive session " + id, new JObject { ["id_dive_session"] = id, ["user_registered"] = true });
                }
                case "uploadPhoto": return StoreNote(form, "info", "photos", "image");
                case "loadSketchNote": return StoreNote(form, "info", "sketch_notes", "image");
                case "loadTextualNote": return StoreNote(form, "data", "textual_notes", null);
                case "loadLog":
                {
                    var (dir, id) = SessionDir(form.Json("info"));
                    if (dir == null) return NoSession(id, "result");
                    if (!form.Files.TryGetValue("data", out var log)) throw new FormatException("missing file part 'data'");
                    File.WriteAllBytes(Path.Combine(dir, "log.json"), log.data);
                    return (200, "log of session " + id + ", " + log.data.Length + " bytes", new JObject { ["result"] = true });
                }
                case "diveSessionCompleted":
                {
                    var (dir, id) = SessionDir(form.Json("data"));
                    if (dir == null) return NoSession(id, "dive_session_result");
                    var session = ReadJson(Path.Combine(dir, "session.json"));
                    session["completed"] = true;
                    session["completed_at"] = DateTime.Now.ToString("s");
                    SaveSession(id, session);
                    return (200, "session " + id + " completed", new JObject { ["dive_session_result"] = true });
                }
            }
            return (404, "unknown call", new JObject { ["error"] = "unknown call " + call });
        }

        // A photo or sketch (info JSON + image file) or a textual note: kind/<n>/info.json (+ the file under its own name).
        (int, string, JObject) StoreNote(Form form, string field, string kind, string filePart)
        {
            var info = form.Json(field);
            var (dir, id) = SessionDir(info);
            if (dir == null) return NoSession(id, "result");
            (string name, byte[] data) file = default;
            if (filePart != null && !form.Files.TryGetValue(filePart, out file)) throw new FormatException("missing file part '" + filePart + "'");
            string kindDir = Path.Combine(dir, kind);
            Directory.CreateDirectory(kindDir);
            string noteDir = Path.Combine(kindDir, (Directory.GetDirectories(kindDir).Length + 1).ToString());
            Directory.CreateDirectory(noteDir);
            File.WriteAllText(Path.Combine(noteDir, "info.json"), info.ToString());
            if (filePart != null) File.WriteAllBytes(Path.Combine(noteDir, Path.GetFileName(file.name ?? "image.jpg")), file.data);
            return (200, kind + " of session " + id + " -> " + Path.GetFileName(noteDir), new JObject { ["result"] = true });
        }

        (string, int) SessionDir(JObject json)
        {
            int id = (int)json["id_dive_session"];
            string dir = Path.Combine(StoreDir, "sessions", id.ToString());
            return (File.Exists(Path.Combine(dir, "session.json")) ? dir : null, id);
        }

        static (int, string, JObject) NoSession(int id, string key) =>
            (404, "no dive session " + id, new JObject { [key] = false, ["error"] = "no dive session " + id });

        void SaveSession(int id, JObject session) =>
            File.WriteAllText(Path.Combine(StoreDir, "sessions", id.ToString(), "session.json"), session.ToString());

        JObject ReadJson(string file) => JObject.Parse(File.ReadAllText(file).Replace("{base}", BaseUrl));

        // multipart/form-data or application/x-www-form-urlencoded.
        static Form ReadForm(HttpListenerRequest req)
        {
            var ms = new MemoryStream();
            req.InputStream.CopyTo(ms);
            byte[] b = ms.ToArray();
            var form = new Form();
            string ct = req.ContentType ?? "";
            var bm = Regex.Match(ct, "boundary=\"?([^\";]+)\"?");
            if (!ct.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) || !bm.Success)
            {
                foreach (var pair in Encoding.UTF8.GetString(b).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)), v = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                    form.Fields[k] = v;
                }
                return form;
            }
            byte[] delim = Encoding.ASCII.GetBytes("--" + bm.Groups[1].Value);
            int pos = IndexOf(b, delim, 0);
            while (pos >= 0)
            {
                int start = pos + delim.Length;
                if (start + 1 < b.Length && b[start] == '-' && b[start + 1] == '-') break;   // closing delimiter
                int headEnd = IndexOf(b, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                int next = IndexOf(b, delim, start);
                if (headEnd < 0 || next < 0) break;
                string head = Encoding.UTF8.GetString(b, start, headEnd - start);
                int dataStart = headEnd + 4, dataEnd = next - 2;   // the part ends with CRLF before the delimiter
                var data = b.AsSpan(dataStart, Math.Max(0, dataEnd - dataStart)).ToArray();
                string name = Regex.Match(head, "(?<![\\w*])name=\"?([^\";\\r\\n]*)").Groups[1].Value;
                var fn = Regex.Match(head, "(?<![\\w*])filename=\"?([^\";\\r\\n]*)");
                if (fn.Success) form.Files[name] = (fn.Groups[1].Value, data);
                else form.Fields[name] = Encoding.UTF8.GetString(data);
                pos = next;
            }
            return form;
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = Math.Max(0, from); i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
