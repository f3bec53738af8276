using ValriRex.Common;
using ValriRex.Common.Monitors.Models;
using ValriRex.Devices;
using ValriRex.Devices.Monitors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ValriRex.Monitors
{
    /// <summary>
    /// Lists the displays and the physical monitors behind them, and hands the center the mirror
    /// geometry and one SelviTecMonitorBase per supported monitor (matched by the EDID maker and
    /// product code in its device ID). The list is read again every few seconds; a monitor that
    /// stays gets its new VCP handle, one that goes is removed.
    /// </summary>
    public static class MonitorWatcher
    {
        /// <summary>
        /// Timer period in milliseconds. The first scan runs at once.
        /// </summary>
        const int SCAN_INTERVAL = 3000;
        /// <summary>
        /// This asks EnumDisplayDevices for the device interface path in DeviceID, which the model
        /// name is split from.
        /// </summary>
        const uint EDD_GET_DEVICE_INTERFACE_NAME = 1;
        const uint MONITORINFOF_PRIMARY = 1;

        static System.Threading.Timer _timer;
        static readonly object _scanLocker = new object();
        /// <summary>
        /// The layout string last sent to the center. It is null until then, so the first non-empty
        /// layout is always sent.
        /// </summary>
        static string _lastScreens;
        /// <summary>
        /// Physical monitor handles of the last scan, destroyed when the next scan replaces them.
        /// </summary>
        static List<IntPtr> _handles = new List<IntPtr>();
        /// <summary>
        /// Device IDs, in their original case, of the supported monitors the center holds now.
        /// </summary>
        static HashSet<string> _monitorIDs = new HashSet<string>();

        #region native
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct DISPLAY_DEVICE
        {
            public int cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public uint StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct PHYSICAL_MONITOR
        {
            public IntPtr hPhysicalMonitor;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szPhysicalMonitorDescription;
        }

        delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdc, ref RECT rect, IntPtr data);

        [DllImport("user32.dll")]
        static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr clip, MonitorEnumProc proc, IntPtr data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetMonitorInfoW")]
        static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX info);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplayDevicesW")]
        static extern bool EnumDisplayDevices(string device, uint devNum, ref DISPLAY_DEVICE displayDevice, uint flags);

        [DllImport("dxva2.dll")]
        static extern bool GetNumberOfPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, out uint count);

        [DllImport("dxva2.dll")]
        static extern bool GetPhysicalMonitorsFromHMONITOR(IntPtr hMonitor, uint count, [Out] PHYSICAL_MONITOR[] monitors);

        [DllImport("dxva2.dll")]
        static extern bool DestroyPhysicalMonitor(IntPtr hMonitor);

        [DllImport("dxva2.dll")]
        internal static extern bool GetVCPFeatureAndVCPFeatureReply(IntPtr hMonitor, byte code, out uint codeType, out uint currentValue, out uint maximumValue);

        [DllImport("dxva2.dll")]
        internal static extern bool SetVCPFeature(IntPtr hMonitor, byte code, uint newValue);
        #endregion

        /// <summary>
        /// Scans once now and then every few seconds. A second call does nothing.
        /// </summary>
        public static void Start()
        {
            lock (_scanLocker)
            {
                if (_timer == null)
                {
                    // The lock and null check stop a second Start from creating a second timer.
                    _timer = new System.Threading.Timer(o => Scan(), null, 0, SCAN_INTERVAL);
                }
            }
        }

        static void Scan()
        {
            // A tick that comes while a scan is still running is dropped rather than queued, so
            // scans never overlap.
            if (!System.Threading.Monitor.TryEnter(_scanLocker))
            {
                return;
            }
            try
            {
                var physicals = ListPhysicalMonitors(out var handles);
                UpdateMirrorInfo(physicals);
                UpdateMonitors(physicals);

                // Old handles are destroyed only after UpdateMonitors has given the monitors that
                // stayed their new handles.
                foreach (var handle in _handles)
                {
                    DestroyPhysicalMonitor(handle);
                }
                _handles = handles;
            }
            catch (Exception e)
            {
                // A failed scan is only logged. The next tick tries again.
                Logger.WriteLine("MonitorWatcher: " + e.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(_scanLocker);
            }
        }

        /// <summary>
        /// The displays come from Screen.AllScreens; a display's names come from its monitor when
        /// one was listed for it. The center is told only when the layout changed.
        /// </summary>
        static void UpdateMirrorInfo(List<KeyValuePair<string, PhysicalMonitorInfo>> physicals)
        {
            var monitors = new List<MonitorInfo>();
            foreach (var screen in Screen.AllScreens)
            {
                // A display with no listed monitor gets a default pair whose Value is null, so its
                // names fall back to screen.DeviceName. With several monitors, the first one wins.
                var physical = physicals.FirstOrDefault(p => p.Key == screen.DeviceName).Value;
                monitors.Add(new MonitorInfo
                {
                    ScaleRate = 1.0,
                    DisplayInfo = new DisplayInfo { Monitor = screen.Bounds, IsPrimary = screen.Primary },
                    FriendlyDeviceName = physical?.FriendlyDeviceName ?? screen.DeviceName,
                    ModelName = physical?.ModelName ?? screen.DeviceName,
                    DevicePath = physical?.DeviceID ?? screen.DeviceName
                });
            }

            // Example entry: "<path>|{X=0,Y=0,Width=1920,Height=1080}|True". Names are not part of
            // it, so a change of name alone is not sent.
            var layout = string.Join(";", monitors.Select(m => $"{m.DevicePath}|{m.DisplayInfo.Monitor}|{m.DisplayInfo.IsPrimary}"));
            // An empty screen list is never sent and leaves _lastScreens unchanged.
            if (monitors.Count > 0 && layout != _lastScreens)
            {
                _lastScreens = layout;
                SelviTecCenter.Center.SetAllMirrorInfo(monitors);
            }
        }

        static void UpdateMonitors(List<KeyValuePair<string, PhysicalMonitorInfo>> physicals)
        {
            var found = new HashSet<string>();
            foreach (var physical in physicals.Select(p => p.Value))
            {
                // Matching is by ordinal substring on the upper-cased ID, so a key containing
                // lower-case letters never matches.
                var id = physical.DeviceID.ToUpperInvariant();
                // The first entry whose key occurs in the ID wins. With no match, Value is null.
                var support = SelviTecMonitorHelper.SUPPORT_DEVICES.FirstOrDefault(s => id.Contains(s.Key));
                if (support.Value == null)
                {
                    continue;
                }
                found.Add(physical.DeviceID);
                // A known monitor keeps its instance and only gets the new handle.
                if (_monitorIDs.Contains(physical.DeviceID))
                {
                    SelviTecCenter.Center.UpdateMontorDevice(physical);
                }
                else
                {
                    SelviTecCenter.Center.AddMonitorDevice(SelviTecMonitorHelper.CreateHXMonitorInstance(support.Value, physical));
                }
            }
            // Removal is by the exact DeviceID the monitor was added with.
            foreach (var gone in _monitorIDs.Except(found).ToList())
            {
                SelviTecCenter.Center.RemoveMonitorDevice(gone);
            }
            // A monitor missing from one scan is removed and then added again as new on the next.
            _monitorIDs = found;
        }

        /// <summary>
        /// One entry per physical monitor, keyed by its display's device name (e.g. \\.\DISPLAY1).
        /// The model name is the EDID maker and product code, the second part of the interface
        /// path, e.g. HPN380C in \\?\DISPLAY#HPN380C#5&amp;1a2b&amp;0&amp;UID4352#{...}.
        /// </summary>
        static List<KeyValuePair<string, PhysicalMonitorInfo>> ListPhysicalMonitors(out List<IntPtr> handles)
        {
            var result = new List<KeyValuePair<string, PhysicalMonitorInfo>>();
            var hMonitors = new List<IntPtr>();
            handles = new List<IntPtr>();
            // The enumeration is synchronous, so the delegate stays alive for the whole call.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr h, IntPtr hdc, ref RECT r, IntPtr d) => { hMonitors.Add(h); return true; }, IntPtr.Zero);

            foreach (var hMonitor in hMonitors)
            {
                // cbSize must hold the struct size for the call to succeed. This size also makes
                // it fill szDevice.
                var info = new MONITORINFOEX { cbSize = Marshal.SizeOf(typeof(MONITORINFOEX)) };
                if (!GetMonitorInfo(hMonitor, ref info))
                {
                    continue;
                }
                if (!GetNumberOfPhysicalMonitorsFromHMONITOR(hMonitor, out uint count) || count == 0)
                {
                    continue;
                }
                var physicals = new PHYSICAL_MONITOR[count];
                if (!GetPhysicalMonitorsFromHMONITOR(hMonitor, count, physicals))
                {
                    continue;
                }
                // The i-th physical monitor is paired with the i-th device that EnumDisplayDevices
                // returns for the same display.
                for (uint i = 0; i < count; i++)
                {
                    // The handle is kept even when the device lookup fails, so the next scan still
                    // destroys it.
                    handles.Add(physicals[i].hPhysicalMonitor);
                    var device = new DISPLAY_DEVICE { cb = Marshal.SizeOf(typeof(DISPLAY_DEVICE)) };
                    if (!EnumDisplayDevices(info.szDevice, i, ref device, EDD_GET_DEVICE_INTERFACE_NAME))
                    {
                        continue;
                    }
                    // Example: "\\?\DISPLAY#HPN380C#..." gives "HPN380C". An ID without '#' is
                    // used whole.
                    var parts = device.DeviceID.Split('#');
                    result.Add(new KeyValuePair<string, PhysicalMonitorInfo>(info.szDevice, new PhysicalMonitorInfo
                    {
                        DeviceID = device.DeviceID,
                        Description = physicals[i].szPhysicalMonitorDescription,
                        VCP_Handle = physicals[i].hPhysicalMonitor,
                        FriendlyDeviceName = device.DeviceString,
                        ModelName = parts.Length > 1 ? parts[1] : device.DeviceID
                    }));
                }
            }
            return result;
        }
    }
}
