/*
 * Base node of a processing tree: each node registers itself with the source it was built on, and
 * a value pushed into the root flows depth-first through every registered observer. For each
 * sample, a node runs its own AddDataPoint unless IsPassthrough is set, forwards the result to its
 * observers in registration order, and only then raises Tracer. Reset walks the same tree, and
 * DetachFromSource unlinks a node from its parent.
 */
using System;
using System.Collections.Generic;

namespace Prinonia.Polygraph.Inputs
{
    public abstract class InputSource
    {
        public delegate void DataTracer(InputSource instance, double valueIn, double valueOut);
        /// <summary>
        /// Raised after every observer has processed the value, with the value before and after
        /// this node; exceptions thrown by handlers are swallowed.
        /// </summary>
        public event DataTracer Tracer;

        public InputSource(InputSource source)
        {
            IsPassthrough = false;
            PreviousSource = source;
            if (PreviousSource != null)
            {
                // This is the same lock that OnDataAdded, Reset and DetachFromSource hold while
                // they walk the list.
                lock (PreviousSource._observers)
                {
                    PreviousSource._observers.Add(new Observer(this));
                }
            }
        }

        /// <summary>
        /// When true, AddDataPoint is skipped, so the node's own state is not updated and the
        /// incoming value reaches observers and Tracer unchanged.
        /// </summary>
        public bool IsPassthrough
        {
            get;
            set;
        }

        #region Abstract Methods

        protected abstract double AddDataPoint(double originalData);

        protected abstract void OnReset();

        #endregion //-- Abstract Methods -- //

        #region Observer Helper Class

        protected class Observer
        {
            public Observer(InputSource instance)
            {
                Instance = instance;
                RequiresOriginalData = false;
            }

            public InputSource Instance;

            public bool RequiresOriginalData;
        }

        #endregion //-- Observer Helper Class -- //

        #region Filter Methods

        private List<Observer> _observers = new List<Observer>();

        /// <summary>
        /// Add a data point to the filter.
        /// </summary>
        /// <param name="data">The data point.</param>
        internal void AddDataPointInternal(double originalData)
        {
            double filteredData = originalData;

            if (!IsPassthrough)
                filteredData = AddDataPoint(originalData);

            OnDataAdded(filteredData, originalData);

        }

        public void Reset(bool propagateToObservers)
        {
            OnReset();

            if (propagateToObservers)
            {
                lock (_observers)
                {
                    // Each observer resets with the same flag, so the whole subtree below this
                    // node is reset.
                    foreach (var observer in _observers)
                        observer.Instance.Reset(propagateToObservers);
                }
            }
        }

        protected void OnDataAdded(double processedData, double originalData)
        {
            // The lock is held while every downstream node processes the value, so that whole
            // nested pass runs under this node's lock.
            lock (_observers)
            {
                foreach (var observerItem in _observers)
                {
                    observerItem.Instance.AddDataPointInternal(processedData);
                }
            }

            try
            {
                if (Tracer != null)
                {
                    Tracer(this, originalData, processedData);
                }
            }
            catch
            {
            }
        }

        public InputSource GetRootSource()
        {
            InputSource root = this;

            while (root.PreviousSource != null)
                root = root.PreviousSource;

            return root;
        }

        public InputSource PreviousSource { get; private set; }

        public void DetachFromSource()
        {
            if (PreviousSource == null)
                return;

            lock (PreviousSource._observers)
            {
                // Walks backwards so that RemoveAt does not shift entries still to be checked, and
                // removes every entry for this node.
                for (int i = PreviousSource._observers.Count - 1; i >= 0; --i)
                {
                    if (PreviousSource._observers[i].Instance == this)
                        PreviousSource._observers.RemoveAt(i);
                }
                PreviousSource = null;
                // Besides leaving its parent, the node drops its own observers and Tracer
                // handlers, so nothing downstream receives data through it any more; those
                // observers still keep their PreviousSource link to it.
                _observers.Clear();
                Tracer = null;
            }
        }

        [Obsolete("Use the new DetachFromSource() without parameters. The parameter doesn't do anything anymore")]
        public void DetachFromSource(bool include)
        {
            DetachFromSource();
        }
        #endregion
    }
}
