/*
 * Wraps a chart selection together with the channel it came from. Start and End are read from the
 * selection on each access, while the channel stays as set at construction.
 */
namespace CPSProUI.ChartController.Wpf
{
    internal class ViewSelectionImpl : IViewSelection
    {
        #region *** Data Members ***

        WpfChart.ChartSelection m_selection;
        IViewChannel m_channel;

        #endregion // *** Data Members ***

        #region *** Constructors ***

        internal ViewSelectionImpl(WpfChart.ChartSelection selection, IViewChannel source)
        {
            m_selection = selection;
            m_channel = source;
        }

        #endregion // *** Constructors ***

        #region *** Public Members ***

        public IViewChannel Channel { get { return m_channel; } }

        public int Start { get { return (m_selection.SelectionStart); } }

        public int End { get { return (m_selection.SelectionEnd); } }

        #endregion // *** Public Members ***
    }
}
