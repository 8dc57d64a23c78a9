/*
 * Keeps a process-wide registry of live charts, channels and subjects, with one list of weak
 * references per type. The lists therefore never keep an object alive. Track adds an object once,
 * matching by reference identity, and removes entries for objects already collected while it
 * scans. Prune performs that same removal across all three lists without adding anything.
 */
using System;
using System.Collections.Generic;

namespace CPSCore
{
    /// <summary>
    /// Keeps track of any CPS.Subject, CPS.Channel, or CPS.Chart that was created
    /// </summary>
    public class ObjTracker
    {
        /// <summary>
        /// Created eagerly when the class is first used; the private constructor means Instance is
        /// the only way to reach it.
        /// </summary>
        private static ObjTracker _instance = new ObjTracker();
        private ObjTracker() { }
        public static ObjTracker Instance { get { return _instance; } }

        /// <summary>
        /// An entry counts as dead once IsAlive is false or Target is null; dead entries are
        /// removed only during Track or Prune.
        /// </summary>
        private List<WeakReference> charts = new List<WeakReference>();
        private List<WeakReference> channels = new List<WeakReference>();
        private List<WeakReference> subjects = new List<WeakReference>();

        public void Track(CPS.Chart obj)
        {
            if (obj == null)
            {
                return;
            }
            else
            {
                // add object to list if its not already in there
                bool found = false;
                // Walks backwards so that RemoveAt does not shift entries not yet visited. The
                // loop keeps going after a match so that the whole list gets pruned.
                for (int i = charts.Count - 1; i >= 0; i--)
                {
                    WeakReference reference = charts[i];
                    if (!reference.IsAlive || reference.Target == null)
                    {
                        charts.RemoveAt(i);
                        continue;
                    }
                    // Matching is by reference identity, so two distinct but equal objects are
                    // both tracked.
                    if (object.ReferenceEquals(reference.Target, obj))
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    charts.Add(new WeakReference(obj));
                }
            }
        }
        public void Track(CPS.Channel obj)
        {
            if (obj == null)
            {
                return;
            }
            else
            {
                // add object to list if its not already in there
                bool found = false;
                // Same scan-and-prune as the chart list.
                for (int i = channels.Count - 1; i >= 0; i--)
                {
                    WeakReference reference = channels[i];
                    if (reference != null)
                    {
                        if (!reference.IsAlive || reference.Target == null)
                        {
                            channels.RemoveAt(i);
                            continue;
                        }
                        if (object.ReferenceEquals(reference.Target, obj))
                        {
                            found = true;
                        }
                    }
                }
                if (!found)
                {
                    channels.Add(new WeakReference(obj));
                }
            }
        }
        public void Track(CPS.Subject obj)
        {
            if (obj == null)
            {
                return;
            }
            else
            {
                // add object to list if its not already in there
                bool found = false;
                // Same scan-and-prune as the chart list.
                for (int i = subjects.Count - 1; i >= 0; i--)
                {
                    WeakReference reference = subjects[i];
                    if (!reference.IsAlive || reference.Target == null)
                    {
                        subjects.RemoveAt(i);
                        continue;
                    }
                    if (object.ReferenceEquals(reference.Target, obj))
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    subjects.Add(new WeakReference(obj));
                }
            }
        }

        /// <summary>
        /// Use this to drop collected objects without tracking a new one; order across the three
        /// lists does not matter.
        /// </summary>
        public void Prune()
        {
            for (int i = subjects.Count - 1; i >= 0; i--)
            {
                WeakReference reference = subjects[i];
                if (!reference.IsAlive || reference.Target == null)
                {
                    subjects.RemoveAt(i);
                    continue;
                }
            }
            for (int i = charts.Count - 1; i >= 0; i--)
            {
                WeakReference reference = charts[i];
                if (!reference.IsAlive || reference.Target == null)
                {
                    charts.RemoveAt(i);
                    continue;
                }
            }
            for (int i = channels.Count - 1; i >= 0; i--)
            {
                WeakReference reference = channels[i];
                if (!reference.IsAlive || reference.Target == null)
                {
                    channels.RemoveAt(i);
                    continue;
                }
            }
        }
    }
}
