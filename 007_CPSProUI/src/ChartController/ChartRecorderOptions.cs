/*
 * Bundles the recording settings (the collected channel set and three support flags) with a
 * forwarding IChartRecordingProvider, so one object can be handed to code that expects a provider.
 * The constructor sets only the channels and the delegate. The three flags start as false until a
 * caller assigns them.
 */
using Prinonia.Core;
using System;
using System.Collections.Generic;

namespace CPSProUI.ChartController
{
    // All delegate methods call the analogous delegate method in Delegate (if it exists).
    public class ChartRecorderOptions : IChartRecordingProvider
    {
        public ChartRecorderOptions(CollectChannelTypes channels, IChartRecordingProvider recorder)
        {
            // The recorder may be null. In that case each callback below does nothing and raises
            // no error.
            Delegate = recorder;
            Channels = channels;
        }

        public CollectChannelTypes Channels { get; set; }

        /// <summary>
        /// This flag and the two below are plain settable values. They are never read in this
        /// class, and each keeps its default of false unless set after construction.
        /// </summary>
        public bool ActivityHubSupported { get; set; }

        public bool SubjectMicrophoneAutoResponseSupported { get; set; }

        public bool SecondaryActivityMonitorSupported { get; set; }

        public void OnCalibrationStarted()
        {
            Delegate?.OnCalibrationStarted();
        }

        public void OnCalibrationEnded(CalibrationData data)
        {
            Delegate?.OnCalibrationEnded(data);
        }

        public void OnDeviceConnected()
        {
            Delegate?.OnDeviceConnected();
        }

        public void OnDeviceDisconnected()
        {
            Delegate?.OnDeviceDisconnected();
        }

        public void OnRecordingStarted()
        {
            Delegate?.OnRecordingStarted();
        }

        public void OnRecordingStopped(bool aborted)
        {
            // The aborted flag is passed on unchanged. This lets the delegate tell a user abort
            // from a normal stop.
            Delegate?.OnRecordingStopped(aborted);
        }

        public void OnChannelAdded(IViewChannel channel)
        {
            Delegate?.OnChannelAdded(channel);
        }

        public void OnPressureUpdate(double pressure)
        {
            Delegate?.OnPressureUpdate(pressure);
        }

        public void OnPulseRateUpdate(double pulse)
        {
            Delegate?.OnPulseRateUpdate(pulse);
        }

        public void OnEDAUpdateResistance(double resistanceValue)
        {
           Delegate?.OnEDAUpdateResistance(resistanceValue);
        }

        public void OnEDAUpdateConductance(double conductanceValue)
        {
            Delegate?.OnEDAUpdateConductance(conductanceValue);
        }

        /// <summary>
        /// Both set references are forwarded as they are, so the delegate sees the very same set
        /// instances the caller passed.
        /// </summary>
        public void OnIncompatibleChannelAreas(string channel, ISet<string> areasSelected, ISet<string> areasAllowed)
        {
            Delegate?.OnIncompatibleChannelAreas(channel, areasSelected, areasAllowed);
        }

        public void OnChannelConfigurationError(string channel, ChannelConfigError error)
        {
            Delegate?.OnChannelConfigurationError(channel, error);
        }

        /// <summary>
        /// Assigning this at any time redirects every later callback, and setting it to null
        /// silences them.
        /// </summary>
        public IChartRecordingProvider Delegate { get; set; }
    }
}
