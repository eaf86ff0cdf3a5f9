// Stands in for the Unity engine: coroutines (YieldInstruction, WaitForSeconds, WaitForEndOfFrame, Coroutine) and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal Coroutine nestedIn, waiter, child;   // nestedIn: started for a yielded IEnumerator of that coroutine
        internal Wait kind;
        internal int frame;
        internal float until;
        internal object poll;
        internal Coroutine() { }
    }

    internal enum Wait { NextFrame, Seconds, EndOfFrame, Child, Poll }

    internal static class Coroutines
    {
        static readonly List<Coroutine> all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, Coroutine nestedIn)
        {
            var c = new Coroutine { owner = owner, routine = routine, nestedIn = nestedIn };
            all.Add(c);
            Run(c);
            return c;
        }

        // Runs the routine up to its next yield and records what it waits for.
        static void Run(Coroutine c)
        {
            while (!c.done)
            {
                if (c.owner == null || !c.owner.gameObject.Live) { Stop(c); return; }
                object cur;
                try
                {
                    if (!c.routine.MoveNext()) { Finish(c); return; }
                    cur = c.routine.Current;
                }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                c.frame = Time.frameCount;
                switch (cur)
                {
                    case WaitForSeconds w: c.kind = Wait.Seconds; c.until = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: c.kind = Wait.EndOfFrame; return;
                    case AsyncOperation _: case WWW _: c.kind = Wait.Poll; c.poll = cur; return;
                    case Coroutine co:
                        if (co.done) continue;
                        c.kind = Wait.Child; c.child = co; co.waiter = c; return;
                    case IEnumerator e:
                        var n = Start(c.owner, e, c);
                        if (n.done) continue;
                        c.kind = Wait.Child; c.child = n; n.waiter = c; return;
                    default: c.kind = Wait.NextFrame; return;   // null, false, anything else
                }
            }
        }

        // A finished coroutine resumes the one waiting on it at once.
        static void Finish(Coroutine c)
        {
            c.done = true;
            all.Remove(c);
            var w = c.waiter;
            if (w != null && !w.done && w.child == c) { w.child = null; Run(w); }
        }

        internal static void Stop(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            all.Remove(c);
            if (c.child != null && c.child.nestedIn == c) Stop(c.child);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (all.Count == 0) return;
            foreach (var c in all.ToArray()) if (ReferenceEquals(c.owner, owner)) Stop(c);
        }

        internal static void StopRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in all.ToArray()) if (ReferenceEquals(c.owner, owner) && ReferenceEquals(c.routine, routine)) Stop(c);
        }

        internal static void Clear() { foreach (var c in all) c.done = true; all.Clear(); }

        // endOfFrame false: frame step (4); true: step (5). Nothing resumes in the frame it yielded, but WaitForEndOfFrame.
        internal static void Tick(bool endOfFrame)
        {
            foreach (var c in all.ToArray())
            {
                if (c.done) continue;
                bool ready = endOfFrame ? c.kind == Wait.EndOfFrame
                    : c.frame < Time.frameCount && (c.kind == Wait.NextFrame || (c.kind == Wait.Seconds && Time.time >= c.until)
                        || (c.kind == Wait.Poll && (c.poll is AsyncOperation a ? a.isDone : ((WWW)c.poll).isDone)));
                if (ready) Run(c);
            }
        }
    }
}
