/*
 * Feeds samples from a wrapped input source into a chart canvas through a proxy that is supplied
 * when the canvas connects. Each sample passes through AddDataPoint, which forwards a
 * gain/offset-scaled copy to the proxy and returns the raw value unchanged to the source pipeline.
 * Every method that reaches the proxy turns a NullReferenceException, such as one from calling it
 * before Connected or after Disconnected, into an InvalidOperationException.
 */
using System;
using Prinonia.Polygraph.Inputs;
using static WpfChart.ChannelCanvas;
using WpfChart;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Provides a wrapper around an input soruce to allow for storing and rendering data. 
    /// This class provides additional features over TracerProvider, which manages display/trace option only.
    /// </summary>
    public class InputSourceChannelCanvasDataProvider : InputSource, IChannelDataProvider
    {
        /// <summary>
        /// Counts the zero points sent since construction or the last reset; once the count reaches
        /// 100, real data is forwarded.
        /// </summary>
        private int _count;
        /// <summary>
        /// A gain of 1 and an offset of 0 start as identity scaling.
        /// </summary>
        public InputSourceChannelCanvasDataProvider(InputSource source) : base(source)
        {
            _count = 0;
            ValueGain = 1.0;
            ValueOffset = 0.0;
        }

        /// <summary>
        /// A delegate providing communication back to the ChannelCanvas to which this provider is bound
        /// </summary>
        protected IChannelDataProxy ChannelProxy { get; private set; }

        void IChannelDataProvider.Connected(IChannelDataProxy channelProxy)
        {
            ChannelProxy = channelProxy;
            IsConnected = true;
        }

        void IChannelDataProvider.Disconnected()
        {
            ChannelProxy = null;
            base.DetachFromSource(true);
            IsConnected = false;
        }

        public bool IsConnected { get; private set; }

        public double ValueGain { get; set; }
        public double ValueOffset { get; set; }

        protected override double AddDataPoint(double originalData)
        {
            // Each of the first 100 samples is replaced by 0.0 on the canvas, so one point is
            // still added per sample and the trace keeps pace with the input.
            if (_count < 100)
            {
                // discard early data ..
                try
                {
                    ChannelProxy.AddSingleDataPoint((0.0));
                    _count += 1;
                }
                catch (NullReferenceException ex)
                {
                    throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", ex);
                }
            }
            else
            {
                try
                {
                    // Scaling subtracts the offset before applying the gain: with offset 2 and
                    // gain 0.5, a sample of 10 is drawn as 4.
                    ChannelProxy.AddSingleDataPoint((originalData - ValueOffset) * ValueGain);
                }
                catch (NullReferenceException ex)
                {
                    throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", ex);
                }
            }
            return originalData;
        }

        protected override void OnReset()
        {
            try
            {
                // Resetting the counter means the next 100 samples after a reset are zeroed again.
                this._count = 0;
                ChannelProxy.ClearAllDataPoints();
            }
            catch (NullReferenceException ex)
            {
                throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", ex);
            }
        }

        /// <summary>
        /// Uses this provider's own ValueGain and ValueOffset, so replaced ranges match the live
        /// scaling; InsertDataRange instead takes gain and offset from the caller.
        /// </summary>
        public virtual void ReplaceDataRange(double[] data, int destinationIndex, int count, int sourceFrequency)
        {
            try
            {
                ChannelProxy.ReplaceDataRange(data, destinationIndex, count, sourceFrequency, ValueGain, ValueOffset);
            }
            catch (NullReferenceException ex)
            {
                throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", ex);
            }
        }

        public void InsertDataRange(double[] data, int destinationIndex, int count, int sourceFrequency, double gain, double offset)
        {
            try
            {
                ChannelProxy.InsertDataRange(data, destinationIndex, count, sourceFrequency, gain, offset);
            }
            catch (NullReferenceException ex)
            {
                throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", ex);
            }
        }

        public override string ToString()
        {
            return string.Format("ChannelDataProvider [G: {0}, O: {1}]", ValueGain, ValueOffset);
        }
    }
}
