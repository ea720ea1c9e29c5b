// Stand-in for the Unity engine API: MonoBehaviour – message delegates found by reflection,
// coroutines (yield null, WaitForSeconds, nested routines) and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting => false;
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction
    { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    { internal readonly float seconds; public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float waitUntil, waitUntilRealtime;
        internal Coroutine waitFor;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        /// <summary>Runs the routine to its next yield; false once it has ended.</summary>
        internal bool Step()
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: waitUntil = Time.time + w.seconds; return true;
                    case WaitForSecondsRealtime w: waitUntilRealtime = Time.unscaledTime + w.seconds; return true;
                    case Coroutine c: waitFor = c; return true;
                    case IEnumerator e: stack.Push(e); continue;
                    // A WaitForEndOfFrame, like any other yielded value not matched above, lands
                    // here and is waited out just as yield null is, unlike Unity, which resumes it
                    // at the end of the same frame.
                    default: return true;
                }
            }
            return false;
        }
        internal bool Ready => Time.time >= waitUntil && Time.unscaledTime >= waitUntilRealtime && (waitFor == null || waitFor.done);
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enabledFired, started;
        internal int order;
        internal Action update, lateUpdate, fixedUpdate;

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Engine.RunCoroutine(c);
            if (!c.done) Engine.coroutines.Add(c);
            return c;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in Engine.coroutines) if (c.owner == this) c.done = true; }

        public void Invoke(string method, float time) => Engine.invokes.Add(new Engine.Invocation(this, method, Time.time + time, -1));
        public void InvokeRepeating(string method, float time, float repeat) => Engine.invokes.Add(new Engine.Invocation(this, method, Time.time + time, repeat));
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.target == this);
        public void CancelInvoke(string method) => Engine.invokes.RemoveAll(i => i.target == this && i.method == method);
        public bool IsInvoking(string method) => Engine.invokes.Exists(i => i.target == this && i.method == method);

        public static void print(object message) => Debug.Log(message);
    }
}
