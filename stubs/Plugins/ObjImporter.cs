// Stands in for the ObjImporter plug-in (Assets.ObjImporter.Scripts.Core.OBJ); holds the OBJ parser shared with Dummiesman.OBJLoader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Assets.ObjImporter.Scripts.Core
{
    public static class OBJ
    {
        // Loads the .obj now (path may be a file:// URL) and puts it under parent; the bool is unused.
        public static GameObject LoadObj(GameObject parent, string absolute_device_location, bool useCache = false,
            Action<string> onStart = null, Action<float> onProgress = null, Action<GameObject> onSuccess = null, Action<string> onError = null)
        {
            onStart?.Invoke(absolute_device_location);
            ObjModel model;
            try { model = ObjModel.Parse(absolute_device_location, onProgress); }
            catch (Exception e)
            {
                onError?.Invoke(e.Message);
                return null;
            }
            var go = model.Build();
            if (parent != null) go.transform.SetParent(parent.transform, false);
            onProgress?.Invoke(1f);
            onSuccess?.Invoke(go);
            return go;
        }
    }

    // A parsed OBJ file: groups of triangles over shared vertex lists (no engine objects, so it may run off the main thread).
    internal sealed class ObjModel
    {
        internal sealed class Group
        {
            public string name;
            public bool missingNormal;
            public readonly List<Vector3> vertices = new List<Vector3>();
            public readonly List<Vector3> normals = new List<Vector3>();
            public readonly List<Vector2> uv = new List<Vector2>();
            public readonly List<int> triangles = new List<int>();
            public readonly Dictionary<(int, int, int), int> index = new Dictionary<(int, int, int), int>();
        }

        public string name;
        public readonly List<Group> groups = new List<Group>();

        public static string LocalPath(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (!path.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return path;
            string p = path.Substring(5).TrimStart('/');
            return p.Length > 1 && p[1] == ':' ? p : "/" + p; // "C:/..." on Windows, "/..." elsewhere
        }

        // OBJ is right-handed; like Unity's importer, x is mirrored and the winding reversed.
        public static ObjModel Parse(string path, Action<float> onProgress)
        {
            string file = LocalPath(path);
            if (!File.Exists(file)) throw new FileNotFoundException("OBJ file not found: " + file);
            var model = new ObjModel { name = Path.GetFileNameWithoutExtension(file) };
            var pos = new List<Vector3>();
            var nor = new List<Vector3>();
            var tex = new List<Vector2>();
            Group g = null;
            string[] lines = File.ReadAllLines(file);
            int step = Math.Max(lines.Length / 10, 1);
            for (int n = 0; n < lines.Length; n++)
            {
                if (n % step == 0) onProgress?.Invoke((float)n / lines.Length);
                string line = lines[n].Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                string[] t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (t[0])
                    {
                        case "v": pos.Add(new Vector3(-F(t[1]), F(t[2]), F(t[3]))); break;
                        case "vn": nor.Add(new Vector3(-F(t[1]), F(t[2]), F(t[3]))); break;
                        case "vt": tex.Add(new Vector2(F(t[1]), t.Length > 2 ? F(t[2]) : 0f)); break;
                        case "o":
                        case "g":
                            string gname = t.Length > 1 ? string.Join(" ", t, 1, t.Length - 1) : "default";
                            if (g != null && g.triangles.Count == 0) g.name = gname;
                            else model.groups.Add(g = new Group { name = gname });
                            break;
                        case "f":
                            if (t.Length < 4) throw new FormatException("a face needs 3 vertices");
                            if (g == null) model.groups.Add(g = new Group { name = "default" });
                            var face = new int[t.Length - 1];
                            for (int i = 1; i < t.Length; i++) face[i - 1] = Vertex(g, t[i], pos, tex, nor);
                            for (int i = 1; i + 1 < face.Length; i++) { g.triangles.Add(face[0]); g.triangles.Add(face[i + 1]); g.triangles.Add(face[i]); }
                            break;
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException || e is OverflowException)
                {
                    throw new FormatException("Bad OBJ line " + (n + 1) + " in " + file + ": " + line);
                }
            }
            model.groups.RemoveAll(x => x.triangles.Count == 0);
            if (model.groups.Count == 0) throw new FormatException("OBJ file has no faces: " + file);
            return model;
        }

        static float F(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        // 1-based indices; negative ones count back from the last element read.
        static int Idx(string s, int count)
        {
            int i = int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
            i = i < 0 ? count + i : i - 1;
            if (i < 0 || i >= count) throw new IndexOutOfRangeException();
            return i;
        }

        static int Vertex(Group g, string token, List<Vector3> pos, List<Vector2> tex, List<Vector3> nor)
        {
            string[] p = token.Split('/');
            int v = Idx(p[0], pos.Count);
            int vt = p.Length > 1 && p[1].Length > 0 ? Idx(p[1], tex.Count) : -1;
            int vn = p.Length > 2 && p[2].Length > 0 ? Idx(p[2], nor.Count) : -1;
            if (g.index.TryGetValue((v, vt, vn), out int k)) return k;
            k = g.vertices.Count;
            g.index[(v, vt, vn)] = k;
            g.vertices.Add(pos[v]);
            g.uv.Add(vt >= 0 ? tex[vt] : Vector2.zero);
            g.normals.Add(vn >= 0 ? nor[vn] : Vector3.zero);
            g.missingNormal |= vn < 0;
            return k;
        }

        // Must run on the main thread: a root object named after the file, one child with a mesh per group.
        public GameObject Build()
        {
            var root = new GameObject(name);
            foreach (var g in groups)
            {
                var child = new GameObject(g.name);
                child.transform.SetParent(root.transform, false);
                var mesh = new Mesh { name = g.name };
                mesh.vertices = g.vertices.ToArray();
                mesh.triangles = g.triangles.ToArray();
                mesh.uv = g.uv.ToArray();
                if (!g.missingNormal) mesh.normals = g.normals.ToArray();
                else mesh.RecalculateNormals();
                child.AddComponent<MeshFilter>().mesh = mesh;
                child.AddComponent<MeshRenderer>();
            }
            return root;
        }
    }
}
