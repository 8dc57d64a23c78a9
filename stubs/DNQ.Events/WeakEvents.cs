// Stand-in for the DNQ.Events weak-event library (not served by any package registry).
// Written from its callers in this repository (009 Prinonia.Core, 007 CPSProUI); only the members they call.
// Sources keep their targets through weak references per event name and drop targets that were collected.
using System;
using System.Collections.Generic;

namespace DNQ.Events
{
    public interface IWeakEventTarget
    {
        IComparable TargetFriendlyID { get; }
        void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args);
    }

    public interface IWeakEventSource
    {
        IEnumerable<string> EnumerateWeakEvents();
        void AttachEvent(string eventName, IWeakEventTarget target);
        void DetachEvent(string eventName, IWeakEventTarget target);
    }

    public class WeakEventArgs : EventArgs
    {
        public WeakEventArgs(object realSource, string eventName)
        {
            RealSource = realSource;
            EventName = eventName;
        }

        public object RealSource { get; }
        public string EventName { get; }
    }

    public abstract class WeakEventSource : IWeakEventSource
    {
        private readonly string[] _eventNames;
        private readonly List<WeakReference<IWeakEventTarget>>[] _targets;

        protected WeakEventSource(string[] eventNames)
        {
            _eventNames = eventNames;
            _targets = new List<WeakReference<IWeakEventTarget>>[eventNames.Length];
            for (int i = 0; i < eventNames.Length; i++)
                _targets[i] = new List<WeakReference<IWeakEventTarget>>();
        }

        public IEnumerable<string> EnumerateWeakEvents() => _eventNames;

        public void AttachEvent(string eventName, IWeakEventTarget target)
        {
            var list = ListFor(eventName);
            lock (list)
            {
                list.RemoveAll(wr => !wr.TryGetTarget(out var t) || ReferenceEquals(t, target));
                list.Add(new WeakReference<IWeakEventTarget>(target));
            }
        }

        public void DetachEvent(string eventName, IWeakEventTarget target)
        {
            var list = ListFor(eventName);
            lock (list)
                list.RemoveAll(wr => !wr.TryGetTarget(out var t) || ReferenceEquals(t, target));
        }

        /// <summary>Notifies every live target of the event at <paramref name="index"/>; dead targets are dropped.</summary>
        protected void InvokeListenersForWeakEvent(int index, WeakEventArgs args)
        {
            var list = _targets[index];
            var live = new List<IWeakEventTarget>();
            lock (list)
            {
                list.RemoveAll(wr => !wr.TryGetTarget(out _));
                foreach (var wr in list)
                    if (wr.TryGetTarget(out var t))
                        live.Add(t);
            }
            foreach (var t in live)
                t.WeakEventNotification(this, _eventNames[index], args);
        }

        private List<WeakReference<IWeakEventTarget>> ListFor(string eventName)
        {
            int index = Array.IndexOf(_eventNames, eventName);
            if (index < 0)
                throw new ArgumentException("Unknown weak event: " + eventName, nameof(eventName));
            return _targets[index];
        }
    }

    public static class Helper
    {
        public static bool TryAttachEvent(this IWeakEventSource source, string eventName, IWeakEventTarget target)
        {
            if (source == null || target == null)
                return false;
            try { source.AttachEvent(eventName, target); return true; }
            catch (ArgumentException) { return false; }
        }

        public static bool TryDetachEvent(this IWeakEventSource source, string eventName, IWeakEventTarget target)
        {
            if (source == null || target == null)
                return false;
            try { source.DetachEvent(eventName, target); return true; }
            catch (ArgumentException) { return false; }
        }
    }
}
