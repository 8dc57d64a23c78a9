/*
 * View model contract for burning firmware to the selected device: choose a bundle by path or as a
 * loaded bundle, read device firmware info, burn, and track progress.
 */
using Ionic.Zip;
using NLog;
using Prinonia.Core.Firmware;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Inputs;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace elitefirmwareburner_ui
{
    public interface IEliteFirmwareBurnerViewModel
    {
        ICPSEliteInstrument SelectedDevice { get; }

        double ProgressValue { get; set; }

        void SelectFirmwareBundle(string filePath);

        void SelectFirmwareBundle(FirmwareBundle firmwareBundle, string filePath);

        void BurnFirmware();

        void GetDeviceFirmwareInfo();
    }
}
