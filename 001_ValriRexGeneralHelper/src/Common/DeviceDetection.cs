/*
 * Finds present HID device interfaces through the SetupDi and HID Win32 calls, and registers a
 * window for HID arrival and removal messages. DetectAllDevices builds one HidDeviceInfo per
 * interface whose detail data could be read, parsing vendor and product IDs from the path text;
 * callers filter this list themselves. RegisterDeviceNotification and UnregisterDeviceNotification
 * share one static notification handle behind a lock, so at most one registration is live at a
 * time. DevicePropertyKey gathers registry-typed property buffers into a dictionary keyed by
 * device path.
 */
using System;
using ValriRexGeneralHelper.Common;
using ValriRexGeneralHelper.Models.HID;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ValriRexGeneralHelper.Common
{
    public class DeviceDetection
    {
        /// <summary>
        /// Handle returned by RegisterDeviceNotification; IntPtr.Zero means not registered, and
        /// UnregisterDeviceNotification resets it to zero so a later registration can succeed
        /// again.
        /// </summary>
        private static IntPtr hWndDeviceNotification = IntPtr.Zero;
        private static object DeviceNotificationHandleGuard = new object();

        /// <summary>
        /// Returns one entry per present HID interface whose detail data was read; an interface
        /// whose detail call fails is skipped, and an empty list comes back when nothing is found.
        /// </summary>
        public static List<HidDeviceInfo> DetectAllDevices()
        {
            var ret = new List<HidDeviceInfo>();
            Guid hidClassGuid = Guid.Empty;

            Win32APIs.HidD_GetHidGuid(out hidClassGuid);
            // DIGCF_PRESENT limits the set to devices currently attached, and
            // DIGCF_DEVICEINTERFACE makes the GUID an interface class so its interfaces can be
            // enumerated below.
            Win32APIs.DiGetClassFlags deviceInfoFlags = Win32APIs.DiGetClassFlags.DIGCF_PRESENT | Win32APIs.DiGetClassFlags.DIGCF_DEVICEINTERFACE;
            IntPtr hDevInfo = Win32APIs.SetupDiGetClassDevs(ref hidClassGuid, null, IntPtr.Zero, deviceInfoFlags);

            uint deviceMemberIndex = 0;
            // The same index drives both the device-info and the interface enumeration; the loop
            // ends at the first index where SetupDiEnumDeviceInfo reports no more items.
            while (true)
            {

                Win32APIs.DeviceInfoData devInfoData = new Win32APIs.DeviceInfoData();
                // cbSize must hold the structure size before each SetupDi call, otherwise the call
                // rejects the structure.
                devInfoData.cbSize = Marshal.SizeOf(devInfoData);
                if (!Win32APIs.SetupDiEnumDeviceInfo(hDevInfo, deviceMemberIndex, ref devInfoData))
                {
                    Marshal.GetLastWin32Error();
                    break;
                }

                Win32APIs.DeviceInterfaceData devInterfaceData = new Win32APIs.DeviceInterfaceData();
                devInterfaceData.cbSize = Marshal.SizeOf(devInterfaceData);
                if (Win32APIs.SetupDiEnumDeviceInterfaces(hDevInfo, 0, ref hidClassGuid, deviceMemberIndex, out devInterfaceData))
                {

                    uint interfaceDetailDataSize = 0;
                    //get buffer size
                    Win32APIs.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref devInterfaceData, IntPtr.Zero, 0, out interfaceDetailDataSize, IntPtr.Zero);

                    // get actual data
                    Win32APIs.DeviceInterfaceDetailData detailedInterfaceData = new Win32APIs.DeviceInterfaceDetailData();

                    // cbSize is the size of the fixed header of the detail structure, not of the
                    // whole buffer: 8 in a 64-bit process, and 4 plus one character (6 with
                    // two-byte characters) in a 32-bit one.
                    if (Marshal.SizeOf(IntPtr.Zero) == 8)
                    {
                        detailedInterfaceData.cbSize = 8;
                    }
                    else
                    {
                        detailedInterfaceData.cbSize = 4 + Marshal.SystemDefaultCharSize;
                    }
                    // Second call fills the structure, using the size reported by the sizing call
                    // above.
                    if (Win32APIs.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref devInterfaceData, ref detailedInterfaceData, interfaceDetailDataSize, out interfaceDetailDataSize, IntPtr.Zero))
                    {
                        string devicePath = Utils.GetUniversalString(detailedInterfaceData.DevicePath);
                        ushort vid, pid;
                        // vid and pid come from the path text, not from opening the device.
                        Utils.ParseVIDPID(devicePath, out vid, out pid);

                        var deviceInfo = new HidDeviceInfo(vid, pid, devicePath);
                        ret.Add(deviceInfo);
                    }

                }
                deviceMemberIndex++;
            }

            // Frees the device information set once enumeration has ended.
            if (hDevInfo != IntPtr.Zero)
            {
                Win32APIs.SetupDiDestroyDeviceInfoList(hDevInfo);
            }

            return ret;
        }

        /// <summary>
        /// Returns at once when a handle is already held; the check is repeated inside the lock so
        /// two threads arriving together cannot both register.
        /// </summary>
        public static void RegisterDeviceNotification(IntPtr hWnd)
        {

            if (hWndDeviceNotification != IntPtr.Zero)
            {
                return;
            }

            lock (DeviceNotificationHandleGuard)
            {
                if (hWndDeviceNotification == IntPtr.Zero)
                {
                    Win32APIs.DeviceBroadcastInterface devBroadcastInterface = new Win32APIs.DeviceBroadcastInterface();
                    devBroadcastInterface.dbcc_size = Marshal.SizeOf(devBroadcastInterface);
                    devBroadcastInterface.dbcc_devicetype = Win32APIs.DBT_DEVTYP_DEVICEINTERFACE;

                    Guid hidGuid = Guid.Empty;

                    Win32APIs.HidD_GetHidGuid(out hidGuid);
                    devBroadcastInterface.dbcc_classguid = hidGuid;

                    // Registers hWnd for HID-class device-interface events, which arrive as
                    // WM_DEVICECHANGE messages handled in MainForm.WndProc.
                    hWndDeviceNotification = Win32APIs.RegisterDeviceNotification(hWnd, devBroadcastInterface, Win32APIs.DEVICE_NOTIFY_WINDOW_HANDLE);
                }
            }
        }

        /// <summary>
        /// Does nothing when no handle is held; otherwise releases it under the same lock and
        /// clears it.
        /// </summary>
        public static void UnregisterDeviceNotification()
        {
            if (hWndDeviceNotification == IntPtr.Zero)
            {
                return;
            }

            lock (DeviceNotificationHandleGuard)
            {
                if (hWndDeviceNotification != IntPtr.Zero)
                {
                    Win32APIs.UnregisterDeviceNotification(hWndDeviceNotification);
                    hWndDeviceNotification = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>
    /// Collects one value per device path for the single property named by Property.
    /// </summary>
    public class DevicePropertyKey
    {
        public Dictionary<string, object> Values { get; private set; } = new Dictionary<string, object>();
        public Win32APIs.SPRDP Property { get; set; }

        /// <summary>
        /// Converts the raw buffer by registry type: SZ and EXPAND_SZ are read as an ANSI string up
        /// to its terminator, BINARY is copied as outputSize bytes, and any other type stores null.
        /// Dictionary.Add throws if the same devicePath is added twice.
        /// </summary>
        internal void AddValue(string devicePath, IntPtr pBuffer, int outputSize, Win32APIs.RegistryDataType dataType)
        {
            object myValue = null;
            switch (dataType)
            {
                case Win32APIs.RegistryDataType.SZ:
                case Win32APIs.RegistryDataType.EXPAND_SZ:
                    myValue = Marshal.PtrToStringAnsi(pBuffer);
                    break;
                case Win32APIs.RegistryDataType.BINARY:
                    myValue = new byte[outputSize];
                    Marshal.Copy(pBuffer, (byte[])myValue, 0, outputSize);
                    break;
                case Win32APIs.RegistryDataType.DWORD:
                    break;
                case Win32APIs.RegistryDataType.DWORD_BIG_ENDIAN:
                    break;
                case Win32APIs.RegistryDataType.LINK:
                    break;
                case Win32APIs.RegistryDataType.MULTI_SZ:
                    break;
                case Win32APIs.RegistryDataType.RESOURCE_LIST:
                    break;
                case Win32APIs.RegistryDataType.FULL_RESOURCE_DESCRIPTOR:
                    break;
                case Win32APIs.RegistryDataType.RESOURCE_REQUIREMENTS_LIST:
                    break;
                case Win32APIs.RegistryDataType.QWORD:
                    break;
                default:
                    break;
            }
            Values.Add(devicePath, myValue);
        }
    }
}
