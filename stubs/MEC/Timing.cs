// Replacement for the MEC ("More Effective Coroutines") plug-in, which is outside code: only what the scripts use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public enum Segment { Update, LateUpdate }

    public struct CoroutineHandle
    {
        public readonly int id;
        public CoroutineHandle(int id) { this.id = id; }
    }

    public class Timing : MonoBehaviour
    {
        class Routine { public IEnumerator<float> it; public float wake; }

        static Timing instance;
        static int lastId;
        static readonly List<Routine> updateList = new List<Routine>(), lateList = new List<Routine>();

        public static CoroutineHandle RunCoroutine(IEnumerator<float> c, Segment s = Segment.Update)
        {
            if (ReferenceEquals(instance, null)) instance = new GameObject("Timing").AddComponent<Timing>();
            var h = new CoroutineHandle(++lastId);
            if (c == null) return h;
            var r = new Routine { it = c };
            if (Step(r)) (s == Segment.Update ? updateList : lateList).Add(r);
            return h;
        }

        public static float WaitForSeconds(float s) => Time.time + s;

        // Called from Host.Clear: every coroutine dropped, a new Timing object made on next use.
        public static void KillAll()
        {
            updateList.Clear();
            lateList.Clear();
            instance = null;
        }

        static bool Step(Routine r)
        {
            try
            {
                if (!r.it.MoveNext()) return false;
                r.wake = r.it.Current;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Timing: coroutine dropped after an exception: " + e);
                return false;
            }
        }

        static void Pass(List<Routine> list)
        {
            // a snapshot: coroutines started during the pass wait for the next one
            foreach (var r in list.ToArray())
            {
                if (!list.Contains(r)) continue; // killed during the pass
                if (Time.time < r.wake) continue;
                if (!Step(r)) list.Remove(r);
            }
        }

        void Update() { if (ReferenceEquals(this, instance)) Pass(updateList); }
        void LateUpdate() { if (ReferenceEquals(this, instance)) Pass(lateList); }
    }
}
