// Replacement for the MEC ("More Effective Coroutines") plug-in, which is outside code: only what the scripts use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    /// <summary>
    /// Only these two segments exist here; MEC also offers others, such as FixedUpdate and
    /// SlowUpdate.
    /// </summary>
    public enum Segment { Update, LateUpdate }

    public class Timing : MonoBehaviour
    {
        private class Routine
        {
            public IEnumerator<float> m_Steps;
            public float m_fWakeTime;
        }

        private static Timing s_Instance;
        private static readonly List<Routine> s_UpdateRoutines = new List<Routine>();
        private static readonly List<Routine> s_LateUpdateRoutines = new List<Routine>();

        /// <summary>
        /// Returns nothing here, whereas MEC's RunCoroutine returns a CoroutineHandle.
        /// </summary>
        public static void RunCoroutine(IEnumerator<float> coroutine, Segment segment = Segment.Update)
        {
            if (ReferenceEquals(s_Instance, null))
            {
                s_Instance = new GameObject("Timing").AddComponent<Timing>();
            }
            if (coroutine == null)
            {
                return;
            }
            Routine routine = new Routine { m_Steps = coroutine };
            if (Step(routine))
            {
                (segment == Segment.Update ? s_UpdateRoutines : s_LateUpdateRoutines).Add(routine);
            }
        }

        public static float WaitForSeconds(float seconds)
        {
            return Time.time + seconds;
        }

        // Called from Host.Clear: every coroutine dropped, a new Timing object made on next use.
        public static void KillAll()
        {
            s_UpdateRoutines.Clear();
            s_LateUpdateRoutines.Clear();
            s_Instance = null;
        }

        private static bool Step(Routine routine)
        {
            try
            {
                if (!routine.m_Steps.MoveNext())
                {
                    return false;
                }
                routine.m_fWakeTime = routine.m_Steps.Current;
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogWarning("Timing: coroutine dropped after an exception: " + exception);
                return false;
            }
        }

        private static void Pass(List<Routine> routines)
        {
            // A snapshot: coroutines started during the pass wait for the next one.
            foreach (Routine routine in routines.ToArray())
            {
                // Killed during the pass, or not yet due.
                if (!routines.Contains(routine) || Time.time < routine.m_fWakeTime)
                {
                    continue;
                }
                if (!Step(routine))
                {
                    routines.Remove(routine);
                }
            }
        }

        void Update()
        {
            if (ReferenceEquals(this, s_Instance))
            {
                Pass(s_UpdateRoutines);
            }
        }

        void LateUpdate()
        {
            if (ReferenceEquals(this, s_Instance))
            {
                Pass(s_LateUpdateRoutines);
            }
        }
    }
}
