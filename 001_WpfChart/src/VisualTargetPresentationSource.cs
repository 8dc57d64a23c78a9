using System.Windows;
using System.Windows.Media;

namespace WpfChart
{
    /// <summary>
    /// Lets a visual tree render through a HostVisual by way of a VisualTarget, giving that tree
    /// its own presentation source for layout and Loaded events.
    /// </summary>
    public class VisualTargetPresentationSource : PresentationSource
    {
        private VisualTarget _visualTarget;
        private bool _isDisposed;

        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            _visualTarget = new VisualTarget(hostVisual);
            // Registers this source; Dispose undoes the registration with RemoveSource.
            AddSource();
        }

        public Size DesiredSize { get; private set; }

        public override Visual RootVisual
        {
            get
            {
                return _visualTarget.RootVisual;
            }
            set
            {
                Visual oldRoot = _visualTarget.RootVisual;

                // Set the root visual of the VisualTarget.  This visual will
                // now be used to visually compose the scene.
                _visualTarget.RootVisual = value;

                // Tell the PresentationSource that the root visual has
                // changed.  This kicks off a bunch of stuff like the
                // Loaded event.
                RootChanged(oldRoot, value);

                // Kickoff layout...
                UIElement rootElement = value as UIElement;

                if (rootElement != null)
                {
                    // Measures with unlimited space so the root takes its natural size, then
                    // arranges it at exactly that size.
                    rootElement.Measure(new Size(double.PositiveInfinity,
                            double.PositiveInfinity));
                    rootElement.Arrange(new Rect(rootElement.DesiredSize));
                    DesiredSize = rootElement.DesiredSize;
                }
                else
                {
                    // A root that is not a UIElement gets no layout, so the reported size is zero.
                    this.DesiredSize = new Size(0, 0);
                }
            }
        }

        protected override CompositionTarget GetCompositionTargetCore()
        {
            return _visualTarget;
        }

        public override bool IsDisposed
        {
            get { return _isDisposed; }
        }

        /// <summary>
        /// This is not IDisposable, so callers must call it explicitly to unregister the source.
        /// </summary>
        internal void Dispose()
        {
            RemoveSource();
            _isDisposed = true;
        }
    }
}
