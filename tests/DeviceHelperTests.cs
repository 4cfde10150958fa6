/*
 * Tests SetDeviceEnabled on devices registered by id and in-use flag, reading their state back
 * with TestIsEnabled, which the asserts treat as 1 for enabled and 0 for disabled.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DisableDevice;
using Xunit;

namespace SoundReset.Tests
{
    public class DeviceHelperTests
    {
        private const string HpPath = @"HDAUDIO\FUNC_01&VEN_14F1&DEV_5047&SUBSYS_103C30A5&REV_1000";

        [DllImport("setupapi.dll")]
        private static extern void TestAddDevice(string id, bool inUse);

        [DllImport("setupapi.dll")]
        private static extern int TestIsEnabled(string id);

        [Fact]
        public void ResetSwitchesThePresetDeviceOffThenOn()
        {
            // A 0 follows HpPath here, so this device shares the text prefix but not the path and
            // must stay enabled.
            TestAddDevice(HpPath + @"0\4&1", false);
            TestAddDevice(HpPath + @"\4&2", false);

            DeviceHelper.SetDeviceEnabled(Guid.Empty, HpPath, false);
            Assert.Equal(0, TestIsEnabled(HpPath + @"\4&2"));
            Assert.Equal(1, TestIsEnabled(HpPath + @"0\4&1"));
            DeviceHelper.SetDeviceEnabled(Guid.Empty, HpPath, true);
            Assert.Equal(1, TestIsEnabled(HpPath + @"\4&2"));
        }

        [Fact]
        public void ResetThrowsForAPathWithNoDeviceOrADeviceInUse()
        {
            TestAddDevice(@"USB\IN_USE\1", true);

            Assert.Throws<ArgumentException>(() => DeviceHelper.SetDeviceEnabled(Guid.Empty, @"USB\NONE", false));
            Assert.Throws<ArgumentException>(() => DeviceHelper.SetDeviceEnabled(Guid.Empty, "", false));
            // Lowercase still finds the in-use device, so its failing change surfaces as
            // Win32Exception and it stays enabled.
            Assert.Throws<Win32Exception>(() => DeviceHelper.SetDeviceEnabled(Guid.Empty, @"usb\in_use", false));
            Assert.Equal(1, TestIsEnabled(@"USB\IN_USE\1"));
        }
    }
}
