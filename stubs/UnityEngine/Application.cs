// Stands in for the Unity engine: Debug (to stderr), Application, Time and Resources (images beside the program, registered prefabs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();
        /// <summary>
        /// Messages go to standard error with a level prefix, not to Unity's console and player
        /// log, and every context argument below is dropped.
        /// </summary>
        static void Write(string prefix, object message)
        {
            lock (gate) Console.Error.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write("Error: ", string.Format(format, args));
    }

    public static class Application
    {
        static string version_;
        public static void Quit() => EngineRuntime.quit = true;
        /// <summary>
        /// The exit code is ignored, whereas Unity's player exits with it.
        /// </summary>
        public static void Quit(int exitCode) => EngineRuntime.quit = true;
        // Stand-in: player sets it from --data.
        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        /// <summary>
        /// This is always true, whereas Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        // The program's version: the entry assembly's informational version (without "+commit").
        public static string version
        {
            get
            {
                if (version_ != null) return version_;
                var asm = Assembly.GetEntryAssembly();
                string v = asm?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? asm?.GetName().Version?.ToString(3) ?? "1.0";
                int plus = v.IndexOf('+');
                return version_ = plus >= 0 ? v.Substring(0, plus) : v;
            }
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        internal static double Now => clock.Elapsed.TotalSeconds;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (EngineRuntime.prefabs.TryGetValue(path, out var p) && p != null)
            {
                if (type.IsInstanceOfType(p)) return p;
                if (typeof(Component).IsAssignableFrom(type)) return p.GetComponent(type);
            }
            bool sprite = type == typeof(Sprite);
            // Unless registered as a prefab, only a Sprite or a type that a Texture2D fits is read
            // from disk; any other type gives null, whereas Unity loads any asset type from its
            // Resources folders.
            if (!sprite && !type.IsAssignableFrom(typeof(Texture2D))) return null;
            string key = (sprite ? "s:" : "t:") + path;
            if (cache.TryGetValue(key, out var o) && o != null && !(o is Sprite s && s.texture == null)) return o;
            foreach (var ext in new[] { ".png", ".jpg", ".jpeg" })
            {
                string file = Path.Combine(EngineRuntime.ResourcesFolder, path + ext);
                if (!File.Exists(file)) continue;
                var tex = new Texture2D(2, 2) { name = Path.GetFileName(path) };
                if (!tex.LoadImage(File.ReadAllBytes(file))) return null;
                Object r = sprite ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
                r.name = tex.name;
                return cache[key] = r;
            }
            return null;
        }

        internal static void ClearCache() => cache.Clear();
    }
}
