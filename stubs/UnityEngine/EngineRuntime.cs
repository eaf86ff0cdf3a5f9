// Stands in for the Unity engine: the player loop (stub-only EngineRuntime: scene loading, frames, input commands, screen printer) and SceneManager.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineRuntime
    {
        public static Action BuildScene;
        public static TextWriter Screen = Console.Out;
        public static Transform ButtonBar;
        public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static int MainThreadId { get; private set; } = Environment.CurrentManagedThreadId;
        public static bool QuitRequested => quit;

        internal static volatile bool quit;
        internal static bool loading, loaded, reloadRequested;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
        static double holdUntil, lastFrame = -1;
        static Dictionary<Text, string> shown = new Dictionary<Text, string>();
        static string shownBar;

        public static void RegisterPrefab(string resourcePath, GameObject prefab) => prefabs[resourcePath] = prefab;
        public static GameObject CreatePrefab(string name) => new GameObject(name) { asset = true };
        public static void Enqueue(string command)
        {
            if (command == null) return;
            foreach (var line in command.Split('\n')) if (line.TrimEnd('\r').Length > 0) commands.Enqueue(line.TrimEnd('\r'));
        }

        public static void LoadScene()
        {
            MainThreadId = Environment.CurrentManagedThreadId;
            DestroyAll(false);
            Coroutines.Clear();
            loading = true;
            try { BuildScene?.Invoke(); }
            finally
            {
                loading = false;
                var added = pendingAwake.ToArray();
                pendingAwake.Clear();
                foreach (var mb in added) mb.pending = false;
                foreach (var mb in added) mb.Wake();
            }
            loaded = true;
        }

        public static int Run(int fps = 30)
        {
            MainThreadId = Environment.CurrentManagedThreadId;
            if (!loaded) LoadScene();
            double frame = 1.0 / Math.Max(1, fps);
            while (!quit)
            {
                double t0 = Time.Now;
                Step();
                if (quit) break;
                double rest = frame - (Time.Now - t0);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            return 0;
        }

        public static void Step()
        {
            MainThreadId = Environment.CurrentManagedThreadId;
            double now = Time.Now;
            Time.deltaTime = lastFrame < 0 ? 0f : (float)Math.Min(now - lastFrame, 1.0 / 3); // Unity's maximumDeltaTime
            lastFrame = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            Input.BeginFrame();
            if (now >= holdUntil && commands.TryDequeue(out var cmd)) Apply(cmd);
            var all = behaviours.ToArray();
            foreach (var mb in all)
                if (!mb.destroyed && !mb.started && mb.enabledSent) { mb.started = true; mb.Call(mb.Msgs.Start); }
            foreach (var mb in all)
                if (!mb.destroyed && mb.started && mb.enabledSent && mb.Msgs.Update != null) mb.Call(mb.Msgs.Update);
            Coroutines.Tick(false);
            Coroutines.Tick(true);
            ProcessDestroys();
            if (reloadRequested) { reloadRequested = false; LoadScene(); }
            PrintScreen();
        }

        public static void Reset()
        {
            DestroyAll(true);
            Coroutines.Clear();
            toDestroy.Clear(); prefabs.Clear(); pendingAwake.Clear();
            while (commands.TryDequeue(out _)) { }
            holdUntil = 0; quit = false; loaded = loading = reloadRequested = false;
            shown = new Dictionary<Text, string>(); shownBar = null; ButtonBar = null;
            Input.ResetState();
            Resources.ClearCache();
            EventSystem.current = null;
        }

        // ---- objects

        // Scene objects (not prefab assets) in hierarchy order; activeOnly skips inactive subtrees.
        internal static IEnumerable<GameObject> Walk(bool activeOnly)
        {
            foreach (var g in objects.ToArray())
                if (g.transform.parentRaw == null && !g.asset && !g.destroyed)
                    foreach (var x in g.Subtree(!activeOnly)) yield return x;
        }

        internal static void ScheduleDestroy(Object obj, float t) => toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));

        static void ProcessDestroys()
        {
            while (true)
            {
                var due = toDestroy.Where(p => p.Value <= Time.time).ToArray();
                if (due.Length == 0) return;
                toDestroy.RemoveAll(p => p.Value <= Time.time);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        static void DestroyAll(bool assetsToo)
        {
            foreach (var g in objects.ToArray())
                if (g.transform.parentRaw == null && (assetsToo || !g.asset)) DestroyNow(g);
            toDestroy.RemoveAll(p => p.Key.destroyed);
            if (assetsToo) { objects.Clear(); behaviours.Clear(); }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.Live) GameObject.Deactivate(g);
                DestroyTree(g);
                g.transform.SetParentRaw(null);
            }
            else if (o is Transform) Debug.LogError("Destroying the Transform component is not permitted; destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb) { mb.Sleep(); Finish(mb); }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (c is MonoBehaviour mb) Finish(mb);
                c.destroyed = true;
            }
            foreach (var t in g.transform.children.ToArray()) DestroyTree(t.gameObject);
            g.destroyed = true;
            objects.Remove(g);
        }

        static void Finish(MonoBehaviour mb)
        {
            Coroutines.StopAll(mb);
            if (mb.awakened && !mb.destroyed) mb.Call(mb.Msgs.OnDestroy);
            behaviours.Remove(mb);
        }

        // ---- input

        public static void StartConsoleInput()
        {
            var th = new Thread(() =>
            {
                try
                {
                    if (Console.IsInputRedirected) { string line; while ((line = Console.In.ReadLine()) != null) Enqueue(line); }
                    else ReadKeys();
                }
                catch (Exception e) { Debug.LogError("console input: " + e.Message); }
            }) { IsBackground = true, Name = "console-input" };
            th.Start();
        }

        // A terminal: each key press is a command; Ctrl+T reads a line and sends "tap LINE".
        static void ReadKeys()
        {
            while (true)
            {
                var k = Console.ReadKey(true);
                if (k.Key == ConsoleKey.T && (k.Modifiers & ConsoleModifiers.Control) != 0)
                {
                    Console.Error.Write("tap ");
                    var path = Console.ReadLine();
                    if (!string.IsNullOrWhiteSpace(path)) Enqueue("tap " + path.Trim());
                    continue;
                }
                string cmd;
                switch (k.Key)
                {
                    case ConsoleKey.Enter: cmd = "return"; break;
                    case ConsoleKey.UpArrow: cmd = "up"; break;
                    case ConsoleKey.DownArrow: cmd = "down"; break;
                    case ConsoleKey.LeftArrow: cmd = "left"; break;
                    case ConsoleKey.RightArrow: cmd = "right"; break;
                    case ConsoleKey.Escape: cmd = "escape"; break;
                    case ConsoleKey.Tab: cmd = "tab"; break;
                    case ConsoleKey.Backspace: cmd = "backspace"; break;
                    default: cmd = k.KeyChar != '\0' && !char.IsControl(k.KeyChar) ? k.KeyChar.ToString() : null; break;
                }
                if (cmd != null) Enqueue(cmd);
            }
        }

        static void Apply(string line)
        {
            string s = line.Length == 1 ? line : line.Trim();
            if (s.Length == 0) return;
            string lower = s.ToLowerInvariant();
            if (lower.StartsWith("wait "))
            {
                if (double.TryParse(s.Substring(5).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var sec)) holdUntil = Time.Now + sec;
                else Debug.LogWarning("input: bad command '" + s + "'");
                return;
            }
            if (lower.StartsWith("tap ")) { Tap(s.Substring(4).Trim()); return; }
            KeyCode key;
            char typed = '\0';
            switch (lower)
            {
                case "return": case "enter": key = KeyCode.Return; break;
                case "up": key = KeyCode.UpArrow; break;
                case "down": key = KeyCode.DownArrow; break;
                case "left": key = KeyCode.LeftArrow; break;
                case "right": key = KeyCode.RightArrow; break;
                case "escape": key = KeyCode.Escape; break;
                case "tab": key = KeyCode.Tab; break;
                case "backspace": key = KeyCode.Backspace; typed = '\b'; break;
                case "space": key = KeyCode.Space; typed = ' '; break;
                default:
                    if (s.Length != 1) { Debug.LogWarning("input: unknown command '" + s + "'"); return; }
                    typed = s[0];
                    key = typed < 128 ? (KeyCode)char.ToLowerInvariant(typed) : KeyCode.None;
                    break;
            }
            if (key != KeyCode.None) Input.Press(key);
            if (typed != '\0')
            {
                var sel = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
                var field = sel != null ? sel.GetComponent<InputField>() : null;
                if (field != null) field.Type(typed);
            }
        }

        // A tap on the touchscreen: the nearest Button, InputField or Dropdown at PATH or above it;
        // PATH#N taps the N-th of the objects at PATH (items of a list, in screen order).
        static void Tap(string path)
        {
            int hash = path.LastIndexOf('#'), skip = 0;
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out skip)) path = path.Substring(0, hash);
            skip = Math.Max(skip - 1, 0);
            var parts = path.Trim('/').Split('/');
            var go = Walk(true).Where(g => GameObject.PathMatches(g, parts, true)).Skip(skip).FirstOrDefault() ?? Walk(true).Where(g => GameObject.PathMatches(g, parts, false)).Skip(skip).FirstOrDefault();
            if (go == null) { Debug.LogWarning("tap: no active object at '" + path + "'"); return; }
            var es = EventSystem.current;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var s = t.GetComponent<Selectable>();
                if (s == null || !(s is Button || s is InputField || s is Dropdown)) continue;
                if (!s.IsInteractable()) { Debug.LogWarning("tap: '" + path + "' is not interactable"); return; }
                if (es != null) es.SetSelectedGameObject(s.gameObject, new PointerEventData(es));
                if (s is Button b) b.OnPointerClick(new PointerEventData(es));
                else if (s is InputField f) f.OnPointerClick(new PointerEventData(es));
                else if (s is Dropdown d && d.options.Count > 0) d.value = (d.value + 1) % d.options.Count;
                return;
            }
            Debug.LogWarning("tap: nothing to tap at '" + path + "'");
        }

        // ---- screen

        static string Flat(string s) => (s ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", " | ");

        static string PathOf(GameObject g)
        {
            var names = new List<string>();
            for (var t = g.transform; t != null; t = t.parent) names.Add(t.name);
            names.Reverse();
            return string.Join("/", names);
        }

        // Each visible Text whose text changed (or which just became visible, if not empty); then the button bar.
        static void PrintScreen()
        {
            var w = Screen;
            var now = new Dictionary<Text, string>();
            foreach (var g in Walk(true))
                foreach (var c in g.components)
                    if (c is Text t && t.enabled)
                    {
                        string s = t.text ?? "";
                        now[t] = s;
                        bool label = ButtonBar != null && g.transform.IsChildOf(ButtonBar);
                        if (!label && (shown.TryGetValue(t, out var old) ? old != s : s.Length > 0)) w?.WriteLine(PathOf(g) + ": " + Flat(s));
                    }
            shown = now;
            if (ButtonBar != null)
            {
                var labels = new List<string>();
                foreach (Transform child in ButtonBar)
                {
                    var b = child.gameObject.activeInHierarchy ? child.GetComponent<Button>() : null;
                    if (b == null) continue;
                    var label = Flat(b.GetComponentInChildren<Text>()?.text);
                    labels.Add(b.interactable ? label : "(" + label + ")");
                }
                string bar = "[buttons] " + string.Join(" | ", labels);
                if (labels.Count > 0 && bar != shownBar) w?.WriteLine(bar);
                shownBar = bar;
            }
            w?.Flush();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene is torn down and built again at the end of the current frame.
        public static void LoadScene(int sceneBuildIndex) => EngineRuntime.reloadRequested = true;
        /// <summary>
        /// The scene name or index is ignored here, unlike Unity, which loads the scene it names;
        /// this stub rebuilds the one scene that BuildScene describes.
        /// </summary>
        public static void LoadScene(string sceneName) => EngineRuntime.reloadRequested = true;
    }
}
