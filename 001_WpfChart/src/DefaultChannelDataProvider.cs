/*
 * Forwards data edits to the channel proxy handed over by Connected, and drops the proxy again on
 * Disconnected, with IsConnected following both calls. Each data method calls the proxy directly.
 * A NullReferenceException from that call is turned into an InvalidOperationException wrapping it,
 * which is what a caller sees before Connected or after Disconnected.
 */
using System;

namespace WpfChart
{
    public class DefaultChannelDataProvider : IChannelDataProvider
    {
        /// <summary>
        /// Implemented explicitly, so only code holding an IChannelDataProvider reference can
        /// connect or disconnect the provider.
        /// </summary>
        void IChannelDataProvider.Connected(ChannelCanvas.IChannelDataProxy channelProxy)
        {
            ChannelProxy = channelProxy;
            IsConnected = true;
        }

        protected ChannelCanvas.IChannelDataProxy ChannelProxy { get; private set; }

        void IChannelDataProvider.Disconnected()
        {
            ChannelProxy = null;
            IsConnected = false;
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// AddSingleDataPoint and ReplaceDataRange are virtual so subclasses can intercept them;
        /// InsertDataRange and ClearAllDataPoints are not.
        /// </summary>
        public virtual void AddSingleDataPoint(double d)
        {
            try
            {
                ChannelProxy.AddSingleDataPoint(d);
            }
            catch(NullReferenceException e)
            {
                // A NullReferenceException raised inside the proxy call is also reported as this
                // not-connected error.
                throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", e);
            }
        }

        public virtual void ReplaceDataRange(double[] data, int destinationIndex, int count, int sourceFrequency, double applyGain, double applyOffset)
        {
            try
            {
                ChannelProxy.ReplaceDataRange(data, destinationIndex, count, sourceFrequency, applyGain, applyOffset); 
            }
            catch(NullReferenceException e)
            {
                throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", e);
            }
        }

        public void InsertDataRange(double[] data, int destinationIndex, int count, int sourceFrequency, double applyGain, double applyOffset)
        {
            try
            {
                ChannelProxy.InsertDataRange(data, destinationIndex, count, sourceFrequency, applyGain, applyOffset);
            }
            catch (NullReferenceException e)
            {
                throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", e);
            }
        }

        public void ClearAllDataPoints()
        {
            try
            {
                ChannelProxy.ClearAllDataPoints();
            }
            catch (NullReferenceException e)
            {
                throw new InvalidOperationException("This provider is not connected. Please ensure the provider is connected to a channel before calling this method", e);
            }
        }
    }
}
