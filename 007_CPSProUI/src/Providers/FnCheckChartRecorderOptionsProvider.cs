/*
 * Builds chart recorder options from a list of per-channel settings instead of the user config,
 * always selecting one respiration pair, one electrodermal channel and one cuff channel. Names and
 * sources are matched ignoring case. An entry that matches no known name is ignored, and a later
 * entry with the same name overrides an earlier one.
 */
using CPSProUI.ChartController;
using CPSProUI.Controls;
using Prinonia.Core.Config;
using System;
using System.Collections.Generic;

namespace CPSProUI.Providers
{
    internal class FnCheckChartRecorderOptionsProvider : CPSProUI.ChartController.ChartRecorderOptions
    {
        public FnCheckChartRecorderOptionsProvider(IEnumerable<FnCheckChannelSetting> channelSettings, CPSProUI.ChartController.IChartRecordingProvider recorder)
            : base(CollectChannelTypes.None, recorder)
        {
            // Defaults apply when no matching entry exists: an empty list yields both pneumatic
            // respiration bits, SkinConductance and BloodPressure.
            bool isRespirationPiezo = false;
            bool isEdaResistance = false;
            bool isArmCuff = true;
            foreach (var channel in channelSettings)
            {
                if (String.Compare(channel.Name, "respiration", true) == 0)
                {
                    isRespirationPiezo = String.Compare(channel.SelectedSource, "piezo", true) == 0;
                }
                else if (String.Compare(channel.Name, "electrodermal", true) == 0)
                {
                    isEdaResistance = String.Compare(channel.SelectedSource, "resistance", true) == 0;
                }
                else if (String.Compare(channel.Name, "blood pressure", true) == 0)
                {
                    isArmCuff = String.Compare(channel.SelectedSource, "arm", true) == 0;
                }
            }
            // One respiration setting selects the source for both the thoracic and the abdominal
            // bits.
            Channels |= isRespirationPiezo ? CPSProUI.ChartController.CollectChannelTypes.ThoracicRespirationPiezo : CPSProUI.ChartController.CollectChannelTypes.ThoracicRespirationPneumatic;
            Channels |= isRespirationPiezo ? CPSProUI.ChartController.CollectChannelTypes.AbdominalRespirationPiezo : CPSProUI.ChartController.CollectChannelTypes.AbdominalRespirationPneumatic;
            Channels |= isEdaResistance ? CPSProUI.ChartController.CollectChannelTypes.SkinResistance : CPSProUI.ChartController.CollectChannelTypes.SkinConductance;
            Channels |= isArmCuff ? CPSProUI.ChartController.CollectChannelTypes.BloodPressure : CPSProUI.ChartController.CollectChannelTypes.FingerCuff;
            // Both activity monitor capability flags are cleared here.
            ActivityHubSupported = false;
            SecondaryActivityMonitorSupported = false;
        }
    }
}
