/*
 * Switches a present device on or off through the Windows SetupAPI. SetDeviceEnabled opens a list
 * of present devices for a class, and FindDevice walks that list to the first device whose
 * instance id lies at or under the given path. SetDeviceEnabled then stores a property-change
 * request for that device and runs the class installer to apply it. The list handle is shared by
 * both methods and is freed whether they succeed or throw.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace DisableDevice
{
    public static class DeviceHelper
    {
        private const int DIGCF_PRESENT = 0x2;
        private const int DIF_PROPERTYCHANGE = 0x12;
        private const int DICS_ENABLE = 1;
        private const int DICS_DISABLE = 2;
        private const int DICS_FLAG_GLOBAL = 1;

        /// <summary>
        /// FindDevice sets cbSize from Marshal.SizeOf before enumerating: a 16-byte Guid, two ints
        /// and a pointer give 28 bytes in a 32-bit process and 32 in a 64-bit one.
        /// </summary>
        private struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public int DevInst;
            public IntPtr Reserved;
        }

        /// <summary>
        /// The first two fields form the class-install header, so its cbSize is 8 (two ints), while
        /// the whole 20-byte struct size goes to SetupDiSetClassInstallParams.
        /// </summary>
        private struct SP_PROPCHANGE_PARAMS
        {
            // SP_CLASSINSTALL_HEADER
            public int cbSize;
            public int InstallFunction;
            public int StateChange;
            public int Scope;
            public int HwProfile;
        }

        [DllImport("setupapi.dll")]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll")]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto)]
        private static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, IntPtr requiredSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiSetClassInstallParams(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref SP_PROPCHANGE_PARAMS classInstallParams, int classInstallParamsSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiCallClassInstaller(int installFunction, IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll")]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        public static void SetDeviceEnabled(Guid classGuid, string instanceId, bool enable)
        {
            IntPtr deviceInfoSet = SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT);
            try
            {
                SP_DEVINFO_DATA deviceInfoData = FindDevice(deviceInfoSet, instanceId);
                // Global scope applies the change to all hardware profiles, so HwProfile stays 0.
                SP_PROPCHANGE_PARAMS propChangeParams = new SP_PROPCHANGE_PARAMS
                {
                    cbSize = 8,
                    InstallFunction = DIF_PROPERTYCHANGE,
                    StateChange = enable ? DICS_ENABLE : DICS_DISABLE,
                    Scope = DICS_FLAG_GLOBAL
                };
                // The request is stored first and the installer then applies it. The || stops at
                // the first call that fails, and since both imports set the last error, the
                // parameterless Win32Exception reports that call's error code.
                if (!SetupDiSetClassInstallParams(deviceInfoSet, ref deviceInfoData, ref propChangeParams, Marshal.SizeOf(propChangeParams))
                    || !SetupDiCallClassInstaller(DIF_PROPERTYCHANGE, deviceInfoSet, ref deviceInfoData))
                {
                    throw new Win32Exception();
                }
            }
            finally
            {
                // This also runs when FindDevice throws, so the list is released on every path.
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
        }

        /// <summary>
        /// Enumeration ends when SetupDiEnumDeviceInfo returns false past the last item, and then
        /// ArgumentException is thrown.
        /// </summary>
        private static SP_DEVINFO_DATA FindDevice(IntPtr deviceInfoSet, string instanceId)
        {
            SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
            deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
            // One 200-char buffer is reused for every device; an id that does not fit makes the
            // call return false, so that device is skipped.
            StringBuilder deviceInstanceId = new StringBuilder(200);
            // A backslash appended to both sides makes the match end on a path boundary. For path
            // P, the id P\4&2 becomes P\4&2\, which starts with P\, and P itself also matches.
            // P0\4&1\ does not match, since a 0 follows P. Case is ignored, and an empty path
            // leaves a lone \ prefix.
            for (int index = 0; SetupDiEnumDeviceInfo(deviceInfoSet, index, ref deviceInfoData); index++)
            {
                // The preset path lacks the instance part after the last \.
                if (SetupDiGetDeviceInstanceId(deviceInfoSet, ref deviceInfoData, deviceInstanceId, deviceInstanceId.Capacity, IntPtr.Zero)
                    && (deviceInstanceId + @"\").StartsWith(instanceId + @"\", StringComparison.OrdinalIgnoreCase))
                {
                    return deviceInfoData;
                }
            }
            throw new ArgumentException("No device was found at the path " + instanceId + ".");
        }
    }
}
