using CPSCore.CPS;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using WpfChart;

namespace CPSProUI.ChartController
{
    /// <summary>A marker line drawn on a question (score window end, EDA offset).</summary>
    public class MarkerProperties
    {
        public double Time { get; set; }
        public string Label { get; set; }
        public Brush Brush { get; set; }
        public bool IsDashed { get; set; }
    }

    /// <summary>How a kind of question marker is placed: seconds after the answer, look, and when.</summary>
    public class MarkerConfig
    {
        public double OffsetSeconds { get; set; }
        public string Label { get; set; }
        public Brush Brush { get; set; }
        public bool IsDashed { get; set; }
        public bool Enabled { get; set; }
        public bool ScorableOnly { get; set; }
    }
}

namespace CPSProUI.ChartController.Wpf
{
    /// <summary>
    /// What a channel spinner does to its channel: select it, recenter it, show the channel's
    /// options popup, flag an error on it. None does nothing.
    /// </summary>
    public class ChannelSpinnerActionsDelegate
    {
        public static readonly ChannelSpinnerActionsDelegate None = new ChannelSpinnerActionsDelegate(null, null);

        private readonly ChannelCanvas m_channel;
        private readonly Func<ChannelSpinner, Popup> m_popupFactory;
        private Popup m_popup;

        public ChannelSpinnerActionsDelegate(ChannelCanvas channel, Func<ChannelSpinner, Popup> popupFactory)
        {
            m_channel = channel;
            m_popupFactory = popupFactory;
        }

        public bool IsChannelSelected => m_channel != null && m_channel.IsSelected;

        public Popup GetOptionsPopup(ChannelSpinner spinner)
        {
            m_popup = m_popupFactory?.Invoke(spinner);
            return m_popup;
        }

        public void SelectChannel(ChannelSpinner spinner)
        {
            m_channel?.Select((Keyboard.Modifiers & ModifierKeys.Control) != 0);
        }

        public void RecenterChannel(ChannelSpinner spinner)
        {
            m_channel?.ForceRecenterNow();
        }

        public void ToggleError(bool isError)
        {
            if (m_channel != null) m_channel.IsFlatline = isError;
        }

        public void Reset()
        {
            if (m_popup != null) m_popup.IsOpen = false;
            m_popup = null;
        }
    }

    /// <summary>The spinner's gain is the channel's visual gain.</summary>
    public class SpinnerToGainConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToDouble(value);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => System.Convert.ToDouble(value);
    }

    /// <summary>Centres the spinner (the parameter) on the channel's vertical offset.</summary>
    public class SpinnerTopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => System.Convert.ToDouble(value) - HalfHeight(parameter);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => System.Convert.ToDouble(value) + HalfHeight(parameter);
        private static double HalfHeight(object spinner) => spinner is FrameworkElement fe && !double.IsNaN(fe.ActualHeight) ? fe.ActualHeight / 2 : 0;
    }

    /// <summary>
    /// The spinner's check box shows or hides the channel (the parameter) and keeps the model's
    /// visibility in step, which marks the chart changed.
    /// </summary>
    public class ChannelVisibilityConverter : IValueConverter
    {
        private readonly CPSCore.CPS.Chart m_chart;

        public ChannelVisibilityConverter(CPSCore.CPS.Chart chart)
        {
            m_chart = chart;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = value as bool? ?? false;
            if (parameter is CPSCore.CPS.Channel channel && m_chart != null && channel.IsVisible != visible)
                channel.IsVisible = visible;
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility v && v == Visibility.Visible;
        }
    }
}
