/*
 * Finds supported HID devices through SetupAPI enumeration and Windows device-change
 * notifications, then hands their lower-cased interface paths to SelviTecCenter.Center on
 * background tasks. Start first queues the devices it is given, then registers the window for HID
 * interface notifications. The owning window forwards the resulting messages to HandleMessage,
 * which adds devices on arrival and removes them on removal, and Stop ends the registration.
 * DetectAllDevices, RescanAllDevices and AddDevice share one enumeration pattern: walk the present
 * HID interfaces by index, size and fetch each interface's path, filter it, then act on it.
 * DetectConnecton arms a one-shot watch that HandleMessage fulfils by setting Detected when a
 * matching insert or removal arrives.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

using ValriRex.Devices;
using ValriRex.Common.Native;

namespace ValriRex.Common
{
    // ReSharper disable InconsistentNaming

    public static class DeviceDetection
    {
        /// <summary>
        /// Value type, so a copy taken from a list is independent: setting DevicePath on a copy
        /// leaves the list element unchanged. VID and PID are fixed at construction;
        /// DetectAllDevices fills them from the path through Utils.ParseVIDPID, widening the parsed
        /// ushort values to int.
        /// </summary>
        public struct DeviceInfo
        {
            public DeviceInfo(int vID, int pID, string devicePath)
            {
                VID = vID;
                PID = pID;
                DevicePath = devicePath;
            }

            public int VID { get; }
            public int PID { get; }
            public string DevicePath { get; set; }
        }

        /// <summary>
        /// DetectConnecton sets this to false and HandleMessage sets it to true when the armed
        /// insert or removal is seen, so it can be polled after arming to learn whether the
        /// expected event has occurred.
        /// </summary>
        public static bool Detected { get; set; }

        /// <summary>
        /// Queues the supplied devices first, because notifications only report changes made after
        /// registration, not hardware already attached. It then registers hWnd for HID interface
        /// arrival and removal notifications and keeps the handle in hWndDeviceNotification for
        /// Stop.
        /// </summary>
        public static void Start(IntPtr hWnd, List<DeviceInfo> deviceRequiredInfo)
        {
            AddDevices(deviceRequiredInfo);
            Win32API.DeviceBroadcastInterface broadcastInterface = new Win32API.DeviceBroadcastInterface();
            // The API reads the structure size from dbcc_size, so it is taken from the marshalled
            // layout.
            broadcastInterface.dbcc_size = Marshal.SizeOf(broadcastInterface);
            broadcastInterface.dbcc_devicetype = Win32API.DBT_DEVTYP_DEVICEINTERFACE;

            Guid hidGuid = Guid.Empty;
            Win32API.HidD_GetHidGuid(out hidGuid);

            // Filtering on the HID interface class GUID limits the notifications to HID devices.
            broadcastInterface.dbcc_classguid = hidGuid;

            hWndDeviceNotification = Win32API.RegisterDeviceNotification(hWnd, broadcastInterface, Win32API.DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        /// <summary>
        /// Enumerates the present HID interfaces and queues every supported one for adding. A path
        /// is skipped when FindDevice already returns a device for it.
        /// </summary>
        public static void RescanAllDevices()
        {
            Guid hidGuid = Guid.Empty;
            Win32API.HidD_GetHidGuid(out hidGuid);
            // DIGCF_PRESENT limits the set to devices that are currently attached.
            // DIGCF_DEVICEINTERFACE makes the GUID an interface class rather than a setup class.
            Win32API.DiGetClassFlags flags = Win32API.DiGetClassFlags.DIGCF_PRESENT | Win32API.DiGetClassFlags.DIGCF_DEVICEINTERFACE;
            IntPtr deviceInfoSet = Win32API.SetupDiGetClassDevs(ref hidGuid, null, IntPtr.Zero, flags);
            uint memberIndex = 0;

            // One index drives both SetupDiEnumDeviceInfo and SetupDiEnumDeviceInterfaces. The
            // loop ends at the first index for which no device info comes back.
            while (true)
            {
                Win32API.DeviceInfoData deviceInfoData = new Win32API.DeviceInfoData();
                deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
                if (!Win32API.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, ref deviceInfoData))
                {
                    break;
                }
                else
                {
                    Win32API.DeviceInterfaceData interfaceData = new Win32API.DeviceInterfaceData();
                    interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                    // If interface enumeration fails at this index, only this index is skipped and
                    // the loop moves on to the next.
                    if (Win32API.SetupDiEnumDeviceInterfaces(deviceInfoSet, 0, ref hidGuid, memberIndex, out interfaceData))
                    {
                        uint requiredSize = 0;
                        // This first call passes no buffer and only reports requiredSize for the
                        // detail data, so its failure result is ignored.
                        Win32API.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out requiredSize, IntPtr.Zero);
                        Win32API.DeviceInterfaceDetailData detailData = new Win32API.DeviceInterfaceDetailData();
                        // cbSize is the size of the fixed header of the detail structure, not of
                        // the whole buffer. On a 64-bit process it is 8, a 4-byte size field
                        // padded to pointer alignment. On 32-bit it is 4 plus one character, for
                        // example 4 + 2 = 6 with UTF-16 characters.
                        if (Marshal.SizeOf(IntPtr.Zero) == 8)
                        {
                            detailData.cbSize = 8;
                        }
                        else
                        {
                            detailData.cbSize = 4 + Marshal.SystemDefaultCharSize;
                        }
                        // The second call fills detailData, whose DevicePath supplies the
                        // interface path that serves as the device ID.
                        if (Win32API.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, ref detailData, requiredSize, out requiredSize, IntPtr.Zero))
                        {
                            var devicePath = detailData.DevicePath.GetUniversalString();
                            if (SelviTecDeviceUtils.IsSupportedDevice(devicePath))
                            {
                                // Adding runs on a task that is not awaited, so this method can
                                // return before the device is registered. The path is lower-cased
                                // and travels to the task as its state object.
                                if (SelviTecCenter.Center.FindDevice(devicePath) == null)
                                {
                                    // ReSharper disable once ObjectCreationAsStatement
                                    new TaskFactory().StartNew(id =>
                                    {
                                        Console.WriteLine($"Inserted: {id}");
                                        SelviTecCenter.Center.AddDevice((string)id);
                                    }, devicePath.ToLowerInvariant());
                                }
                            }
                        }
                    }
                }
                memberIndex++;
            }
            // The device information set is released once enumeration ends.
            if (deviceInfoSet != IntPtr.Zero)
            {
                Win32API.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
        }

        /// <summary>
        /// Starts one untracked task for each entry, each adding the lower-cased DevicePath. Unlike
        /// RescanAllDevices, no support check or FindDevice check is made here.
        /// </summary>
        static void AddDevices(List<DeviceInfo> deviceInfos)
        {
            foreach (var deviceInfo in deviceInfos)
            {
                // ReSharper disable once ObjectCreationAsStatement
                new TaskFactory().StartNew(id =>
                {
                    Console.WriteLine($"Inserted: {id}");
                    SelviTecCenter.Center.AddDevice((string)id);
                }, deviceInfo.DevicePath.ToLowerInvariant());
            }
        }

        /// <summary>
        /// DetectConnecton arms this flag and HandleMessage clears it once the watched event
        /// arrives. While it is false, HandleMessage never touches Detected.
        /// </summary>
        static bool checkingConnection;
        /// <summary>
        /// The pattern that the notified path is matched against through IsCultureInvariantMatch.
        /// </summary>
        static string deviceConnectionPattern;
        /// <summary>
        /// True watches for an arrival; false watches for a removal.
        /// </summary>
        static bool deviceConnectionInserted;

        /// <summary>
        /// Uses the same enumeration as RescanAllDevices but only collects the supported devices,
        /// parsing VID and PID from each path, and changes no shared state. The list is empty when
        /// nothing supported is present.
        /// </summary>
        public static List<DeviceInfo> DetectAllDevices()
        {
            var devices = new List<DeviceInfo>();
            Guid hidGuid = Guid.Empty;
            Win32API.HidD_GetHidGuid(out hidGuid);
            Win32API.DiGetClassFlags flags = Win32API.DiGetClassFlags.DIGCF_PRESENT | Win32API.DiGetClassFlags.DIGCF_DEVICEINTERFACE;
            IntPtr deviceInfoSet = Win32API.SetupDiGetClassDevs(ref hidGuid, null, IntPtr.Zero, flags);

            uint memberIndex = 0;
            while (true)
            {
                var deviceInfoData = new Win32API.DeviceInfoData();
                deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
                if (!Win32API.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, ref deviceInfoData))
                {
                    // Every run reaches this branch to leave the loop, so a code is logged here
                    // even at the ordinary end of enumeration.
                    int err = Marshal.GetLastWin32Error();
                    Logger.WriteLine($"{err}");
                    break;
                }
                else
                {
                    var interfaceData = new Win32API.DeviceInterfaceData();
                    interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                    if (Win32API.SetupDiEnumDeviceInterfaces(deviceInfoSet, 0, ref hidGuid, memberIndex, out interfaceData))
                    {
                        uint requiredSize = 0;
                        Win32API.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out requiredSize, IntPtr.Zero);

                        var detailData = new Win32API.DeviceInterfaceDetailData();
                        if (Marshal.SizeOf(IntPtr.Zero) == 8)
                        {
                            detailData.cbSize = 8;
                        }
                        else
                        {
                            detailData.cbSize = 4 + Marshal.SystemDefaultCharSize;
                        }
                        if (Win32API.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, ref detailData, requiredSize, out requiredSize, IntPtr.Zero))
                        {
                            var devicePath = detailData.DevicePath.GetUniversalString();

                            if (SelviTecDeviceUtils.IsSupportedDevice(devicePath))
                            {
                                ushort vid;
                                ushort pid;
                                Utils.ParseVIDPID(devicePath, out vid, out pid);
                                // The path is stored as returned, not lower-cased like the paths
                                // handed to SelviTecCenter by the other methods.
                                devices.Add(new DeviceInfo(vid, pid, devicePath));
                            }
                        }
                    }
                }
                memberIndex++;
            }
            if (deviceInfoSet != IntPtr.Zero)
            {
                Win32API.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
            return devices;
        }

        /// <summary>
        /// Looks for the present HID interface whose path matches deviceID and queues it for adding
        /// if FindDevice does not already return it. Enumeration stops at the first match whether
        /// or not it was added. With no match, nothing happens.
        /// </summary>
        public static void AddDevice(string deviceID)
        {
            Guid hidGuid = Guid.Empty;
            Win32API.HidD_GetHidGuid(out hidGuid);
            Win32API.DiGetClassFlags flags = Win32API.DiGetClassFlags.DIGCF_PRESENT | Win32API.DiGetClassFlags.DIGCF_DEVICEINTERFACE;
            IntPtr deviceInfoSet = Win32API.SetupDiGetClassDevs(ref hidGuid, null, IntPtr.Zero, flags);
            uint memberIndex = 0;

            while (true)
            {
                Win32API.DeviceInfoData deviceInfoData = new Win32API.DeviceInfoData();
                deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);
                if (!Win32API.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex, ref deviceInfoData))
                {
                    break;
                }
                else
                {
                    Win32API.DeviceInterfaceData interfaceData = new Win32API.DeviceInterfaceData();
                    interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                    if (Win32API.SetupDiEnumDeviceInterfaces(deviceInfoSet, 0, ref hidGuid, memberIndex, out interfaceData))
                    {
                        uint requiredSize = 0;
                        Win32API.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out requiredSize, IntPtr.Zero);
                        Win32API.DeviceInterfaceDetailData detailData = new Win32API.DeviceInterfaceDetailData();
                        if (Marshal.SizeOf(IntPtr.Zero) == 8)
                        {
                            detailData.cbSize = 8;
                        }
                        else
                        {
                            detailData.cbSize = 4 + Marshal.SystemDefaultCharSize;
                        }
                        if (Win32API.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, ref detailData, requiredSize, out requiredSize, IntPtr.Zero))
                        {
                            var devicePath = detailData.DevicePath.GetUniversalString();
                            if (devicePath.IsCultureInvariantMatch(new []{ deviceID }))
                            {
                                if (SelviTecCenter.Center.FindDevice(devicePath) == null)
                                {
                                    // ReSharper disable once ObjectCreationAsStatement
                                    new TaskFactory().StartNew(id =>
                                    {
                                        Console.WriteLine($"Inserted: {id}");
                                        SelviTecCenter.Center.AddDevice((string)id);
                                    }, devicePath.ToLowerInvariant());
                                }
                                break;
                            }
                        }
                    }
                }
                memberIndex++;
            }
            if (deviceInfoSet != IntPtr.Zero)
            {
                Win32API.SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }
        }

        /// <summary>
        /// Arms a one-shot watch: the next matching arrival (inserted true) or removal (inserted
        /// false) that HandleMessage sees sets Detected. Calling again replaces the pattern and
        /// resets Detected, which discards an earlier result that was never read.
        /// </summary>
        public static void DetectConnecton(string pattern, bool inserted)
        {
            Console.WriteLine($@"Detecting {inserted}");
            deviceConnectionPattern = pattern;
            deviceConnectionInserted = inserted;
            Detected = false;
            checkingConnection = true;
        }

        /// <summary>
        /// Reads the broadcast header from LParam and dispatches on the event code in WParam.
        /// Arrivals and removals are handled only for supported paths: the DetectConnecton watch is
        /// resolved first, then the add or remove work is queued on a task. For example, after
        /// DetectConnecton(p, true), an arrival whose name matches p sets Detected and clears
        /// checkingConnection. A second matching arrival then leaves Detected alone until the watch
        /// is armed again.
        /// </summary>
        public static void HandleMessage(Message m)
        {
            var dbi = Marshal.PtrToStructure<Win32API.DeviceBroadcastInterface>(m.LParam);
            var name = dbi.dbcc_name.GetUniversalString();
            if (m.WParam.ToInt32() == Win32API.DBT_DEVICEARRIVAL && SelviTecDeviceUtils.IsSupportedDevice(name))
            {
                if (checkingConnection && deviceConnectionInserted && name.IsCultureInvariantMatch(new[] {deviceConnectionPattern}))
                {
                    Console.WriteLine(@"Detected!");
                    Detected = true;
                    checkingConnection = false;
                }

                // ReSharper disable once ObjectCreationAsStatement
                new TaskFactory().StartNew(id =>
                {
                    Console.WriteLine($"Inserted: {id}");
                    // On arrival, the VID and PID are parsed from the path so metadata can be
                    // registered before the device itself. A false result is only logged, and the
                    // device is added anyway.
                    Utils.ParseVIDPID((string)id, out ushort vid, out ushort pid);
                    if ( !SelviTecCenter.Center.CheckAndAddDeviceMetaData(vid, pid, (string)id) )
                    {
                        Logger.WriteLine("Device no need to add meta data or adding process fail.");
                    }
                    SelviTecCenter.Center.AddDevice((string)id);
                }, name.ToLowerInvariant());
            }
            if (m.WParam.ToInt32() == Win32API.DBT_DEVICEREMOVECOMPLETE && SelviTecDeviceUtils.IsSupportedDevice(name))
            {
                if (checkingConnection && !deviceConnectionInserted && name.IsCultureInvariantMatch(new[] {deviceConnectionPattern}))
                {
                    Console.WriteLine(@"Detected!");
                    Detected = true;
                    checkingConnection = false;
                }

                // ReSharper disable once ObjectCreationAsStatement
                new TaskFactory().StartNew(id =>
                {
                    Console.WriteLine($"Removed: {id}");
                    // Removal looks the device up by its lower-cased path and passes whatever
                    // FindDevice returns to RemoveDevice.
                    var device = SelviTecCenter.Center.FindDevice((string)id);
                    SelviTecCenter.Center.RemoveDevice(device);
                }, name.ToLowerInvariant());
            }
        }

        /// <summary>
        /// Releases the notification registration made by Start.
        /// </summary>
        public static void Stop()
        {
            Win32API.UnregisterDeviceNotification(hWndDeviceNotification);
        }

        /// <summary>
        /// The registration handle returned by RegisterDeviceNotification; it stays zero until
        /// Start runs.
        /// </summary>
        static IntPtr hWndDeviceNotification;
    }

    // ReSharper restore InconsistentNaming
}
