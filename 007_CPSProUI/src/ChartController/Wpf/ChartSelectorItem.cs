/*
 * Combo-box entry that carries one chart of the subject and reports each change of its viewing
 * flag to a handler given at construction. The owning view builds one item per chart and marks the
 * primary one. It keeps Control pointing at the chart control the item shows, so that deselecting
 * the item can find that control and remove it.
 */
using System.Windows;
using System.Windows.Markup;
using CPSProUI;
using System.Windows.Controls;
using Prinonia.Controls;

namespace CPSProUI.ChartController.Wpf
{
    public class ChartSelectorItem : ComboBoxItem
    {
        public delegate void OnChartSelectorChanged(ChartSelectorItem item);
        /// <summary>
        /// Handler passed to the constructor. It is called with this item each time
        /// IsSelectedForViewing changes value.
        /// </summary>
        OnChartSelectorChanged m_delegate;

        public ChartSelectorItem(CPSCore.CPS.Chart chart, OnChartSelectorChanged del)
        {
            // The label is taken once, when the item is created, and is not refreshed afterwards.
            this.Content = Global.GetChartHeaderLabel(chart);
            this.Chart = chart;

            m_delegate = del;
        }

        #region *** Dependency Properties ***

        /// <summary>
        /// WPF runs the change callback only when the effective value differs, so setting true
        /// twice notifies once. The default of false means a new item starts out not shown.
        /// </summary>
        public static DependencyProperty IsSelectedForViewingProperty = DependencyProperty.Register(
                "IsSelectedForViewing",
                typeof(bool),
                typeof(ChartSelectorItem),
                new PropertyMetadata(false,
                    new PropertyChangedCallback(OnIsSelectedForViewingChanged)));

        public bool IsSelectedForViewing
        {
            get { return (bool)base.GetValue(IsSelectedForViewingProperty); }
            set { base.SetValue(IsSelectedForViewingProperty, value); }
        }

        private static void OnIsSelectedForViewingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartSelectorItem item = d as ChartSelectorItem;
            // The handler runs after the new value is stored, so reading IsSelectedForViewing
            // inside it gives the new value.
            item.m_delegate(item);
        }

        /// <summary>
        /// Plain marker with no change callback; setting it notifies nobody.
        /// </summary>
        public static DependencyProperty IsPrimaryChartProperty = DependencyProperty.Register(
                "IsPrimaryChart",
                typeof(bool),
                typeof(ChartSelectorItem),
                new PropertyMetadata(false));

        public bool IsPrimaryChart
        {
            get { return (bool)base.GetValue(IsPrimaryChartProperty); }
            set { base.SetValue(IsPrimaryChartProperty, value); }
        }

        #endregion // *** Dependency Properties ***

        public CPSCore.CPS.Chart Chart { get; private set; }

        /// <summary>
        /// The owner sets this when the chart is shown and sets it back to null when the chart is
        /// removed. It stays null for charts that were never shown.
        /// </summary>
        public ChartControl Control { get; set; }
    }
}
