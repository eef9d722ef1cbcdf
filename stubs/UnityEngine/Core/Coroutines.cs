// Stand-in for Unity's coroutine types (Unity core): YieldInstruction, Coroutine, WaitFor*, CustomYieldInstruction, AsyncOperation, ResourceRequest.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal Func<bool> Ready;     // resume condition (checked after Update)
        internal int EndOfFrame = -1;  // resume at the end of this frame number
        internal int YieldFrame;       // frame of the last yield: never resumed twice in one frame
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Unity runs a CustomYieldInstruction as a nested enumerator: it waits while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float m_time;
        float m_until = -1f;

        public WaitForSecondsRealtime(float time) { m_time = time; }

        // The wait starts at the first check, as in Unity.
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f)
                {
                    m_until = Time.realtimeSinceStartup + m_time;
                }
                // Unlike Unity, which sets the end time back to -1 once the wait is over, this one
                // keeps it, so a reused instance no longer waits after its first run.
                return Time.realtimeSinceStartup < m_until;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    /// <summary>
    /// Offers only isDone and progress; Unity's AsyncOperation also has the completed event,
    /// allowSceneActivation and priority, which are absent here.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        internal int m_doneFrame = int.MaxValue;  // done once Time.frameCount reaches this

        internal static AsyncOperation NextFrame(AsyncOperation op)
        {
            op.m_doneFrame = Time.frameCount + 1;
            return op;
        }

        public bool isDone { get { return m_done || Time.frameCount >= m_doneFrame; } }
        /// <summary>
        /// Jumps straight from 0 to 1 here, while Unity reports values in between as the operation
        /// runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }
}
namespace StandIn
{
    // Runs coroutines: the first step inside StartCoroutine, the rest after Update (or at the end of the frame).
    internal static class Scheduler
    {
        internal static readonly List<Coroutine> All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (owner.m_destroyed || !owner.gameObject.activeInHierarchy || owner.gameObject.m_template)
            {
                Host.WriteLog("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { Owner = owner, Routine = routine };
            c.Stack.Push(routine);
            owner.m_coroutines.Add(c);
            All.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            c.Done = true;
            c.Owner?.m_coroutines.Remove(c);
            All.Remove(c);
        }

        static void Step(Coroutine c)
        {
            c.Ready = null;
            c.EndOfFrame = -1;
            while (!c.Done)
            {
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    World.LogException(e);
                    Stop(c);
                    return;
                }
                if (c.Done)
                {
                    return;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0)
                    {
                        Stop(c);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                c.YieldFrame = Time.frameCount;
                if (y is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                if (y is WaitForEndOfFrame)
                {
                    c.EndOfFrame = World.InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                }
                else if (y is WaitForSeconds w)
                {
                    float until = Time.time + w.Seconds;
                    c.Ready = () => Time.time >= until;
                }
                else if (y is Coroutine other)
                {
                    c.Ready = () => other.Done;
                }
                else if (y is AsyncOperation op)
                {
                    c.Ready = () => op.isDone;
                }
                else
                {
                    c.Ready = () => true;
                }
                return;
            }
        }

        // After Update: resume the coroutines whose wait is over.
        internal static void RunWaiting()
        {
            foreach (Coroutine c in All.ToArray())
            {
                if (!c.Done && c.Ready != null && c.YieldFrame < Time.frameCount && c.Ready())
                {
                    Step(c);
                }
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine c in All.ToArray())
            {
                if (!c.Done && c.EndOfFrame >= 0 && c.EndOfFrame <= Time.frameCount)
                {
                    Step(c);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in owner.m_coroutines.ToArray())
            {
                Stop(c);
            }
            owner.m_coroutines.Clear();
        }

        internal static void Clear()
        {
            foreach (Coroutine c in All)
            {
                c.Done = true;
            }
            All.Clear();
        }
    }
}
