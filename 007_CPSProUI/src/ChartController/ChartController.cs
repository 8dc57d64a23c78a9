using CPSCore.CPS;
using CPSProUI.Services;
using Prinonia.Polygraph;
using System;

namespace CPSProUI.ChartController
{
    /// <summary>
    /// Base of the recorders and the player: binds a chart model to its view. A given chart is
    /// loaded into the view; a recorder starts with no chart and fills the view from the device.
    /// </summary>
    public abstract class ChartController
    {
        protected ChartController(Chart model, IViewChart view)
        {
            Model = model;
            View = view;
            if (model != null && view is Wpf.ChartControl chartControl)
            {
                Wpf.WpfViewFactory.LoadChart(chartControl, model);
            }
        }

        public IViewChart View { get; private set; }

        public Chart Model { get; private set; }

        /// <summary>Sample count of the longest channel; set by the subclass.</summary>
        public int MaxDataPoints { get; protected set; }

        public static ChartController CreatePlayer(Chart chart, IViewChart view)
        {
            return new ChartPlayer(chart, view);
        }

        public static ChartRecorderBase CreateRecorder(ChartRecorderOptions options, IPolygraphDevice device, IPolygraphDeviceService polygraphSvc, IViewChart view)
        {
            return new ChartRecorder(options, view, device, polygraphSvc);
        }

        public static ChartRecorderBase CreateFnCheckRecorder(ChartRecorderOptions options, IPolygraphDevice device, IPolygraphDeviceService polygraphSvc, IViewChart view)
        {
            return new FnCheckChartRecorder(options, view, device, polygraphSvc);
        }
    }

    /// <summary>
    /// Raised when recording or calibration starts while no channel is enabled in the preferences.
    /// </summary>
    public class NoChannelsConfiguredException : Exception
    {
        public NoChannelsConfiguredException()
            : base("No channels are enabled for recording.")
        {
        }
    }
}
