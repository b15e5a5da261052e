// Stand-in for the Unity engine, not the engine: what a coroutine can yield, and how long it waits on it.
using System;
using System.Collections;
using System.Diagnostics;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>
    /// Unlike Unity's class, this one does not implement IEnumerator; Coroutine reads keepWaiting
    /// directly.
    /// </summary>
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    // The stand-in loads at once, so an operation is done as soon as it is made.
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; private set; }

        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        /// <summary>
        /// Waits are timed by this real-time clock, unlike Unity, where WaitForSeconds follows
        /// scaled game time.
        /// </summary>
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        readonly IEnumerator m_Routine;
        readonly MonoBehaviour m_Owner;
        object m_Waiting;
        double m_ResumeAt;
        internal bool m_Finished;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            m_Routine = routine;
            m_Owner = owner;
        }

        internal bool CanGoOn()
        {
            if (m_Finished)
                return false;
            if (m_Waiting is WaitForSeconds)
                return s_Clock.Elapsed.TotalSeconds >= m_ResumeAt;
            if (m_Waiting is CustomYieldInstruction)
                return !((CustomYieldInstruction)m_Waiting).keepWaiting;
            if (m_Waiting is Coroutine)
                return ((Coroutine)m_Waiting).m_Finished;
            if (m_Waiting is AsyncOperation)
                return ((AsyncOperation)m_Waiting).isDone;
            return true;
        }

        // Runs the routine up to its next yield.
        internal void Step()
        {
            if (!m_Routine.MoveNext())
            {
                m_Finished = true;
                return;
            }
            m_Waiting = m_Routine.Current;
            if (m_Waiting is WaitForSeconds)
                m_ResumeAt = s_Clock.Elapsed.TotalSeconds + ((WaitForSeconds)m_Waiting).m_Seconds;
            else if (m_Waiting is IEnumerator)
                m_Waiting = m_Owner.StartCoroutine((IEnumerator)m_Waiting);
        }
    }
}
