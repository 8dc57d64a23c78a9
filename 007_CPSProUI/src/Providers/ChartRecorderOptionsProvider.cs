/*
 * Turns the user's configuration into the set of channels a chart recording will collect, plus
 * three device capability flags. The channel set is computed by a static method because it must be
 * ready for the base constructor call, before the instance exists. The capability flags are set
 * afterwards from the same device checks. Most channel groups are gated by a
 * "channels.<name>.collect" flag and then pick one bit by the "channels.<name>.source" value.
 * Problems with the secondary activity monitor are reported to the recorder through its callbacks
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using Prinonia.Polygraph.Inputs;
using Prinonia.Polygraph.Analysis;
using Prinonia.Core.Config;

namespace CPSProUI.Providers
{
    internal class ChartRecorderOptionsProvider : CPSProUI.ChartController.ChartRecorderOptions
    {
        public ChartRecorderOptionsProvider(IReadOnlyConfig config, CPSProUI.ChartController.IChartRecordingProvider recorder)
            : base(GetConfiguredChannels(config, recorder), recorder)
        {
            // The capability flags are evaluated again here with the same helpers used while
            // building the channel set, so both agree for a given config.
            ActivityHubSupported = IsActivityHubSupported(config);
            SecondaryActivityMonitorSupported = IsSecondaryActivityMonitorSupported(config);
            SubjectMicrophoneAutoResponseSupported = IsSubjectMicrophoneAutoResponseSupported(config);
        }

        /// <summary>
        /// Builds the flags by OR-ing one bit per enabled channel into a value that starts at None.
        /// When a group's collect flag is set but its source matches none of the expected values,
        /// no bit is added and no error is reported. For example, thoracic collect true with source
        /// "Piezo" matches "piezo" case-insensitively and adds ThoracicRespirationPiezo.
        /// </summary>
        private static CPSProUI.ChartController.CollectChannelTypes GetConfiguredChannels(IReadOnlyConfig config, CPSProUI.ChartController.IChartRecordingProvider recorder)
        {
            var collectChannels = CPSProUI.ChartController.CollectChannelTypes.None;

            Log.LogMessage("Creating new chart recorder options based on current user config");

            if (config.GetBoolean("channels.thoracic-respiration.collect"))
            {
                if (IsSourceSelected(config, "thoracic-respiration", "piezo"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.ThoracicRespirationPiezo;
                }
                else if (IsSourceSelected(config, "thoracic-respiration", "pneumatic"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.ThoracicRespirationPneumatic;
                }
            }

            if (config.GetBoolean("channels.abdominal-respiration.collect"))
            {
                if (IsSourceSelected(config, "abdominal-respiration", "piezo"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.AbdominalRespirationPiezo;
                }
                else if (IsSourceSelected(config, "abdominal-respiration", "pneumatic"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.AbdominalRespirationPneumatic;
                }
            }

            if (config.GetBoolean("channels.electrodermal.collect"))
            {
                if (IsSourceSelected(config, "electrodermal", "conductance"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.SkinConductance;
                }
                else if (IsSourceSelected(config, "electrodermal", "resistance"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.SkinResistance;
                }
            }

            if (config.GetBoolean("channels.cuff-pressure.collect"))
            {
                if (IsSourceSelected(config, "cuff-pressure", "arm"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.BloodPressure;
                }
                else if (IsSourceSelected(config, "cuff-pressure", "finger"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.FingerCuff;
                }
            }

            // The plethysmograph and activity monitor have no source choice, so their collect flag
            // alone adds the bit.
            if (config.GetBoolean("channels.plethysmograph.collect"))
            {
                collectChannels |= CPSProUI.ChartController.CollectChannelTypes.Plethysmograph;
            }

            if (config.GetBoolean("channels.activity-monitor.collect"))
            {
                collectChannels |= CPSProUI.ChartController.CollectChannelTypes.ActivityMonitor;
            }

            // For the aux group the "aux2" source adds Aux2_Undefined, separate from the Aux2 bits
            // the activity monitor section below may add.
            if (config.GetBoolean("channels.aux.collect"))
            {
                if (IsSourceSelected(config, "aux", "aux1"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.Aux1;
                }
                else if (IsSourceSelected(config, "aux", "aux2"))
                {
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.Aux2_Undefined;
                }
            }

            // Voice collection always adds the subject channel; the examiner channel is added as
            // well only when the device cannot mark responses automatically from the subject
            // microphone.
            if (config.GetBoolean("channels.voice.collect"))
            {
                if (IsSubjectMicrophoneAutoResponseSupported(config))
                {
                    Log.LogMessage("Subject microphone supported on current device for automatically marking responses; enabling subject voice channel");
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.SubjectVoice;
                }
                else
                {
                    Log.LogMessage("Subject microphone NOT supported on current device for automatically marking responses; enabling both subject and examiner voice channels");
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.SubjectVoice;
                    collectChannels |= CPSProUI.ChartController.CollectChannelTypes.ExaminerVoice;
                }
            }

            // The recording-device setting decides which branch runs. The hub branch reads only
            // the area and component flags, not channels.activity-monitor2.collect.
            if (IsActivityHubSupported(config))
            {
                string source = config.GetString("channels.activity-monitor2.area");
                // A non-hub area is reported as incompatible, but processing continues;
                // ShouldCollectActivityHub then sees the same non-hub area, so no hub bit is
                // added. A null area also compares unequal to "hub".
                if (string.Compare(source, "hub", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    recorder.OnIncompatibleChannelAreas("activity-monitor2", new HashSet<string> { source }, new HashSet<string> {"hub"});
                }

                if (ShouldCollectActivityHub(config))
                {
                    // Even with the hub selected, the bit is added only when at least one of its
                    // six component flags is on; otherwise NoAreaEnabled is reported.
                    if (AnyActivityMonitorAreasEnabled(config, "activity-hub"))
                    {
                        collectChannels |= CPSProUI.ChartController.CollectChannelTypes.Aux2_ActivityHub;
                    }
                    else
                    {
                        recorder.OnChannelConfigurationError("activity-monitor2", CPSProUI.ChartController.ChannelConfigError.NoAreaEnabled);
                        Log.LogMessage("ActivityMonitor2 collection disabled: secondary activity monitor not supported on current device  and no components enabled for the activity hub");
                    }
                }
                else
                {
                    Log.LogMessage("ActivityMonitor2 collection disabled: secondary activity monitor not supported on current device  and activity hub was not selected as source");
                }
            }
            else if (IsSecondaryActivityMonitorSupported(config))
            {
                // Outside the hub branch, the secondary monitor needs its collect flag, and the
                // area picks one of three sensor bits, compared ignoring case.
                if (config.GetBoolean("channels.activity-monitor2.collect"))
                {
                    Log.LogMessage("ActivityMonitor2 collection was requested; checking source and components");
                    string source = config.GetString("channels.activity-monitor2.area");
                    if (string.Compare(source, "seat", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        collectChannels |= CPSProUI.ChartController.CollectChannelTypes.Aux2_SeatMotionSensor;
                    }
                    else if (string.Compare(source, "foot", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        collectChannels |= CPSProUI.ChartController.CollectChannelTypes.Aux2_FootMotionSensor;
                    }
                    else if (string.Compare(source, "arm", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        collectChannels |= CPSProUI.ChartController.CollectChannelTypes.Aux2_ArmMotionSensor;
                    }
                    else
                    {
                        // Any other area, including "hub", is reported together with the three
                        // accepted areas and adds no bit.
                        recorder.OnIncompatibleChannelAreas("activity-monitor2", new HashSet<string> { source }, new HashSet<string> { "arm", "foot", "seat" });
                        Log.LogMessage("ActivityMonitor2 collection disabled: activity hub not supported as source for the active poligraph instrument");
                    }
                }
                else
                {
                    Log.LogMessage("ActivityMonitor2 collection disabled: secondary activity monitor supported on current instrument  but collection is disabled in preferences");
                }
            }
            else
            {
                Log.LogMessage("ActivityMonitor2 collection disabled: neither secondary activity monitor not actiity hub are supported on current instrument");
            }

            return collectChannels;
        }

        /// <summary>
        /// Compares the recording-device setting with one device name, ignoring case; the same
        /// setting drives the other two capability checks.
        /// </summary>
        private static bool IsActivityHubSupported(IReadOnlyConfig config)
        {
            string recDev = config.GetString("devices.recording-device");
            return (string.Compare(recDev, "CPSElite", StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// True for two device names, one of which is the name the activity hub check accepts.
        /// </summary>
        private static bool IsSubjectMicrophoneAutoResponseSupported(IReadOnlyConfig config)
        {
            string recDev = config.GetString("devices.recording-device");
            return (string.Compare(recDev, "CPSElite", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(recDev, "CPSProSimulator", StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// Negation of the activity hub device comparison.
        /// </summary>
        private static bool IsSecondaryActivityMonitorSupported(IReadOnlyConfig config)
        {
            string recDev = config.GetString("devices.recording-device");
            return (string.Compare(recDev, "CPSElite", StringComparison.OrdinalIgnoreCase) != 0);
        }


        /// <summary>
        /// Builds the key "channels.&lt;channel&gt;.source" and compares its value with area
        /// ignoring case; for example, channel "aux" reads "channels.aux.source".
        /// </summary>
        private static bool IsSourceSelected(IReadOnlyConfig config, string channel, string area)
        {
            return string.Compare(config.GetString(String.Format("channels.{0}.source", channel)), area, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Reads channels.activity-monitor2.area and is true only when it equals "hub", ignoring
        /// case.
        /// </summary>
        private static bool ShouldCollectActivityHub(IReadOnlyConfig config)
        {
            return string.Compare(config.GetString(String.Format("channels.activity-monitor2.area", "activity-monitor2")), "hub", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Checks the six component collect flags under "channels.&lt;channel&gt;.", stopping at
        /// the first one that is on; GetConfiguredChannels passes "activity-hub", so the first key
        /// read is "channels.activity-hub.left-foot.collect".
        /// </summary>
        private static bool AnyActivityMonitorAreasEnabled(IReadOnlyConfig config, string channel)
        {
            return config.GetBoolean(String.Format("channels.{0}.left-foot.collect", channel)) ||
                   config.GetBoolean(String.Format("channels.{0}.right-foot.collect", channel)) ||
                   config.GetBoolean(String.Format("channels.{0}.left-arm.collect", channel)) ||
                   config.GetBoolean(String.Format("channels.{0}.right-arm.collect", channel)) ||
                   config.GetBoolean(String.Format("channels.{0}.headset.collect", channel)) ||
                   config.GetBoolean(String.Format("channels.{0}.seat.collect", channel));
        }
    }
}
