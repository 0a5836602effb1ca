// Stand-in for the Unity engine: coroutines and what they yield on (headless).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Scheduler drives every coroutine from one list. Start runs the routine to its first yield,
    /// and Step records from the yielded value what the routine waits on. Resume steps the routines
    /// whose wait is due. Finish is reached when a routine ends or is stopped; it removes the
    /// routine and at once steps those waiting on it. A routine that throws is logged and finished
    /// like one that ended.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Routine }

        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal bool _done, _stepping;
        internal Wait _wait;
        internal double _until;
        internal int _frame;
        internal bool _issuedAtEndOfFrame;
        internal Coroutine _waitFor;
        internal readonly List<Coroutine> _waiters = new List<Coroutine>();
    }

    internal static class Scheduler
    {
        static readonly List<Coroutine> _running = new List<Coroutine>();

        // The routine runs at once up to its first yield, as in the engine.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine called with a null routine"); return null; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = owner, _routine = routine };
            _running.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            if (co._done || co._stepping) return;
            co._stepping = true;
            bool moved;
            try { moved = co._routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); moved = false; }
            co._stepping = false;
            if (!moved || co._done) { Finish(co); return; }
            co._frame = Time.frameCount;
            co._issuedAtEndOfFrame = World.Phase == World.FramePhase.EndOfFrame;
            co._waitFor = null;
            object current = co._routine.Current;
            if (current is WaitForSeconds w)
            {
                co._wait = Coroutine.Wait.Seconds;
                co._until = Time._time + w._seconds;
            }
            else if (current is WaitForEndOfFrame) co._wait = Coroutine.Wait.EndOfFrame;
            else if (current is IEnumerator nested) WaitOn(co, Start(co._owner, nested));
            else if (current is Coroutine child) WaitOn(co, child);
            else co._wait = Coroutine.Wait.NextFrame;
        }

        static void WaitOn(Coroutine co, Coroutine child)
        {
            if (child == null || child._done) { co._wait = Coroutine.Wait.NextFrame; return; }
            co._wait = Coroutine.Wait.Routine;
            co._waitFor = child;
            child._waiters.Add(co);
        }

        // A routine that ends, or is stopped, lets the routines waiting on it go on.
        static void Finish(Coroutine co)
        {
            if (!_running.Remove(co)) return;
            co._done = true;
            foreach (Coroutine waiter in co._waiters.ToArray())
                if (!waiter._done && waiter._waitFor == co) Step(waiter);
        }

        internal static void Resume(bool endOfFrame)
        {
            int frame = Time.frameCount;
            foreach (Coroutine co in _running.ToArray())
            {
                if (co._done || co._stepping) continue;
                bool due;
                if (endOfFrame)
                    due = co._wait == Coroutine.Wait.EndOfFrame && (co._frame < frame || !co._issuedAtEndOfFrame);
                else if (co._wait == Coroutine.Wait.NextFrame)
                    due = co._frame < frame;
                else
                    due = co._wait == Coroutine.Wait.Seconds && co._frame < frame && Time._time >= co._until - 1e-6;
                if (due) Step(co);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            Coroutine co = _running.FirstOrDefault(c => ReferenceEquals(c._owner, owner) && c._routine == routine);
            if (co != null) Stop(co);
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null || co._done) return;
            co._done = true;
            if (!co._stepping) Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in _running.Where(c => ReferenceEquals(c._owner, owner)).ToArray()) Stop(co);
        }

        internal static void Clear() { _running.Clear(); }
    }
}
