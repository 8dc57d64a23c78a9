/*
 * Adapts a score-window visual and its score model to the view interfaces. The times, indices and
 * Min/Max range are read straight from the visual on each access. Once disposed, the object drops
 * both references, and every accessor then throws ObjectDisposedException instead of failing on a
 * null reference.
 */
using System;

namespace CPSProUI.ChartController.Wpf
{
    internal sealed class ViewScoreWindowImpl : IViewScoreWindow, IViewElement<WpfChart.ScoreWindowVisualBase, Prinonia.Polygraph.Analysis.Score>, IDisposable
    {
        WpfChart.ScoreWindowVisualBase m_visual;
        Prinonia.Polygraph.Analysis.Score m_model;

        bool _isDisposed;

        public ViewScoreWindowImpl(WpfChart.ScoreWindowVisualBase visual, Prinonia.Polygraph.Analysis.Score model)
        {
            m_visual = visual;
            m_model = model;
        }

        /// <summary>
        /// Returns this same object typed as the generic element interface; no wrapper is created.
        /// </summary>
        public IViewElement<WpfChart.ScoreWindowVisualBase, Prinonia.Polygraph.Analysis.Score> AsIViewElement()
        {
            return this;
        }

        /// <summary>
        /// Read live from the visual rather than copied, so it follows later changes to the window.
        /// </summary>
        public int StartTime
        {
            get
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                return m_visual.StartTime;
            }
        }

        public int StartIndex
        {
            get
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                return m_visual.StartIndex;
            }
        }

        public int EndTime
        {
            get
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                return m_visual.EndTime;
            }
        }

        public int EndIndex
        {
            get
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                return m_visual.EndIndex;
            }
        }

        public double Min
        {
            get
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                return m_visual.Min;
            }
            set
            {
                // Writes go straight to the visual; nothing here checks the value against Max.
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                m_visual.Min = value;
            }
        }

        public double Max
        {
            get
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                return m_visual.Max;
            }
            set
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                m_visual.Max = value;
            }
        }

        public WpfChart.ScoreWindowVisualBase Visual
        {
            get
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                return m_visual;
            }
        }

        public Prinonia.Polygraph.Analysis.Score Model
        {
            get
            {
                if (_isDisposed) throw new ObjectDisposedException("Attempted to access a disposed ViewScoreWindowImpl object");
                return m_model;
            }
        }

        #region *** IDisposable Implementation ***

        /// <summary>
        /// Runs the cleanup with managed references and tells the runtime to skip the finalizer,
        /// which would otherwise only set the flag again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only the first explicit dispose clears the references. A finalizer call only sets
            // the flag, and a second Dispose changes nothing.
            if (disposing && !_isDisposed)
            {
                m_visual = null;
                m_model = null;
            }
            _isDisposed = true;
        }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~ViewScoreWindowImpl()
        {
            Dispose(false);
        }

        #endregion // *** IDisposable Implementation ***
    }
}
