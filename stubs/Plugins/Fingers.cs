// Stands in for the Fingers gestures plug-in (DigitalRubyShared): a pan recognised from the engine's touches.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
    public enum GestureRecognizerState { Possible, Began, Executing, Ended, Failed }

    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

    public abstract class GestureRecognizer
    {
        public GestureRecognizerState State { get; private set; } = GestureRecognizerState.Possible;
        public event GestureRecognizerStateUpdatedDelegate StateUpdated;

        protected void SetState(GestureRecognizerState state)
        {
            State = state;
            if (state != GestureRecognizerState.Possible) StateUpdated?.Invoke(this);
        }

        internal abstract void ProcessTouches(List<Touch> active);
    }

    // Tracks the centre of the touches once at least MinimumNumberOfTouchesToTrack are down and have moved
    // a few pixels; DeltaX/DeltaY are the centre's movement since the last update.
    public class PanGestureRecognizer : GestureRecognizer
    {
        public int MinimumNumberOfTouchesToTrack { get; set; } = 1;
        public float DeltaX { get; private set; }
        public float DeltaY { get; private set; }

        const float Threshold = 2f; // pixels
        Vector2 start, last;
        int lastCount;

        internal override void ProcessTouches(List<Touch> active)
        {
            if (active.Count < MinimumNumberOfTouchesToTrack || active.Count == 0)
            {
                if (State == GestureRecognizerState.Began || State == GestureRecognizerState.Executing)
                {
                    DeltaX = DeltaY = 0f;
                    SetState(GestureRecognizerState.Ended);
                }
                SetState(GestureRecognizerState.Possible);
                lastCount = 0;
                return;
            }
            var c = Vector2.zero;
            foreach (var t in active) c += t.position;
            c /= active.Count;
            if (active.Count != lastCount)
            {
                // A finger more or less moves the centre without a drag: start measuring again from here.
                if (State == GestureRecognizerState.Possible) start = c;
                last = c;
                lastCount = active.Count;
                return;
            }
            if (State == GestureRecognizerState.Possible)
            {
                if ((c - start).magnitude >= Threshold)
                {
                    DeltaX = c.x - start.x; DeltaY = c.y - start.y;
                    SetState(GestureRecognizerState.Began);
                }
            }
            else if (c != last)
            {
                DeltaX = c.x - last.x; DeltaY = c.y - last.y;
                SetState(GestureRecognizerState.Executing);
            }
            last = c;
        }
    }

    public class FingersScript : MonoBehaviour
    {
        public static FingersScript Instance { get; private set; }

        // Asked whether a UI object under a touch captures the gesture (null: default). No UI raycasts here, so it is kept only.
        public Func<GameObject, bool?> CaptureGestureHandler { get; set; }

        readonly List<GestureRecognizer> gestures = new List<GestureRecognizer>();
        readonly List<Touch> active = new List<Touch>();

        void Awake() { Instance = this; }

        void OnDestroy() { if (Instance == this) Instance = null; }

        public bool AddGesture(GestureRecognizer gesture)
        {
            if (gesture == null || gestures.Contains(gesture)) return false;
            gestures.Add(gesture);
            return true;
        }

        void Update()
        {
            active.Clear();
            for (int i = 0; i < Input.touchCount; i++)
            {
                var t = Input.GetTouch(i);
                if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled) active.Add(t);
            }
            foreach (var g in gestures.ToArray()) g.ProcessTouches(active);
        }
    }
}
