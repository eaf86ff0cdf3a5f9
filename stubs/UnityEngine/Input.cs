// Stands in for the Unity engine: Input (console key presses, device sensors with plain values, touches), KeyCode, Touch.
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's values: ASCII for the printable keys (letters lower case), 273.. for the arrows.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    // Sensors: plain values unless the player (or a test) sets them.
    public sealed class Gyroscope
    {
        public Quaternion attitude { get; set; } = Quaternion.identity;
        public bool enabled { get; set; }
    }

    public sealed class Compass
    {
        public float magneticHeading { get; set; }
        public float trueHeading { get; set; }
        public bool enabled { get; set; }
    }

    public sealed class LocationService
    {
        public bool isEnabledByUser { get; set; }
        public void Start() { }
        public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters) { }
        public void Stop() { }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool anyKeyDown => down.Count > 0;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key);

        public static Gyroscope gyro { get; private set; } = new Gyroscope();
        public static Compass compass { get; private set; } = new Compass();
        public static LocationService location { get; private set; } = new LocationService();

        // Stand-in: the console gives no touches; the setter lets a test or a plug-in feed some.
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches == null ? 0 : touches.Length;
        public static Touch GetTouch(int index) => touches[index];

        internal static void BeginFrame() => down.Clear();
        internal static void Press(KeyCode key) => down.Add(key);
        internal static void ResetState()
        {
            down.Clear();
            touches = new Touch[0];
            gyro = new Gyroscope(); compass = new Compass(); location = new LocationService();
        }
    }
}
