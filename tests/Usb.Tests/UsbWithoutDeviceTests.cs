/*
 * Checks how the USB library parses device-change broadcasts and how it fails when its HID library
 * cannot be loaded. Broadcast builds an unmanaged buffer in that layout, the tests hand it to
 * DeviceManagement, and every buffer is freed in finally.
 */
using System;
using System.Runtime.InteropServices;
using Usb;
using Xunit;

namespace Usb.Tests
{
    /// <summary>What the USB library does with no device (and, here, no Windows HID driver).</summary>
    public class UsbWithoutDeviceTests
    {
        private const string InstrumentPath = @"\\?\hid#vid_11ae&pid_07c1#7&1234&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";

        /// <summary>A device-change broadcast as Windows lays it out: size, type, reserved, class guid, name.</summary>
        private static IntPtr Broadcast(int deviceType, string name)
        {
            // A 28-byte header followed by room for 255 two-byte characters.
            var ptr = Marshal.AllocHGlobal(28 + 2 * 255);
            // The size field holds a fixed 32 plus the name length times the system character
            // size.
            Marshal.WriteInt32(ptr, 0, 32 + name.Length * Marshal.SystemDefaultCharSize);
            Marshal.WriteInt32(ptr, 4, deviceType);
            Marshal.WriteInt32(ptr, 8, 0);
            // Pads with NUL up to 255 characters, so the name is always terminated. Names longer
            // than that are cut.
            for (var i = 0; i < 255; i++) Marshal.WriteInt16(ptr, 28 + 2 * i, i < name.Length ? name[i] : '\0');
            return ptr;
        }

        [Fact]
        public void Device_arrival_broadcasts_are_matched_by_path()
        {
            // Type 5 is a device interface and type 2 is a volume, as the comment at 198 relies
            // on.
            var arrival = Broadcast(5, InstrumentPath);
            var volume = Broadcast(2, "C:");
            try
            {
                Assert.Equal(InstrumentPath, DeviceManagement.GetDevicePathFromDeviceInterfacePtr(arrival));
                // Matching ignores case: the upper-cased path still matches.
                Assert.True(DeviceManagement.DeviceNameMatch(arrival, InstrumentPath.ToUpperInvariant()));
                // Changing one character of the path gives no match.
                Assert.False(DeviceManagement.DeviceNameMatch(arrival, InstrumentPath.Replace("07c1", "07c2")));
                // not a device interface: no match, and no path to read
                Assert.False(DeviceManagement.DeviceNameMatch(volume, InstrumentPath));
                Assert.Throws<ArgumentException>(() => DeviceManagement.GetDevicePathFromDeviceInterfacePtr(volume));
            }
            finally
            {
                Marshal.FreeHGlobal(arrival);
                Marshal.FreeHGlobal(volume);
            }
        }

        [Fact]
        public void Looking_for_the_instrument_without_the_hid_driver_fails_with_a_hid_error()
        {
            // The DllNotFoundException is wrapped in a HIDException, which in turn is wrapped in a
            // TypeInitializationException, so the failure comes from Hid's static setup.
            var ex = Assert.Throws<TypeInitializationException>(() => Hid.CreateFromID(0x11AE, 0x07C1));
            var hid = Assert.IsType<HIDException>(ex.InnerException);
            Assert.IsType<DllNotFoundException>(hid.InnerException);
        }
    }
}
