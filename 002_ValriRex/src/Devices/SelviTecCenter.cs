/*
 * Keeps one process-wide registry of peripherals, monitors and screen-mirror rectangles, and
 * raises events as they come and go. HID paths from detection enter through AddDevice, which tests
 * them against vendor/product patterns and sends each to an add helper. The helper builds the
 * matching device type, settles lighting ownership against the publisher cache, opens the
 * endpoint, starts the device, applies the current preset and announces it through OnDeviceAdded.
 * For most two-endpoint devices, whichever endpoint arrives first creates and lists the device,
 * and the second finds it through IsDevice and finishes it. Built-in firmware tables keyed by
 * packed vendor and product IDs answer update queries, and a driver section lists, removes and
 * installs driver packages through pnputil and an elevated installer. StartDeviceInitialization
 * must run first so that the publisher cache helper and the composite exist before detection
 * delivers devices.
 */
using ValriRex.Analytics;
using ValriRex.Common;
using ValriRex.Common.Commands.Devices;
using ValriRex.Common.Communication;
using ValriRex.Common.Devices;
using ValriRex.Common.Monitors.Models;
using ValriRex.Common.RPCFunctions;
using ValriRex.DRAM;
using ValriRex.Devices.Headset;
using ValriRex.Devices.Keyboard;
using ValriRex.Devices.Microphone;
using ValriRex.Devices.Monitors;
using ValriRex.Devices.Mouse;
using ValriRex.Devices.Mousepad;
using ValriRex.Devices.Universals;
using ValriRex.Devices.Universals.Models;
using ValriRex.Devices.Universals.Mouses;
using ValriRex.Model;
using ValriRex.Monitors;
using ValriRex.PublisherCache;
using ValriRex.Webcam;
using PublisherStorageLib.Models;
using static PublisherStorageLib.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Windows.Foundation;


namespace ValriRex.Devices {
    /// <summary>
    /// Selective arrange multiple devices
    /// </summary>
    public sealed class SelviTecCenter {
        /// <summary>
        /// Built-in main firmware versions per product. Each key packs a vendor ID into the upper
        /// 16 bits and a product ID into the lower 16, the same way DeviceHasNewerVersion builds
        /// it. Each value is a version written as four decimal digits, which the GetMinimun...
        /// methods split into major.minor.build.revision.
        /// </summary>
        private Dictionary<uint, ushort> _embededFirmware = new Dictionary<uint, ushort>();
        /// <summary>
        /// Same key format as _embededFirmware. Holds built-in versions for the wireless host side
        /// and is read only by GetMinimunRFHostFirmwareVersion.
        /// </summary>
        private Dictionary<uint, ushort> _embededHostRFFirmware = new Dictionary<uint, ushort>();
        /// <summary>
        /// Same key format as _embededFirmware. Holds built-in versions for the wireless client
        /// side and is read only by GetMinimunRFClientFirmwareVersion.
        /// </summary>
        private Dictionary<uint, ushort> _embededClientRFFirmware = new Dictionary<uint, ushort>();
        /// <summary>
        /// The single instance, created lazily by Center; _centerGuard serializes that creation.
        /// </summary>
        private static SelviTecCenter _center;
        private static object _centerGuard = new object();
        /// <summary>
        /// Guards the monitors list in AddMonitorDevice, RemoveMonitorDevice, NotifyOsdOn and
        /// UpdateMontorDevice. SetOsdData, ResetOsdData and ResetMonitors read the list without it.
        /// </summary>
        private readonly object monitorLocker = new object();
        /// <summary>
        /// Display names already handed out by GetNewDeviceName, locked on the list itself. A name
        /// leaves the list when its device is removed or when RemoveDeviceName is called, so it can
        /// be handed out again.
        /// </summary>
        private List<string> _deviceNames = new List<string>();
        /// <summary>
        /// Guards the stopwatch restart and the count decrement in DevicesConnectedSummary.
        /// </summary>
        private readonly object watchLock = new object();
        /// <summary>
        /// Serializes CheckAndAddDeviceMetaData, including its on-demand creation of the publisher
        /// cache helper.
        /// </summary>
        private readonly object _locker = new object();
        /// <summary>
        /// Last reason passed to OnUpdateDriverInstallationProgress. InstallDrivers resets it to 0
        /// before launching the installer and falls back to it when the installer's exit code has
        /// 0xC as its top four bits.
        /// </summary>
        private int _driverInstallationExitCode;

        /// <summary>
        /// Single object of device center,thread-safe
        /// </summary>
        public static SelviTecCenter Center {
            get {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each building an
                // instance.
                if (_center == null) {
                    lock (_centerGuard) {
                        if (_center == null)
                            _center = new SelviTecCenter();
                    }
                }

                return _center;
            }
        }

        /// <summary>
        /// The composite that light sync links devices into. The parameterless
        /// CreateCompositeDevice replaces it on every run. CheckDeviceLightSync and the publisher
        /// config handler dereference it directly, so it must exist before devices are initialized.
        /// </summary>
        SelviTecCompositeDevice _compositeDevice;

        public SelviTecCompositeDevice CompositeDevice {
            get {
                return _compositeDevice;
            }
        }

        /// <summary>
        /// Must stay non-null: UpgradeMode and every generic add helper read Updater.UpgradeMode.
        /// </summary>
        public Updater Updater { get; set; }
        /// <summary>
        /// Forwards to Updater. While it is true, the generic add helpers and
        /// AddMousePulsefireHaste2WirelessEndpoint return at once, so newly detected paths are not
        /// added.
        /// </summary>
        public bool UpgradeMode {
            get {
                return Updater.UpgradeMode;
            }
            set {
                Updater.UpgradeMode = value;
            }
        }
        /// <summary>
        /// Headsets currently counted. It rises on every OnDeviceAdded call for a headset and falls
        /// only when RemoveDevice actually removes one. Headset game monitoring starts on the move
        /// to 1 and stops when the count is 0.
        /// </summary>
        int _headsetCount = 0;

        /// <summary>
        /// Every listed device, including the composite, simulators and webcams. Most readers and
        /// writers lock on the list object itself.
        /// </summary>
        List<SelviTecDevice> _devices;
        /// <summary>
        /// Null until the first AddMonitorDevice call creates it. Entries are told apart by
        /// PhysicalData.DeviceID.
        /// </summary>
        List<SelviTecMonitorBase> monitors;
        /// <summary>
        /// Replaced as a whole by SetAllMirrorInfo and null until that first runs. LoadAllDevices
        /// passes it on as it is, even when null.
        /// </summary>
        List<ScreenMirrorInfo> _allMirrorInfo;
        Queue<DeviceAction> _deviceQueue;
        List<string> _dfuList;

        /// <summary>
        /// Returns the list itself rather than a copy. A caller holding it keeps seeing the old
        /// list once SetAllMirrorInfo replaces the field with a new one.
        /// </summary>
        public IReadOnlyList<ScreenMirrorInfo> AllMirrorInfo {
            get {
                return _allMirrorInfo;
            }
        }

        /// <summary>
        /// Returns the same list object the center locks on, not a snapshot. Code here that needs a
        /// stable view, such as DismissCompositeDevice, copies it under lock(_devices) first.
        /// </summary>
        public IReadOnlyList<SelviTecDevice> Devices {
            get {
                return _devices;
            }
        }

        /// <summary>
        /// Raised on the thread that adds the device, usually the thread running AddDevice.
        /// RefreshDevice, LoadAllDevices and ReloadDevice raise it again for devices that are
        /// already listed.
        /// </summary>
        public event TypedEventHandler<object, SelviTecDevice> DeviceAdded;

        /// <summary>
        /// Raised by RemoveDevice and RemoveWebcam even when the device was not in the list, and by
        /// RemoveAllDevices for each non-DRAM device.
        /// </summary>
        public event TypedEventHandler<object, SelviTecDevice> DeviceRemoved;

        public event TypedEventHandler<object, SelviTecDevice> DeviceFirmwareUpdated;

        public event TypedEventHandler<object, SelviTecDevice> DeviceNameChanged;

        /// <summary>
        /// Raised only through OnDeviceUpdated, and only for a device that is currently listed.
        /// </summary>
        public event TypedEventHandler<object, SelviTecDevice> DeviceUpdated;

        //Monitor
        public event TypedEventHandler<object, SelviTecMonitorBase> MonitorAdded;
        /// <summary>
        /// Raised under monitorLocker by RemoveMonitorDevice, so ResetMonitors raises it once per
        /// monitor.
        /// </summary>
        public event TypedEventHandler<object, SelviTecMonitorBase> MonitorRemoved;
        /// <summary>
        /// Raised by RequestFreshOsd for a non-null monitor.
        /// </summary>
        public event TypedEventHandler<object, SelviTecMonitorBase> MonitorDataRefreshed;
        /// <summary>
        /// Raised by NotifyOsdOn while monitorLocker is held.
        /// </summary>
        public event TypedEventHandler<object, SelviTecMonitorBase> MonitorOsdOn;
        /// <summary>
        /// Raised with the new list after SetAllMirrorInfo rebuilds it, and replayed by
        /// LoadAllDevices.
        /// </summary>
        public event TypedEventHandler<object, List<ScreenMirrorInfo>> AllMirrorChanged;

        /// <summary>
        /// Navie constructor
        /// </summary>
        SelviTecCenter() {
            // Created first, because the UpgradeMode property and every add helper read through
            // Updater.
            Updater = new Updater();

            _deviceQueue = new Queue<DeviceAction>();
            _devices = new List<SelviTecDevice>();
            _dfuList = new List<string>();

            // Keys must be unique within each table, because Dictionary.Add throws on a repeated
            // key. A repeat would make this private constructor fail, and with it the first access
            // to Center.
            _embededFirmware.Add(156309182, 113);
            _embededFirmware.Add(156309212, 2126);
            _embededFirmware.Add(156309221, 2122);
            _embededFirmware.Add(156309237, 2122);
            _embededFirmware.Add(66061713, 2122);
            _embededFirmware.Add(66061969, 2122);
            _embededFirmware.Add(156309222, 2108);
            _embededFirmware.Add(156309238, 2108);
            _embededFirmware.Add(156309265, 2106);
            _embededFirmware.Add(156309266, 2106);
            _embededFirmware.Add(66061711, 2106);
            _embededFirmware.Add(66061967, 2106);
            _embededFirmware.Add(156309300, 2107);
            _embededFirmware.Add(156309301, 2107);
            _embededFirmware.Add(66063502, 2107);
            _embededFirmware.Add(66063758, 2107);
            _embededFirmware.Add(66061199, 2104);
            _embededFirmware.Add(66061455, 2104);
            _embededFirmware.Add(156309334, 2102);
            _embededFirmware.Add(66063247, 2102);
            _embededFirmware.Add(66063503, 2102);

            _embededFirmware.Add(156309203, 1127);
            _embededFirmware.Add(156309220, 1124);
            _embededFirmware.Add(156309241, 1124);
            _embededFirmware.Add(156309214, 1122);
            _embededFirmware.Add(156309207, 1123);
            _embededFirmware.Add(156309289, 1105);
            _embededFirmware.Add(156309290, 1105);
            _embededFirmware.Add(156309218, 1108);
            _embededFirmware.Add(156309217, 4104);
            _embededFirmware.Add(156309240, 1107);
            _embededFirmware.Add(156309239, 1107);
            _embededFirmware.Add(156309287, 1104);
            _embededFirmware.Add(156309288, 1104);
            _embededFirmware.Add(66061454, 1107);
            _embededFirmware.Add(66060942, 4106);
            _embededFirmware.Add(66061710, 1107);
            _embededFirmware.Add(66061198, 4106);

            _embededFirmware.Add(156309226, 4107);
            _embededFirmware.Add(156309229, 4110);
            _embededFirmware.Add(156309269, 4102);
            _embededFirmware.Add(156309272, 4100);
            // The host and client tables hold entries only for some products. A product missing
            // from one makes the matching GetMinimun... method return null.
            _embededHostRFFirmware.Add(156309272, 4101);
            _embededClientRFFirmware.Add(156309272, 3101);
            _embededFirmware.Add(66062218, 4109);
            _embededClientRFFirmware.Add(66062218, 3105);
            _embededHostRFFirmware.Add(66062218, 6107);
            _embededFirmware.Add(66062748, 4103);
            _embededFirmware.Add(66063517, 4109);
            _embededFirmware.Add(156309279, 6103);
            _embededFirmware.Add(66061452, 6100);
            _embededFirmware.Add(66060940, 6103);
            _embededFirmware.Add(66061964, 6103);
            _embededFirmware.Add(156309280, 6103);
            _embededFirmware.Add(156309364, 6103);
            _embededHostRFFirmware.Add(156309279, 4101);
            _embededHostRFFirmware.Add(66061452, 4102);
            _embededHostRFFirmware.Add(66060940, 4101);
            _embededHostRFFirmware.Add(66061964, 4101);

            _embededFirmware.Add(156309263, 4112);
            _embededFirmware.Add(66062219, 4112);
            _embededFirmware.Add(66061714, 4104);
            _embededFirmware.Add(66062731, 4106);
            _embededFirmware.Add(66062988, 4109);
            _embededFirmware.Add(66062732, 6113);
            _embededFirmware.Add(156309253, 6101);
            _embededFirmware.Add(156309254, 6101);
            _embededFirmware.Add(156309313, 6104);
            _embededFirmware.Add(156309314, 6104);

            _embededFirmware.Add(66063255, 1108);
            _embededFirmware.Add(66063767, 1109);
            _embededFirmware.Add(66064280, 4104);
            _embededFirmware.Add(66063264, 1110);
            _embededFirmware.Add(66063776, 4110);
        }

        /// <summary>
        /// Common announcement step for every add path. It records the model in Settings, counts
        /// headsets, lets every preset adapt to the device, saves presets if any changed, and then
        /// raises DeviceAdded. It does all of this on each call, so announcing one device twice
        /// counts a headset twice and runs the preset overrides again.
        /// </summary>
        internal void OnDeviceAdded(SelviTecDevice device) {

            Settings.Instance.DetectDevice(device.Model);

            if (device?.DeviceType == SelviTecDeviceType.Headset) {
                _headsetCount++;

                // Monitoring starts only on the move to the first headset, and later headsets
                // leave it running. ApplyPresetToAllDevices starts or stops it again when the
                // preset changes.
                if (_headsetCount == 1 && Preset.CurrentPreset.Headset.EQAutoOptimize) {
                    AudioFunctions.StartHeadsetGameMonitoring();
                }
            }

            // The loop uses |= rather than ||, so OverridePreset runs on the base preset and on
            // every other preset even after one reports a change. A single save then covers every
            // preset that changed.
            var isUpdated = Preset.BasePreset.OverridePreset(device);
            foreach (var p in Preset.Presets) {
                isUpdated |= p.OverridePreset(device);
            }

            if (isUpdated) {
                Preset.SaveAllUpdatedPresets();
            }
            
            // DeviceAdded is raised only when there is a subscriber. The closing log line is
            // written in both cases.
            if (DeviceAdded != null) {
                Logger.WriteLine($"DeviceAdded: OnDeviceAdded, Device: {device.Model}");
                DeviceAdded(this, device);
            }

            Logger.WriteLine($"{device.Model} Added.");
        }

        /// <summary>
        /// Raises DeviceAdded again for a device, without the counting, preset overrides or list
        /// check that other paths do, so subscribers can refresh it.
        /// </summary>
        internal void RefreshDevice(SelviTecDevice device) {
            DeviceAdded?.Invoke(this, device);
        }

        /// <summary>
        /// Checks membership under the list lock but raises the event after releasing it, so
        /// handlers run without holding _devices. A device that is not listed raises nothing.
        /// </summary>
        internal void OnDeviceUpdated(SelviTecDevice device) {
            bool deviceExist = false;
            lock (_devices) {
                deviceExist = _devices.Contains(device);
            }

            if (deviceExist) {
                DeviceUpdated?.Invoke(this, device);
            }
        }

        /// <summary>
        /// Remove the device name who is same as device which should be removed
        /// </summary>
        /// <param name="name">Device name wanted to remove</param>
        public void RemoveDeviceName(string name) {
            // List.Remove drops only the first equal entry, so a name recorded twice needs one
            // call per copy.
            lock (_deviceNames) {
                _deviceNames.Remove(name);
            }
        }

        /// <summary>
        /// Get a name which is not occupied anymore
        /// </summary>
        /// <param name="baseName">Base device name</param>
        /// <returns>A usable name for new device</returns>
        public string GetNewDeviceName(string baseName) {

            string name = baseName;

            lock (_deviceNames) {
                // Under the list lock, a taken base name gets the first free numeric suffix from 2
                // upward. With "Mouse" and "Mouse 2" taken, "Mouse 3" is returned and recorded. If
                // every suffix through 9998 is taken, the loop ends with name still equal to
                // baseName, and that name is recorded again.
                if (_deviceNames.FirstOrDefault(o => String.Equals(name, o)) != null) {
                    string newname = String.Empty;
                    for (int i = 2; i < 9999; i++) {
                        newname = String.Format("{0} {1}", name, i);
                        if (_deviceNames.FirstOrDefault(o => String.Equals(newname, o)) == null) {
                            name = newname;
                            break;
                        }
                    }
                }

                // The chosen name is recorded before the lock is released, so two concurrent
                // callers with the same base name get different names.
                _deviceNames.Add(name);
            }

            return name;
        }

        /// <summary>
        /// Chooses which open call InitializeDevice makes: OpenDevice for a main endpoint,
        /// OpenNotification for a notification endpoint, and OpenSecondaryDevice for a secondary
        /// one.
        /// </summary>
        private enum InitializedType : int {
            Common,
            Notification,
            Secondary,
        }

        /// <summary>
        /// Builds the table key the same way the table packs it, with the vendor in the high 16
        /// bits and the product in the low 16, then compares the built-in version with ver. For vid
        /// 0x0001 and pid 0x0002 the key is 0x00010002. A key missing from the table returns false,
        /// and equal versions also return false.
        /// </summary>
        public bool DeviceHasNewerVersion(int ver, ushort vid, ushort pid) {
            var deviceID = ((uint)vid << 16) | (uint)pid;
            return _embededFirmware.ContainsKey(deviceID) ? _embededFirmware[deviceID] > ver : false;
        }

        /// <summary>
        /// A device in upgrade mode gets true without the table being consulted. Otherwise each
        /// table entry is unpacked into a vendor ID and a product ID and passed, with its version,
        /// to the device's HasNewerVersion, which decides whether the entry applies. The first true
        /// ends the loop.
        /// </summary>
        public bool HasNewerBuiltinFirmware(SelviTecDevice device) {
            if (device == null) {
                return false;
            }

            //想降级所有的固件，这样库和app的版本都变成兼容库和兼容app
            if (device.UpgradeMode) {
                return true;
            }

            foreach (var item in _embededFirmware) {
                // Unpacks the key: shifting right by 16 leaves the vendor ID, and the cast to
                // ushort keeps only the low 16 bits, the product ID.
                var vendorId = (ushort)(item.Key >> 16);
                var productId = (ushort)(item.Key);

                if (device.HasNewerVersion(vendorId, productId, item.Value)) {
                    return true;
                }
            }

            return false;
        }

        public bool IsWirelessProductFirmwareAvailable(DeviceInforPayload deviceInformation) {
            // Only a wireless product in Normal source state is checked. The secondary firmware
            // string is parsed as a plain decimal ushort, so it is compared in the same four-digit
            // decimal form as the table values. A non-numeric or out-of-range string makes
            // ushort.Parse throw.
            if (deviceInformation != null && deviceInformation.IsWirelessProduct && deviceInformation.SourceState == HidSourceState.Normal) {
                // Operator precedence groups this as (0x03F0 << 16) | (SecondaryProductID &
                // 0xFFFF). The mask keeps only the low 16 bits of the secondary ID before they
                // fill the product half of the key.
                var deviceID = (uint)(0x03F0 << 16 | deviceInformation.SecondaryProductID & 0xFFFF);
                if (_embededFirmware.ContainsKey(deviceID)) {
                    var embeddedVersion = _embededFirmware[deviceID];
                    var deviceVersion = ushort.Parse(deviceInformation.SecondaryFirmwareVersion);

                    if (embeddedVersion > deviceVersion) {
                        return true;
                    }
                }
            }

            return false;
        }

        public Version GetMinimunMainFirmwareVersion(uint deviceId) {
            // Splits the four decimal digits of the stored value into the four Version parts. For
            // 2126: 2126 / 1000 = 2, 126 / 100 = 1, 26 / 10 = 2 and 2126 % 10 = 6, giving 2.1.2.6.
            // A product without an entry returns null rather than a zero version.
            if (!_embededFirmware.ContainsKey(deviceId)) {
                return null;
            }

            var encode = _embededFirmware[deviceId];
            return new Version((encode / 1000), (encode % 1000) / 100, (encode % 100) / 10, encode % 10);
        }

        public Version GetMinimunRFHostFirmwareVersion(uint deviceId) {
            // Same digit split over the host-side table: 4101 gives 4.1.0.1. Returns null when the
            // product has no host entry.
            if (!_embededHostRFFirmware.ContainsKey(deviceId)) {
                return null;
            }

            var encode = _embededHostRFFirmware[deviceId];
            return new Version((encode / 1000), (encode % 1000) / 100, (encode % 100) / 10, encode % 10);
        }

        public Version GetMinimunRFClientFirmwareVersion(uint deviceId) {
            // Same digit split over the client-side table: 3105 gives 3.1.0.5. Returns null when
            // the product has no client entry.
            if (!_embededClientRFFirmware.ContainsKey(deviceId)) {
                return null;
            }

            var encode = _embededClientRFFirmware[deviceId];
            return new Version((encode / 1000), (encode % 1000) / 100, (encode % 100) / 10, encode % 10);
        }

        public SelviTecDevice CurrentDevice { get; set; }

        public void ApplyPresetToAllDevices(Preset preset) {
            // A null preset only writes a console warning. No device changes and headset
            // monitoring is left as it is.
            if(preset == null) {
                Console.WriteLine("Warning!!! Applying null preset");
                return;
            }

            // The list lock is held for the whole loop, so the set of devices cannot change while
            // the preset is pushed. Devices whose type is not in this list are left untouched.
            lock (_devices)
            {
                foreach(var device in _devices)
                {
                    if (device.DeviceType == SelviTecDeviceType.Keyboard || 
                        device.DeviceType == SelviTecDeviceType.Mouse ||
                        device.DeviceType == SelviTecDeviceType.DRAM ||
                        device.DeviceType == SelviTecDeviceType.Headset ||
                        device.DeviceType == SelviTecDeviceType.Mousepad ||
                        device.DeviceType == SelviTecDeviceType.Microphone ||
                        device.DeviceType == SelviTecDeviceType.Composite)
                    {
                        device.SetupPreset(preset);
                    }
                }
            }

            // After the devices, headset game monitoring follows the preset. It starts when the
            // preset asks for EQ auto-optimize and at least one headset is counted, and it stops
            // otherwise.
            if (preset.Headset.EQAutoOptimize) {
                if (_headsetCount > 0) {
                    AudioFunctions.StartHeadsetGameMonitoring();
                }
            }
            else {
                AudioFunctions.StopHeadsetGameMonitoring();
            }
        }

        /// <summary>
        /// Try remove device from device list
        /// </summary>
        /// <param name="device">Device wanted to remove</param>
        public void RemoveDevice(SelviTecDevice device) {
            // Does nothing for null. The device is unlinked from the composite before it leaves
            // the list, and DeviceRemoved is raised whether or not it was listed. Name release,
            // headset counting, stopping and the paired re-add below run only when it was actually
            // listed.
            if (device == null)
                return;

            //If device is in linked status
            //Remove link record from composite device
            if (device.CanLink && device.Linked)
            {
                _compositeDevice?.UnlinkDevice(device);
            }

            bool valid = false;
            // The list lock can be entered again by the thread that holds it, so
            // RemoveDeviceWhenAdd can call this method while it already holds _devices.
            lock (_devices) {
                valid = _devices.Remove(device);
            }

            if (DeviceRemoved != null) {
                DeviceRemoved(this, device);
            }

            if (valid) {
                lock (_deviceNames) {
                    // Removes only the first entry equal to the device's name, which undoes one
                    // GetNewDeviceName reservation.
                    for (int i = 0; i < _deviceNames.Count; i++) {
                        if (String.Equals(device.Name, _deviceNames[i])) {
                            _deviceNames.RemoveAt(i);
                            break;
                        }
                    }
                }

                if (device.DeviceType == SelviTecDeviceType.Headset) {
                    _headsetCount--;
                }

                // Checked after every removal, not only a headset's, so monitoring is also stopped
                // when any other device leaves while no headset is counted.
                if (_headsetCount == 0) {
                    AudioFunctions.StopHeadsetGameMonitoring();
                }

                // Stop(false) runs on a thread-pool task, so the caller does not wait for the
                // device to shut down. The device is passed as task state rather than captured.
                Task.Factory.StartNew((d) => {
                    SelviTecDevice dev = d as SelviTecDevice;
                    dev.Stop(false);
                }, device);
                // If the removed path is the mouse half of one of the fixed ID pairs,
                // AddDeviceWhenRemove asks detection to add the paired dongle path back.
                AddDeviceWhenRemove(device.DeviceID);
            }
        }

        public void OnDeviceFirmwareUpdated(SelviTecDevice device) {
            if (DeviceFirmwareUpdated != null) {
                DeviceFirmwareUpdated(this, device);
            }
        }

        /// <summary>
        /// VID and PID are parsed from the path and set before CheckDeviceControlByWhom, which
        /// matches publisher configs by those IDs. ControlBy is therefore settled before the
        /// endpoint is opened and before callers decide whether to Start the device.
        /// </summary>
        private void InitializeDevice(SelviTecDevice device, string id, InitializedType type) {
            ushort vid;
            ushort pid;

            Utils.ParseVIDPID(id, out vid, out pid);
            device.SetVIDPID(vid, pid);

            CheckDeviceControlByWhom(device);

            switch (type) {
                case InitializedType.Common:
                    device.OpenDevice(id);
                    break;

                case InitializedType.Notification:
                    device.OpenNotification(id);
                    break;

                case InitializedType.Secondary:
                    device.OpenSecondaryDevice(id);
                    break;

            }
        }

        /// <summary>
        /// Two-endpoint flow for a secondary endpoint. If no listed T claims the path, a new T is
        /// built, its secondary endpoint opened, and it is listed with no validity check, Start or
        /// announcement. If a listed T claims it, the endpoint is opened on that device and the
        /// device is completed or, when invalid, has its name released while staying listed.
        /// </summary>
        private void AddDeviceSecondaryEndpoint<T>(string id) where T : SelviTecDevice {
            //Donot add wireless headset when upgrading compatible library
            if (Updater.UpgradeMode) {
                return;
            }

            Logger.WriteLine("Add " + id);

            T device = null;
            lock (_devices) {
                // The as T cast turns a listed device of another type that claims the path into
                // null, so that case is handled like no device at all.
                device = _devices.FirstOrDefault(o => o.IsDevice(id)) as T;
            }

            if (device == null) {
                // T is built through reflection from its first public constructor, which is
                // invoked with that constructor's own parameter array as the arguments. For a
                // parameterless constructor this is an empty array.
                var constructor = typeof(T).GetConstructors()[0];
                var p = constructor.GetParameters();
                device = constructor.Invoke(p) as T;

                InitializeDevice(device, id, InitializedType.Secondary);

                lock (_devices) {
                    _devices.Add(device);
                }
            }
            else {
                InitializeDevice(device, id, InitializedType.Secondary);

                // Start, the current preset and light sync apply only when ControlBy is NGENUITY.
                // A valid device whose lighting is controlled elsewhere is still announced.
                if (device.IsValidDevice) {
                    ///Start() only work for main device
                    if (device.ControlBy == SelviTecDevice.ControlBySoftware.NGENUITY) {
                        device.Start();
                        device.SetupPreset(Preset.CurrentPreset);

                        CheckDeviceLightSync(device);
                    }
                    OnDeviceAdded(device);
                }
                else {
                    RemoveDeviceName(device.Name);
                }
            }
        }

        /// <summary>
        /// Acts only when no listed device claims the path, so a repeat arrival for a listed device
        /// does nothing. The new device is listed even when it turns out invalid, after its name is
        /// released.
        /// </summary>
        private void AddMousePulsefireHaste2WirelessEndpoint(string deviceID) {
            //Donot add wireless headset when upgrading compatible library
            if (Updater.UpgradeMode) {
                return;
            }

            Logger.WriteLine("Add " + deviceID);

            MousePulsefireHaste2Wireless device = null;
            lock (_devices) {
                device = _devices.FirstOrDefault(o => o.IsDevice(deviceID)) as MousePulsefireHaste2Wireless;
            }
            if (device == null) {

                device = new MousePulsefireHaste2Wireless();

                //Parse vid & pid
                UInt16 vid;
                UInt16 pid;
                Utils.ParseVIDPID(deviceID, out vid, out pid);
                device.SetVIDPID(vid, pid);

                device.OpenMousePulsefireHaste2Wireless(deviceID);

                //no need to open notification device when upgrading compatible library
                if (device.UpgradeMode == false || HasNewerBuiltinFirmware(device) == false)
                {
                    device.OpenNotification(deviceID);
                    device.UpdateID();
                    device.SetupDevice();
                }

                // Start, preset and announcement happen before the device is listed, so
                // DeviceAdded handlers run while ContainsDevice still reports false for it.
                if (device.IsValidDevice) {
                    device.Start();
                    device.SetupPreset(Preset.CurrentPreset);
                    OnDeviceAdded(device);
                }
                else {
                    RemoveDeviceName(device.Name);
                }

                lock (_devices) {
                    _devices.Add(device);
                }
            }
        }

        /// <summary>
        /// The method is async void, so AddDevice continues once the first await suspends. Its
        /// synchronized section and its try/catch cover only the work before that point. An
        /// exception thrown after it is raised on the synchronization context instead of reaching
        /// ReportFailedToOpenDevice. A path already claimed by a listed T is ignored.
        /// </summary>
        private async void AddDeviceUniversalEndpoint<T>(string deviceID, bool inDFUmode) where T : SelviTecDevice {
            //Donot add wireless headset when upgrading compatible library
            if (Updater.UpgradeMode) {
                return;
            }

            T newDevice;

            lock (_devices) {
                newDevice = _devices.FirstOrDefault(o => o.IsDevice(deviceID)) as T;
            }

            if (newDevice == null) {
                var constructor = typeof(T).GetConstructors()[0];
                var p = constructor.GetParameters();
                newDevice = constructor.Invoke(p) as T;

                //Parse vid & pid
                ushort vid;
                ushort pid;
                Utils.ParseVIDPID(deviceID, out vid, out pid);
                newDevice.SetVIDPID(vid, pid);
                newDevice.UpdateID();

                // If OpenUniversalDevice fails, nothing is listed or announced and no name is
                // released. In DFU mode only InitUniversalDevice and SetDfuUpgrade run. Otherwise
                // the notification endpoint is opened and the command queue started before
                // InitUniversalDevice, and then the firmware check is awaited.
                if (newDevice.OpenUniversalDevice(deviceID, inDFUmode)) {
                    if (inDFUmode) {
                        newDevice.InitUniversalDevice();

                        newDevice.SetDfuUpgrade();
                    }
                    else {
                        newDevice.OpenNotification(deviceID);

                        newDevice.StartCommandsQueueEngine();
                        newDevice.InitUniversalDevice();


                        await newDevice.CheckNewFirmwareAvailable((IUniversalDevice)newDevice);
                    }

                    // The device joins the list only after the firmware check finishes and only if
                    // it is valid. It is announced before it is listed, so DeviceAdded handlers
                    // see a device that ContainsDevice does not yet report.
                    if (newDevice.IsValidDevice) {
                        newDevice.SetupPreset(Preset.CurrentPreset);
                        OnDeviceAdded(newDevice);

                        lock (_devices) {
                            _devices.Add(newDevice);
                        }
                    }
                    else {
                        RemoveDeviceName(newDevice.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Same two-endpoint flow as AddDeviceSecondaryEndpoint, but it opens the notification
        /// endpoint. Whichever endpoint of the pair arrives first builds and lists an unstarted T,
        /// and the second completes start, preset, light sync and announcement.
        /// </summary>
        private void AddDeviceNotificationEndpoint<T>(string id) where T : SelviTecDevice {
            //Donot add wireless headset when upgrading compatible library
            if (Updater.UpgradeMode) {
                return;
            }

            Logger.WriteLine("Add " + id);

            T device = null;
            lock (_devices) {
                device = _devices.FirstOrDefault(o => o.IsDevice(id)) as T;
            }
            // The device is built, opened and listed with no IsValidDevice check. Validity is
            // judged only when the other endpoint arrives.
            if (device == null) {
                var constructor = typeof(T).GetConstructors()[0];
                var p = constructor.GetParameters();
                device = constructor.Invoke(p) as T;

                InitializeDevice(device, id, InitializedType.Notification);


                lock (_devices) {
                    _devices.Add(device);
                }
            }
            else {
                InitializeDevice(device, id, InitializedType.Notification);

                if (device.IsValidDevice) {
                    //Start() only work for main device
                    if (device.ControlBy == SelviTecDevice.ControlBySoftware.NGENUITY) {
                        device.Start();
                        device.SetupPreset(Preset.CurrentPreset);

                        CheckDeviceLightSync(device);
                    }
                    OnDeviceAdded(device);
                }
                else {
                    RemoveDeviceName(device.Name);
                }
            }
        }

        /// <summary>
        /// Main-endpoint counterpart of AddDeviceNotificationEndpoint, opening with OpenDevice. In
        /// AddDevice it is paired with a notification or secondary pattern for the same T. The
        /// order in which the two paths arrive does not matter, because each one either creates the
        /// device or finishes it.
        /// </summary>
        private void AddDeviceMajorEndpoint<T>(string id) where T : SelviTecDevice {
            //Donot add wireless headset when upgrading compatible library
            if (Updater.UpgradeMode) {
                return;
            }

            Logger.WriteLine("Add " + id);

            T device = null;
            lock (_devices) {
                device = _devices.FirstOrDefault(o => o.IsDevice(id)) as T;
            }
            if (device == null) {
                var constructor = typeof(T).GetConstructors()[0];
                var p = constructor.GetParameters();
                device = constructor.Invoke(p) as T;

                InitializeDevice((device as SelviTecDevice), id, InitializedType.Common);

                lock (_devices) {
                    _devices.Add(device);
                }
            }
            else {
                // On the second arrival the main endpoint is opened on the existing device. Start
                // is called only when ControlBy is NGENUITY, so a device whose lighting is
                // controlled elsewhere is announced but not driven.
                InitializeDevice(device, id, InitializedType.Common);

                if (device.IsValidDevice) {
                    //Start() only work for main device
                    if (device.ControlBy == SelviTecDevice.ControlBySoftware.NGENUITY) {
                        device.Start();
                        device.SetupPreset(Preset.CurrentPreset);

                        CheckDeviceLightSync(device);
                    }
                    OnDeviceAdded(device);
                }
                else {
                    RemoveDeviceName(device.Name);
                }
            }
        }

        /// <summary>
        /// Single-endpoint devices. Each call builds a new T without looking for a listed device on
        /// the same path. Only a valid device is listed, and it is listed before Start, so it is
        /// already present when DeviceAdded fires.
        /// </summary>
        private void AddDevice<T>(string id) where T : SelviTecDevice {
            //Donot add wireless headset when upgrading compatible library
            if (Updater.UpgradeMode) {
                return;
            }

            var constructor = typeof(T).GetConstructors()[0];
            var p = constructor.GetParameters();
            var newDevice = constructor.Invoke(p) as T;

            InitializeDevice(newDevice, id, InitializedType.Common);

            if (newDevice.IsValidDevice) {
                lock (_devices) {
                    _devices.Add(newDevice);
                }

                //Start() only work for main device
                if (newDevice.ControlBy == SelviTecDevice.ControlBySoftware.NGENUITY) {
                    newDevice.Start();
                    newDevice.SetupPreset(Preset.CurrentPreset);

                    CheckDeviceLightSync(newDevice);
                }
                OnDeviceAdded(newDevice);
            }
            else {
                // An invalid device is dropped: it is never listed, and only its name is released.
                RemoveDeviceName(newDevice.Name);
            }
        }
        /// <summary>
        /// Lists and announces a device opened in firmware-update mode, with no validity check and
        /// no Start, preset or light sync. The log text is the same for every T.
        /// </summary>
        private void AddDeviceDFUEndpoint<T>(string id) where T : SelviTecDevice {
            //Donot add wireless headset when upgrading compatible library
            if (Updater.UpgradeMode) {
                return;
            }

            Logger.WriteLine($"Add AlloyOrigins Keyboard (DFU Mode): {id}");

            var constructor = typeof(T).GetConstructors()[0];
            var p = constructor.GetParameters();
            var dfuDevice = constructor.Invoke(p) as T;

            InitializeDevice(dfuDevice, id, InitializedType.Common);

            lock (_devices) {
                _devices.Add(dfuDevice);
            }

            OnDeviceAdded(dfuDevice);
        }

        /// <summary>
        /// Runs under monitorLocker, matching monitors by PhysicalData.DeviceID. An unknown monitor
        /// is added and announced only if it carries OsdData, and MonitorAdded is raised while the
        /// lock is held. A known monitor is replaced in place with no event, even when the new
        /// object has no OsdData.
        /// </summary>
        internal void AddMonitorDevice(SelviTecMonitorBase newMonitor) {
            lock (monitorLocker) {

                if (monitors == null) {
                    monitors = new List<SelviTecMonitorBase>();
                }

                int index = monitors.FindIndex(x => x.PhysicalData.DeviceID == newMonitor.PhysicalData.DeviceID);

                if (index == -1) {
                    if (newMonitor.OsdData != null) {
                        monitors.Add(newMonitor);
                        MonitorAdded?.Invoke(this, newMonitor);
                        Logger.WriteLine("AddMonitorDevice: " + newMonitor.PhysicalData.DeviceID);
                    }
                }
                else {
                    monitors[index] = newMonitor;
                }
            }
        }

        internal void RemoveMonitorDevice(string deviceID) {
            // Removes the first monitor with this ID and raises MonitorRemoved under
            // monitorLocker. Unknown IDs, and a list that was never created, are ignored.
            lock (monitorLocker) {
                if (monitors != null) {
                    var monitor = monitors.FirstOrDefault(x => x.PhysicalData.DeviceID == deviceID);
                    if (monitor != null) {
                        monitors.Remove(monitor);
                        MonitorRemoved?.Invoke(this, monitor);
                    }
                }
            }
        }

        /// <summary>
        /// Add a device to device list
        /// </summary>
        /// <param name="id">Device id</param>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public void AddDevice(string id) {
            // [MethodImplOptions.Synchronized] locks on this for the whole call, so calls run one
            // at a time and share the monitor that StopAllDevices enters with lock(this). The
            // regex takes the first brace-enclosed run of hex digits and hyphens from the path.
            // That value is used only to pair the two headset endpoints further down.
            Regex r = new Regex(@"\{[0-9a-f\-]+\}", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);

            // Any exception in the dispatch, including one rethrown from the headset firmware
            // probe, is reported through ReportFailedToOpenDevice and not passed to the caller.
            try {
                Match match = r.Match(id);
                string did = match.Value;

                // Order matters. A mouse path first evicts its listed dongle partner, and then a
                // dongle path whose mouse partner is already listed is skipped entirely. Both
                // steps rely on the three fixed ID pairs in the region further down.
                RemoveDeviceWhenAdd(id);

                if (DeivceNotAdd(id)) {
                    return;
                }

                // Each pattern test is a separate if rather than an else-if, so a path that
                // satisfies several patterns reaches several add helpers in order. Only the final
                // group, which starts at the Haste2 patterns, is an else-if chain.
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16BE&MI_02&Col05")) {
                    AddDeviceMajorEndpoint<KeyboardAlloyElite>(id);
                }

                // Most products register a main pattern, a notification pattern and often a DFU
                // pattern, each sent to the matching helper with the same T. Many tests accept two
                // alternative patterns, one under VID_0951 and one under VID_03F0.
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16BE&MI_02&Col07")) {
                    AddDeviceNotificationEndpoint<KeyboardAlloyElite>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16BE&MI_01&Col05")) {
                    AddDeviceDFUEndpoint<KeyboardAlloyElite>(id);
                }

                //alloy fps
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16DC&MI_02&Col05")) {
                    AddDeviceMajorEndpoint<KeyboardAlloyFPS>(id);
                }
                //alloy fps notification device
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16DC&MI_02&Col07")) {
                    AddDeviceNotificationEndpoint<KeyboardAlloyFPS>(id);
                }

                //DevicePath = "\\?\hid#vid_0951&pid_16e5&mi_03#9&26932a9b&5&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}"
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E5&MI_03", @"HID#VID_03F0&PID_0591&MI_03")) {
                    AddDeviceMajorEndpoint<KeyboardAlloyOrigins>(id);
                }

                //DevicePath = "\\?\hid#vid_0951&pid_16f5#8&29eb8be0&5&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}"
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16F5", @"HID#VID_03F0&PID_0691")) {
                    AddDeviceDFUEndpoint<KeyboardAlloyOrigins>(id);
                }
                //DevicePath = "\\?\hid#vid_0951&pid_16e5&mi_01&col05#a&c099700&0&0004#{4d1e55b2-f16f-11cf-88cb-001111000030}"
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E5&MI_01&Col05", @"HID#VID_03F0&PID_0591&MI_01&Col05")) {
                    AddDeviceNotificationEndpoint<KeyboardAlloyOrigins>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1711&MI_03", @"HID#VID_03F0&PID_058F&MI_03")) {
                    AddDeviceMajorEndpoint<KeyboardAlloyEliteII>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1711&MI_01&Col05", @"HID#VID_03F0&PID_058F&MI_01&Col05")) {
                    AddDeviceNotificationEndpoint<KeyboardAlloyEliteII>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1712", @"HID#VID_03F0&PID_068F")) {
                    AddDeviceDFUEndpoint<KeyboardAlloyEliteII>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E6&MI_02", @"HID#VID_03F0&PID_098F&MI_02")) {
                    //建一个新子类，合以下两个原因：区别键盘的灯效，给敲击滴水灯效使用；发送包的长度是另一个键盘的一半
                    AddDevice<KeyboardAlloyOriginsCore>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16F6", @"HID#VID_03F0&PID_0A8F")) {
                    AddDeviceDFUEndpoint<KeyboardAlloyOriginsCore>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1734&MI_03", @"HID#VID_03F0&PID_0C8E&MI_03")) {
                    AddDeviceMajorEndpoint<KeyboardAlloyOrigins60>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1734&MI_01&Col05", @"HID#VID_03F0&PID_0C8E&MI_01&Col05")) {
                    AddDeviceNotificationEndpoint<KeyboardAlloyOrigins60>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1735", @"HID#VID_03F0&PID_0D8E")) {
                    AddDeviceDFUEndpoint<KeyboardAlloyOrigins60>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_038F&MI_03")) {
                    AddDeviceMajorEndpoint<KeyboardAlloyOrigins65>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_038F&MI_01&Col05")) {
                    AddDeviceNotificationEndpoint<KeyboardAlloyOrigins65>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_048F")) {
                    AddDeviceDFUEndpoint<KeyboardAlloyOrigins65>(id);
                }

                //alloy mk-w100
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1756&MI_00", @"HID#VID_03F0&PID_0B8F&MI_00", @"HID#VID_03F0&PID_0C8F&MI_00")) {
                    AddDevice<KeyboardAlloyMKW100>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16D3&MI_01&Col05", @"HID#VID_03F0&PID_0490&MI_01&Col05")) {
                    AddDeviceMajorEndpoint<MousePulsefireSurge>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16D3&MI_02", @"HID#VID_03F0&PID_0490&MI_02")) {
                    AddDeviceNotificationEndpoint<MousePulsefireSurge>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E4&MI_01&Col05", @"HID#VID_03F0&PID_0290&MI_01&Col05")) {
                    AddDeviceMajorEndpoint<MousePulsefireRaid>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E4&MI_02", @"HID#VID_03F0&PID_0290&MI_02")) {
                    AddDeviceNotificationEndpoint<MousePulsefireRaid>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16F9&MI_01&Col05", @"HID#VID_03F0&PID_0390&MI_01&Col05")) {
                    AddDeviceDFUEndpoint<MousePulsefireRaid>(id);
                }

                //fit pro
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16D7&MI_01&Col05", @"HID#VID_03F0&PID_0E8F&MI_01&Col05")) {
                    AddDeviceMajorEndpoint<MousePulsefireFPSPro>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16D7&MI_02", @"HID#VID_03F0&PID_0E8F&MI_02")) {
                    AddDeviceNotificationEndpoint<MousePulsefireFPSPro>(id);
                }

                //core
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16DE&MI_01&Col05", @"HID#VID_03F0&PID_0D8F&MI_01&Col05")) {
                    AddDeviceMajorEndpoint<MousePulsefireCore>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16DE&MI_02", @"HID#VID_03F0&PID_0D8F&MI_02")) {
                    AddDeviceNotificationEndpoint<MousePulsefireCore>(id);
                }



                //Dart
                //"\\?\hid#vid_0951&pid_16d5&mi_02#8&2257daff&1&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}"

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E1&MI_02", @"HID#VID_03F0&PID_068E&MI_02")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E2&MI_01", @"HID#VID_03F0&PID_088E&MI_01")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_078E&MI_01")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16F7&MI_01")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16F8&MI_01", @"HID#VID_03F0&PID_098E&MI_01")
                    ) {
                    AddDevice<MousePulsefireDart>(id);
                }

                //card reader
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1729&MI_02", @"HID#VID_03F0&PID_0693&MI_02")
                  || Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_172A", @"HID#VID_03F0&PID_0793")) {
                    AddDevice<MousePulsefireFPSProCD>(id);
                }

                //pusefire hasre
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1727&MI_03", @"HID#VID_03F0&PID_0F8F&MI_03")) {
                    AddDeviceMajorEndpoint<MousePulsefireHaste>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1727&MI_01&Col04", @"HID#VID_03F0&PID_0F8F&MI_01&Col04")) {
                    AddDeviceNotificationEndpoint<MousePulsefireHaste>(id);
                }
                //dfu
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1728", @"HID#VID_03F0&PID_0190")) {
                    AddDeviceDFUEndpoint<MousePulsefireHaste>(id);
                }
                //wireless pusefire haste
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_028E&MI_02")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_038E&MI_01")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_048E&MI_02")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_058E&MI_01")) {
                    AddDevice<MousePulsefireHasteWireless>(id);
                }

                //fury ultra
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1705&MI_00", @"HID#VID_03F0&PID_0493&MI_00")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1706", @"HID#VID_03F0&PID_0593")) {
                    AddDeviceMajorEndpoint<MousepadFURYUltra>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1705&MI_01&Col02", @"HID#VID_03F0&PID_0493&MI_01&Col02")) {
                    AddDeviceNotificationEndpoint<MousepadFURYUltra>(id);
                }

                //mousepad rgb
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1741&MI_01", @"HID#VID_03F0&PID_0F8D&MI_01")
                    || Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1742", @"HID#VID_03F0&PID_018E")) {
                    AddDevice<MousepadPulsefireMatRGB>(id);
                }

                //buddiespro Cloud stinger core
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16EA&MI_05&Col03")) {
                    AddDevice<HeadsetCloudFlightS>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16ED&MI_05&Col03", @"HID#VID_03F0&PID_0C91&MI_05&Col03")) {
                    // Firmware gate: the Version of a short-lived HidDevice opened on this path is
                    // compared with 0x4104. Below that value AddDevice returns at once, which also
                    // skips the device summary at the end. At or above it, this endpoint builds or
                    // completes the headset.
                    const int minFirmwareVerion = 0x4104;
                    ushort vid;
                    ushort pid;
                    Utils.ParseVIDPID(id, out vid, out pid);
                    try {
                        using (var hidDevice = new HidDevice(id, 0xC0000000, 0x80000000)) {
                            if (minFirmwareVerion > hidDevice.Version) {
                                return;
                            }
                        }
                    }
                    catch (Exception ex) {
                        // Rethrowing sends the failure to the outer catch, which reports it;
                        // nothing after this point runs.
                        throw (ex);
                    }

                    HeadsetCloudAlphaS alphaS = null;
                    lock (_devices) {
                        // Looks for a headset already listed from the Col01 endpoint whose
                        // DeviceID contains the same braced value did. On a match this endpoint is
                        // opened on that headset, which is then announced, started, and the method
                        // returns without listing it again.
                        alphaS = _devices.FirstOrDefault(o => !string.IsNullOrEmpty(o.DeviceID) && Utils.IsCultureInvariantMatch(o.DeviceID, @"HID#VID_0951&PID_16ED&MI_05&Col01") && o.DeviceID?.IndexOf(did) > -1) as HeadsetCloudAlphaS;
                    }
                    if (alphaS != null) {
                        alphaS.SetVIDPID(vid, pid);
                        alphaS.OpenDevice(id);

                        OnDeviceAdded(alphaS);
                        alphaS.Start();
                        return;
                    }
                    else {
                        // Without a partner, a new headset is built from this endpoint alone. Only
                        // a valid one is listed, started, announced and given the current preset.
                        // An invalid one releases its name.
                        alphaS = new HeadsetCloudAlphaS();
                        alphaS.SetVIDPID(vid, pid);
                        alphaS.OpenDevice(id);
                        if (alphaS.IsValidDevice) {
                            lock (_devices) {
                                _devices.Add(alphaS);
                            }
                            alphaS.Start();

                            OnDeviceAdded(alphaS);

                            alphaS.SetupPreset(Preset.CurrentPreset);
                        }
                        else {
                            RemoveDeviceName(alphaS.Name);
                        }

                    }
                }

                //buddiespro
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16ED&MI_05&Col01")) {
                    // Mirror of the gate above with the threshold reversed: this endpoint is used
                    // only when the probed version is below 0x4104. At or above it AddDevice
                    // returns.
                    const int minFirmwareVerion = 0x4104;
                    ushort vid;
                    ushort pid;
                    Utils.ParseVIDPID(id, out vid, out pid);
                    try {
                        using (var hidDevice = new HidDevice(id, 0xC0000000, 0x80000000)) {
                            if (minFirmwareVerion <= hidDevice.Version) {
                                return;
                            }
                        }
                    }
                    catch (Exception ex) {
                        throw (ex);
                    }

                    HeadsetCloudAlphaS alphaS = null;
                    lock (_devices) {
                        alphaS = _devices.FirstOrDefault(o => !string.IsNullOrEmpty(o.DeviceID) && Utils.IsCultureInvariantMatch(o.DeviceID, @"HID#VID_0951&PID_16ED&MI_05&Col03", @"HID#VID_03F0&PID_0C91&MI_05&Col03") && o.DeviceID?.IndexOf(did) > -1) as HeadsetCloudAlphaS;
                    }
                    // If the Col03 endpoint already produced the headset, nothing is added.
                    // Otherwise a new one is opened and listed with no validity check or Start,
                    // then announced.
                    if (alphaS != null) {
                        return;
                    }
                    alphaS = new HeadsetCloudAlphaS();
                    alphaS.SetVIDPID(vid, pid);
                    alphaS.OpenDevice(id);
                    lock (_devices) {
                        _devices.Add(alphaS);
                    }

                    OnDeviceAdded(alphaS);

                }

                //cloud stinger
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1709&MI_03&Col02")) {
                    AddDevice<HeadsetCloudStingerCore>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_170B&MI_03&Col03")) {
                    AddDevice<HeadsetCloudStingerCoreWireless>(id);
                }

                //cloud miix
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1715&MI_03&Col02")) {
                    AddDevice<HeadsetCloudStingerS>(id);
                }

                //cloud II Wireless
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1718&MI_03&Col03", @"HID#VID_03F0&PID_0C8A&MI_03&Col03")) {
                    AddDevice<HeadsetCloudIIWireless>(id);
                }

                //cloud alpha wireless
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1743&MI_03&Col01", @"HID#VID_0951&PID_1765&MI_03&Col01", @"HID#VID_03F0&PID_098D&MI_03&Col01")) {
                    AddDevice<HeadsetCloudAlphaWireless>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_018B&MI_03&Col03", @"HID#VID_03F0&PID_0696&MI_03&Col03")) {
                    AddDevice<HeadsetCloudIIWirelessDTS>(id);
                }

                //MIX Buds
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_078A&mi_03&col04")) {
                    AddDeviceMajorEndpoint<HeadsetCloudMIXBuds>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_078A&mi_03&col05")) {
                    AddDeviceNotificationEndpoint<HeadsetCloudMIXBuds>(id);
                }

                //cloud stinger 2 wireless
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0D93&mi_03&col03")) {
                    AddDevice<HeadsetCloudStinger2Wireless>(id);
                }

                //cloud dtscore
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0995&MI_03&Col02")) {
                    AddDevice<HeadsetCloud2CoreWireless>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_069F&MI_03&Col02")) {
                    AddDevice<HeadsetCloud2CoreWirelessTread>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16C4&mi_03&col03", @"HID#VID_0951&PID_1723&mi_03&col03", @"HID#VID_03F0&PID_0E90&mi_03&col03")) {
                    AddDevice<HeadsetCloudFlightWireless>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_099C&Col03", @"HID#VID_03F0&PID_0AA0&MI_03&Col03", @"HID#VID_03F0&PID_089F&MI_03&Col03", @"HID#VID_03F0&PID_0A9F&MI_03&Col03")) {
                    AddDevice<HeadsetRalphie>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_089D&MI_03&Col02")) {
                    AddDevice<HeadsetCloudIII>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0C9D&MI_03&Col01")) {
                    AddDevice<HeadsetCloud3Wireless>(id);
                }

                //quadcast s
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_171F&MI_00")) {
                    AddDeviceMajorEndpoint<MicrophoneQuadCastS>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_048C&MI_00")) {
                    AddDeviceMajorEndpoint<MicrophoneQuadCastSWhite>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_068C&MI_00")) {
                    AddDeviceMajorEndpoint<MicrophoneQuadCastSWhite2S>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0F8B&MI_00")) {
                    AddDeviceMajorEndpoint<MicrophoneQuadCastS>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_028C&MI_00")) {
                    AddDeviceMajorEndpoint<MicrophoneQuadCastS2S>(id);
                }



                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_171F&MI_01&Col02")) {
                    AddDeviceNotificationEndpoint<MicrophoneQuadCastS>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_048C&MI_01&Col02")) {
                    AddDeviceNotificationEndpoint<MicrophoneQuadCastSWhite>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_068C&MI_01&Col02")) {
                    AddDeviceNotificationEndpoint<MicrophoneQuadCastSWhite2S>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0F8B&MI_01&Col02")) {
                    AddDeviceNotificationEndpoint<MicrophoneQuadCastS>(id);
                }

                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_028C&MI_01&Col02")) {
                    AddDeviceNotificationEndpoint<MicrophoneQuadCastS2S>(id);
                }

                //dfu
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_1720", @"HID#VID_0951&PID_1774")) {
                    AddDeviceDFUEndpoint<MicrophoneQuadCastS>(id);
                }

                //duocast
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0A8C&MI_03")) {
                    //Ghost dongle
                    AddDeviceMajorEndpoint<MicrophoneDuocast>(id);
                }
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_098C&MI_00")) {
                    AddDeviceSecondaryEndpoint<MicrophoneDuocast>(id);
                }

                //solocast
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_078B&MI_02&Col01", @"HID#VID_0951&PID_170F&MI_02&Col01", @"HID#VID_03F0&PID_0592&MI_02&Col01", @"HID#VID_03F0&PID_098B&MI_02")) {
                    AddDevice<MicrophoneSoloCast>(id);
                }

                //solocnxt
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0992&MI_02&Col02", @"HID#VID_03F0&PID_0B8B&MI_02&Col02")) {
                    AddDevice<MicrophoneSoloCastCNXT>(id);
                }

                //haste2
                if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0B97&MI_02")) {
                    //保持了原来的功能，添加VID=03f0&pid=0097的Haste2
                    AddDeviceUniversalEndpoint<MousePulsefireHaste2>(id, false);
                }
                else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0C97")) {
                    // The second argument tells AddDeviceUniversalEndpoint whether the path is a
                    // DFU-mode path. This pattern takes the DFU route, so only InitUniversalDevice
                    // and SetDfuUpgrade run on it.
                    AddDeviceUniversalEndpoint<MousePulsefireHaste2>(id, true);
                }
                else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0F98&MI_02", @"HID#VID_03F0&PID_0D97&MI_02")) {
                    // Wireless Haste2 paths go through the dedicated helper rather than
                    // AddDeviceUniversalEndpoint.
                    AddMousePulsefireHaste2WirelessEndpoint(id);
                }
                else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0199&MI_01", @"HID#VID_03F0&PID_0E97&MI_01")) {
                    //20230120 When upgrading firmware, the device ID is changed to be incorrect, need to add process below.
                    AddMousePulsefireHaste2WirelessEndpoint(id);
                }
                //mini
                else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0BA0&MI_02", @"HID#VID_03F0&PID_0DA0&MI_02")) {
                    // Wired and wireless Mini paths share the universal helper. The false argument
                    // selects the normal route with the notification endpoint and the firmware
                    // check.
                    AddDeviceUniversalEndpoint<MousePulsefireHaste2MiniWireless>(id, false);
                }
                else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0CA0", @"HID#VID_03F0&PID_0EA0")) {
                    AddDeviceUniversalEndpoint<MousePulsefireHaste2MiniWireless>(id, true);
                }

                // Reached only when no branch returned early. Starts a summary thread when any
                // non-composite device is listed.
                GACollectDevicesConnected();
            }
            catch (Exception ex) {
                ReportFailedToOpenDevice(ex, id);
            }
        }

        /// <summary>
        /// Forgets every reserved name. Devices still listed keep their names, which
        /// GetNewDeviceName may then hand out again.
        /// </summary>
        public void ClearDeviceNames() {
            lock (_deviceNames) {
                _deviceNames.Clear();
            }
        }

        internal void OnDeviceNameChanged(SelviTecDevice device) {
            if (DeviceNameChanged != null) {
                DeviceNameChanged(this, device);
            }
        }

        /// <summary>
        /// Each ContainsDevice overload checks under the list lock and returns only that moment's
        /// answer.
        /// </summary>
        public bool ContainsDevice(SelviTecDevice device) {
            bool deviceExist = false;
            lock (_devices) {
                deviceExist = _devices.Contains(device);
            }
            return deviceExist;
        }

        public bool ContainsDevice(SelviTecDeviceType type) {
            bool deviceExist = false;
            lock (_devices) {

                var existDevice = _devices.FirstOrDefault(o => o.DeviceType == type);
                deviceExist = (existDevice != null);
            }
            return deviceExist;
        }

        public bool ContainsDevice(SelviTecDeviceModel model) {
            bool deviceExist = false;
            lock (_devices) {
                var existDevice = _devices.FirstOrDefault(o => o.Model == model);
                deviceExist = (existDevice != null);
            }
            return deviceExist;
        }

        /// <summary>
        /// Adds a simulator for a model at most once: the early return fires when any listed
        /// device, real or simulated, already has this model. A model outside the switch leaves
        /// device null and adds nothing.
        /// </summary>
        public void AddVirtualDevice(SelviTecDeviceModel model) {

            SelviTecDevice device = null;

            lock (_devices) {
                if (_devices.Matches(o => o.Model == model)) {
                    return;
                }
            }

            switch (model) {
                case SelviTecDeviceModel.KeyboardAlloyElite:
                    device = new KeyboardAlloyElite() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.KeyboardAlloyFPS:
                    device = new KeyboardAlloyFPS() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.KeyboardAlloyOrigins:
                    device = new KeyboardAlloyOrigins() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.KeyboardAlloyOriginsCore:
                    device = new KeyboardAlloyOriginsCore() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.KeyboardAlloyElite_II:
                    device = new KeyboardAlloyEliteII() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.KeyboardAlloyOrigins60:
                    device = new KeyboardAlloyOrigins60() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.KeyboardAlloyOrigins65:
                    device = new KeyboardAlloyOrigins65() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePulsefireSurge:
                    device = new MousePulsefireSurge() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePulsefireRaid:
                    device = new MousePulsefireRaid() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePulsefireFPSPro:
                    device = new MousePulsefireFPSPro() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePulsefireCore:
                    device = new MousePulsefireCore() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePulsefireDart:
                    device = new MousePulsefireDart() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePulsefireFPSProCD:
                    device = new MousePulsefireFPSProCD() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePulsefireHaste:
                    device = new MousePulsefireHaste() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePulsefireHasteWireless:
                    device = new MousePulsefireHasteWireless() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePad_FURYUltra:
                    device = new MousepadFURYUltra() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.MousePad_PulsefireMatRGB:
                    device = new MousepadPulsefireMatRGB() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_CloudFlightS:
                    device = new HeadsetCloudFlightS() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_StingerCoreWired:
                    device = new HeadsetCloudStingerCore() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_StingerCoreWireless:
                    device = new HeadsetCloudStingerCoreWireless() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_CloudAlphaS:
                    device = new HeadsetCloudAlphaS() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_StingerS:
                    device = new HeadsetCloudStingerS() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_CloudIIWireless:
                    device = new HeadsetCloudIIWireless() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_CloudAlphaWireless:
                    device = new HeadsetCloudAlphaWireless() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_CloudIIWirelessDTS:
                    device = new HeadsetCloudIIWirelessDTS() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_Cloud2CoreWireless:
                    device = new HeadsetCloud2CoreWireless() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread:
                    device = new HeadsetCloud2CoreWirelessTread() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_Ralphie:
                    device = new HeadsetRalphie() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Headset_CloudIII:
                    device = new HeadsetCloudIII() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Microphone_QuadcastS:
                    device = new MicrophoneQuadCastS() { IsSimulator = true };
                    break;
                case SelviTecDeviceModel.Microphone_Duocast:
                    device = new MicrophoneDuocast() { IsSimulator = true };
                    break;
                default:
                    break;
            }

            // The simulator is set up, listed, announced through OnDeviceAdded, and then given the
            // current preset and its effects.
            if (device != null) {
                device.SetupSimulator();

                lock (_devices) {
                    _devices.Add(device);
                }

                OnDeviceAdded(device);
                device.ApplyPresetAndEffects(Preset.CurrentPreset);
            }
        }

        /// <summary>
        /// Simulated memory modules: slots fills DramInfo's slot table, then one DRAM device is
        /// listed as AddVirtualDevice lists a simulator. A DRAM device already listed makes this
        /// call do nothing.
        /// </summary>
        public void AddVirtualMemory(byte[] slots) {
            lock (_devices) {
                if (_devices.Matches(o => o.DeviceType == SelviTecDeviceType.DRAM)) {
                    return;
                }
            }

            // Copies only as many bytes as both arrays hold. Eight input slots into a four-entry
            // table copy four, and two input slots overwrite only the first two entries. A null
            // slots array throws at slots.Length.
            Array.Copy(slots, DramInfo.Info.Slots, Math.Min(slots.Length, DramInfo.Info.Slots.Length));
            var device = new SelviTecDramDevice();
            device.SetupSimulator();

            lock (_devices) {
                _devices.Add(device);
            }

            OnDeviceAdded(device);
            device.ApplyPresetAndEffects(Preset.CurrentPreset);
        }

        /// <summary>
        /// A blocked api to re-scan all devices
        /// </summary>
        public void ScanUnloadedDevices() {
            // Builds and lists a new composite and points _compositeDevice at it before the
            // rescan, so CheckDeviceLightSync has a composite to link into as devices arrive.
            CreateCompositeDevice();
            DeviceDetection.RescanAllDevices();
        }

        /// <summary>
        /// The order of the numbered steps matters. The publisher cache helper must exist before
        /// detection starts, because InitializeDevice consults it through CheckDeviceControlByWhom.
        /// The composite must also exist, because CheckDeviceLightSync links new devices into it.
        /// </summary>
        public void StartDeviceInitialization(IntPtr handle, string publisherCachePath) {

            //1. Identify known device info
            List<DeviceDetection.DeviceInfo> deviceInfos = DeviceDetection.DetectAllDevices();

            //2. Initialize publisher cache helper
            InitializePublisherCacheHelper(publisherCachePath, deviceInfos);

            //3. Create composite device
            CreateCompositeDevice();

            //4. Scan device from driver
            DeviceDetection.Start(handle, deviceInfos);

            //5. Watch webcams and monitors
            WebcamWatcher.Start();
            MonitorWatcher.Start();
        }

        private void ReportFailedToOpenDevice(Exception ex, string deviceId) {
            // Sends the exception to AnalyticsCenter, tagged with the device path that failed to
            // open.
            AnalyticsCenter.ReportException("Failed to open device", ex, "DevicePath", deviceId);
        }

        /// <summary>
        /// Find device with given general info
        /// </summary>
        /// <param name="id">id used to idenity all devices</param>
        /// <returns>Corresponding device or null pointer if not found</returns>
        public SelviTecDevice FindDevice(string id) {
            // Matches either the main or the notification endpoint ID with a case-sensitive
            // String.Equals and returns the first listed match or null. ReloadDevice, by contrast,
            // ignores case.
            SelviTecDevice device = null;
            //for device collection
            lock (_devices) {
                device = _devices.FirstOrDefault((SelviTecDevice dev) => { return ((String.Equals(dev.DeviceID, id)) || (String.Equals(dev.NotificationDeviceID, id))); });
            }
            return device;
        }

        /// <summary>
        /// Find device with given vendor id & product id
        /// </summary>
        /// <param name="vid">Vendor ID</param>
        /// <param name="pid">Product ID</param>
        /// <returns>Corresponding device or null pointer if not found</returns>
        public SelviTecDevice FindDevice(ushort vid, ushort pid) {
            // Returns the first listed device whose VendorID and ProductID both equal the
            // arguments, or null.
            SelviTecDevice device = null;
            //for device collection
            lock (_devices) {
                device = _devices.FirstOrDefault((SelviTecDevice dev) => { return ((dev.VendorID == vid && dev.ProductID == pid)); });
            }
            return device;
        }

        /// <summary>
        /// Find device by type
        /// </summary>
        /// <typeparam name="T">Type of a kind of device</typeparam>
        /// <returns>Corresponding device or null pointer if not found</returns>
        public T FindDevice<T>() where T : SelviTecDevice {
            // The is T test also matches subclasses, so asking for a base type returns the first
            // listed device derived from it.
            SelviTecDevice device = null;
            //for device collection
            lock (_devices) {
                device = _devices.FirstOrDefault((SelviTecDevice dev) => { return dev is T; });
            }

            return device as T;
        }

        /// <summary>
        /// Gives the same answer as ContainsDevice(SelviTecDeviceModel), using List.Exists under
        /// the list lock.
        /// </summary>
        public bool IsDeviceExist(SelviTecDeviceModel targetModel) {
            bool exist = false;

            lock (_devices) {
                exist = _devices.Exists((SelviTecDevice dev) => { return dev.Model == targetModel; });
            }

            return exist;
        }

        private void StopAllDevicesThread() {

            // Works on a snapshot taken under the lock, so devices are stopped without holding
            // _devices.
            List<SelviTecDevice> list = new List<SelviTecDevice>();
            lock (_devices) {
                list.AddRange(_devices);
            }

            // Every device gets PreStop before any device gets Stop(true), so all devices are told
            // to wind down before the first one is shut.
            foreach (SelviTecDevice device in list) {
                device.PreStop();
            }

            foreach (SelviTecDevice device in list) {
                device.Stop(true);
            }

            // Signals StopAllDevices under lock(this). The ?. operator skips the signal if the
            // waiter already timed out and cleared the event, so a late finish never touches a
            // disposed event.
            lock (this) {
                stopResetEvent?.Set();
            }
        }

        /// <summary>
        /// Exists only during a StopAllDevices call, and is set or cleared under lock(this) after
        /// the wait.
        /// </summary>
        private AutoResetEvent stopResetEvent;
        /// <summary>
        /// Stop all devices, this will block current thread until all devices stop
        /// </summary>
        public void StopAllDevices() {
            // Runs the stop sequence on its own thread and waits at most 3000 ms for it. After a
            // timeout this call returns while stopping may continue in the background.
            stopResetEvent = new AutoResetEvent(false);
            ThreadStart starter = new ThreadStart(StopAllDevicesThread);
            new Thread(starter).Start();

            stopResetEvent.WaitOne(3000);

            // Disposing and nulling under lock(this) pairs with the locked Set in
            // StopAllDevicesThread. Because AddDevice is synchronized on this, this step also
            // waits for any AddDevice call in progress.
            lock (this) {
                stopResetEvent.Dispose();
                stopResetEvent = null;
            }
        }

        /// <summary>
        /// Remove all devices managed by devce center
        /// </summary>
        public void RemoveAllDevices() {
            Logger.WriteLine("Reset all devices");

            // Removes every device except DRAM modules while holding the list lock. Each device
            // gets DeviceRemoved, a name release and Stop(true), and then all non-DRAM entries are
            // dropped. An exception from one device ends the ForEach silently, leaving later
            // devices unstopped and unannounced, but RemoveAll still drops them from the list.
            lock (_devices) {
                try {
                    // Bypasses RemoveDevice, so the headset count, composite links and
                    // paired-endpoint re-adds are not touched here.
                    _devices.ForEach((o) => {
                        if (o.DeviceType != SelviTecDeviceType.DRAM) {
                            if (DeviceRemoved != null) {
                                DeviceRemoved(this, o);
                            }
                            RemoveDeviceName(o.Name);
                            o.Stop(true);
                        }
                    });
                }
                catch {

                }

                _devices.RemoveAll((o) => {
                    return o.DeviceType != SelviTecDeviceType.DRAM;
                });
            }
        }

        #region device composite

        private void CreateCompositeDevice() {

            // Creates the composite that light sync links devices into, applies the current
            // preset, starts it and announces it. Each call replaces _compositeDevice with the new
            // object.
            _compositeDevice = new SelviTecCompositeDevice();
            _compositeDevice.ApplyPresetAndEffects(Preset.CurrentPreset);
            _compositeDevice.Start();
            _devices.Add(_compositeDevice);
            OnDeviceAdded(_compositeDevice);
        }

        public SelviTecDevice CreateCompositeDevice(string deviceId1, string deviceId2) {

            // Returns the listed composite if there is one. Otherwise builds one centered on the
            // device found for deviceId1, with the device for deviceId2 linked on the right;
            // either lookup can return null. The new composite is listed and announced but not
            // assigned to _compositeDevice.
            SelviTecDevice compositeDevice = Devices.FirstOrDefault(dev => dev.Model == SelviTecDeviceModel.Composite);
            if (compositeDevice != null) {
                return compositeDevice;
            }


            SelviTecDevice leftDevice = FindDevice(deviceId1);
            SelviTecDevice rightDevice = FindDevice(deviceId2);

            SelviTecCompositeDevice dev = new SelviTecCompositeDevice();
            dev.CenterDevice = leftDevice;
            dev.LinkDevice(rightDevice, CompositeDeviceDirection.Right);
            dev.ApplyPresetAndEffects(Preset.CurrentPreset);
            dev.Start();

            lock (_devices) {
                _devices.Add(dev);
            }

            OnDeviceAdded(dev);

            return dev;
        }

        public void DismissCompositeDevice() {
            // Light sync ends: the linked devices get their own lighting back and the composite
            // leaves the device list.
            List<SelviTecDevice> devices;
            // Works on a copy, so UnlinkDevice and RemoveDevice can change the list while this
            // loop runs. Every linked device in the copy is unlinked before the composite goes
            // through RemoveDevice, which raises DeviceRemoved and stops it on a background task.
            lock (_devices) {
                devices = _devices.ToList();
            }
            var composite = devices.FirstOrDefault(dev => dev.Model == SelviTecDeviceModel.Composite) as SelviTecCompositeDevice;
            if (composite != null) {
                devices.Where(dev => dev.Linked).ToList().ForEach(composite.UnlinkDevice);
                RemoveDevice(composite);
            }
        }

        #endregion

        #region driver installation

        /// <summary>
        /// One driver package as reported by pnputil, or, for bundled .inf files, only OriginalName
        /// and Version. Version is null when no four-part number was found.
        /// </summary>
        internal struct DriverInfo {
            public string PublishedName { get; set; }
            public string OriginalName { get; set; }
            public string ProviderName { get; set; }
            public string ClassName { get; set; }
            public string ClassGUID { get; set; }
            public string ExtensionID { get; set; }
            public Version Version { get; set; }
            public string SignerName { get; set; }
        }

        internal List<DriverInfo> GetInstalledSelviTecDriverInfo() {
            // Runs pnputil /enum-drivers through cmd with no window, switching the console code
            // page with chcp first, and captures both output streams. A non-zero exit logs both
            // streams and returns null, which every caller here replaces with an empty list.
            List<DriverInfo> driverInfoList = new List<DriverInfo>();
            Process process = new Process();
            process.StartInfo.FileName = @"C:\Windows\System32\cmd.exe";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Arguments = "/c chcp 936 & pnputil /enum-drivers";
            process.Start();

            // Standard output is read to its end before standard error, and only then does the
            // method wait for the process to exit.
            string outputStdResult = process.StandardOutput.ReadToEnd();
            string outputErrResult = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0) {
                Logger.WriteLine(outputErrResult);
                Logger.WriteLine(outputStdResult);
                return null;
            }

            // The "No published driver packages" message yields an empty list. Otherwise the
            // parsed packages, if any, are appended.
            if (!outputStdResult.Contains("No published driver packages were found on the system")) {
                var installedDriverList = ParsePnputilDriverInfo(outputStdResult);
                if (installedDriverList != null) {
                    driverInfoList.AddRange(installedDriverList);
                }
            }

            return driverInfoList;
        }

        private List<DriverInfo> ParsePnputilDriverInfo(string str) {
            string versionPattern = @"\d+\.\d+\.\d+\.\d+";

            // Output with fewer than 5 lines, or with no matching package, gives null. A package
            // matches when a Provider Name line contains "selvitec" in any case.
            string[] strArr = str.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            if (strArr.Count() < 5) {
                return null;
            }
            List<Dictionary<string, string>> driverInfoList = new List<Dictionary<string, string>>();

            for (int i = 0; i < strArr.Length; ++i) {
                // Each pnputil entry is a block of "Label: value" lines separated by blank lines.
                // From a Provider Name line containing "selvitec" in any case, the loop walks up
                // and down one line at a time until it meets a blank line or an end of the output,
                // collecting that whole block.
                if (strArr[i].Contains("Provider Name") && strArr[i].ToLower().Contains("selvitec")) {
                    Dictionary<string, string> info = new Dictionary<string, string>();
                    // Split(':') keeps only the text between the first and second colon as the
                    // value, so "Label: a:b" stores "a". A block in which one label appears twice
                    // makes Dictionary.Add throw.
                    var indexMiddle = strArr[i].Split(new char[] { ':' });
                    if (indexMiddle.Length >= 2) {
                        info.Add(indexMiddle[0].Trim(), indexMiddle[1].Trim());
                    }

                    bool topOutdated = false;
                    bool bottomOutdated = false;
                    int offset = 0;
                    // offset grows by one per pass, and each pass reads both neighbours, i -
                    // offset and i + offset, until each side reaches a blank line or the end. For
                    // a seven-line block with the provider on its third line, the upward side
                    // collects two lines and the downward side four, so all seven are gathered.
                    while (!topOutdated || !bottomOutdated) {
                        offset++;
                        int indexTop = i - offset;
                        int indexBottom = i + offset;

                        // The bounds are tested before either side reads, so a provider line at
                        // the very top or bottom of the output does not index out of range.
                        if (indexTop < 0) {
                            topOutdated = true;
                        }
                        if (indexBottom > (strArr.Length - 1)) {
                            bottomOutdated = true;
                        }

                        if (!topOutdated) {
                            // string.IsNullOrEmpty ends a block only on a truly empty line. A line
                            // holding only spaces is read as part of the block.
                            if (string.IsNullOrEmpty(strArr[indexTop])) {
                                topOutdated = true;
                            }
                            else {
                                var indexOffsetTop = strArr[indexTop].Split(new char[] { ':' });
                                if (indexOffsetTop.Length >= 2) {
                                    info.Add(indexOffsetTop[0].Trim(), indexOffsetTop[1].Trim());
                                }
                            }
                        }

                        if (!bottomOutdated) {
                            if (string.IsNullOrEmpty(strArr[indexBottom])) {
                                bottomOutdated = true;
                            }
                            else {
                                var indexOffsetBottom = strArr[indexBottom].Split(new char[] { ':' });
                                if (indexOffsetBottom.Length >= 2) {
                                    info.Add(indexOffsetBottom[0].Trim(), indexOffsetBottom[1].Trim());
                                }
                            }
                        }
                    }
                    driverInfoList.Add(info);
                }
            }

            if (driverInfoList.Count == 0) {
                return null;
            }

            List<DriverInfo> driverList = new List<DriverInfo>();
            foreach (var eachInfo in driverInfoList) {
                // Every field starts empty and Version starts null, so a label missing from the
                // block keeps its default. Only the labels looked up below are used; any other
                // collected labels are ignored.
                DriverInfo driverInfo = new DriverInfo {
                    PublishedName = string.Empty,
                    OriginalName = string.Empty,
                    ProviderName = string.Empty,
                    ClassName = string.Empty,
                    ClassGUID = string.Empty,
                    ExtensionID = string.Empty,
                    Version = null,
                    SignerName = string.Empty
                };
                if (eachInfo.ContainsKey("Published Name")) {
                    driverInfo.PublishedName = eachInfo["Published Name"];
                }
                if (eachInfo.ContainsKey("Original Name")) {
                    driverInfo.OriginalName = eachInfo["Original Name"];
                }
                if (eachInfo.ContainsKey("Provider Name")) {
                    driverInfo.ProviderName = eachInfo["Provider Name"];
                }
                if (eachInfo.ContainsKey("Class Name")) {
                    driverInfo.ClassName = eachInfo["Class Name"];
                }
                if (eachInfo.ContainsKey("Class GUID")) {
                    driverInfo.ClassGUID = eachInfo["Class GUID"];
                }
                if (eachInfo.ContainsKey("Extension ID")) {
                    driverInfo.ExtensionID = eachInfo["Extension ID"];
                }
                if (eachInfo.ContainsKey("Driver Version")) {
                    Regex regex = new Regex(versionPattern, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant);
                    Match match = regex.Match(eachInfo["Driver Version"]);
                    if (match.Success) {
                        driverInfo.Version = new Version(match.Value);
                    }
                }
                if (eachInfo.ContainsKey("Signer Name")) {
                    driverInfo.SignerName = eachInfo["Signer Name"];
                }

                driverList.Add(driverInfo);
            }

            return driverList;
        }

        private DriverInfo? ParseInfDTSDriverInfo(string infFilePath) {
            // Reads the whole .inf file, so a missing file throws. Finds a DriverVer entry made of
            // digits, slashes or hyphens, a comma, and then a four-part version captured as
            // Version. Returns just the file name and that version, or null when no entry matches.
            string infFile = System.IO.File.ReadAllText(infFilePath);
            Regex verRegex = new Regex(@"DriverVer\s*=\s*[\d/\-]+\s*,\s*(?<Version>\d+\.\d+\.\d+\.\d+)");
            var match = verRegex.Match(infFile);
            if (match.Success) {
                return new DriverInfo() { OriginalName = System.IO.Path.GetFileName(infFilePath), Version = new Version(match.Groups["Version"].Value) };
            }

            return null;
        }

        private List<DriverInfo> GetRequiredDTSDriverInfo() {
            // Lists the three bundled .inf files under the install location as the required
            // packages. A file without a DriverVer entry is left out, so the list can hold fewer
            // than three.
            List<DriverInfo> driverInfos = new List<DriverInfo>();
            var installedPath = Utils.InstalledLocation;
            var driverInfo = ParseInfDTSDriverInfo(System.IO.Path.Combine(installedPath, @"Assets\Native\AudioDTS\dtshpxv2_selvitec_ext.inf"));
            if (driverInfo != null) {
                driverInfos.Add(driverInfo.Value);
            }
            driverInfo = ParseInfDTSDriverInfo(System.IO.Path.Combine(installedPath, @"Assets\Native\AudioDTS\dtshpxv2apo4xservice.inf"));
            if (driverInfo != null) {
                driverInfos.Add(driverInfo.Value);
            }
            driverInfo = ParseInfDTSDriverInfo(System.IO.Path.Combine(installedPath, @"Assets\Native\AudioDTS\dtsapo4xhpxv2x64.inf"));
            if (driverInfo != null) {
                driverInfos.Add(driverInfo.Value);
            }

            return driverInfos;
        }

        internal bool RemoveDTSDrivers() {
            // Selects installed packages whose OriginalName equals one of the bundled files,
            // compared case-sensitively. Each PublishedName must also consist only of word
            // characters, dots and hyphens, because that name is pasted into a command line.
            var installedDriverList = GetInstalledSelviTecDriverInfo() ?? new List<DriverInfo>();
            var dtsDriverList = GetRequiredDTSDriverInfo();
            var removeDrivers = installedDriverList.Where(x => dtsDriverList.Exists(y => y.OriginalName.Equals(x.OriginalName))
                && Regex.IsMatch(x.PublishedName ?? string.Empty, @"^[\w.\-]+$")).ToList();
            if (removeDrivers.Count == 0) {
                Logger.WriteLine("No driver needs to be removed.");
                return false;
            }

            Process process = new Process();
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.Verb = "runas";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // One elevated cmd call chains a pnputil -d ... -u -f per package with &. For oem1.inf
            // and oem2.inf the arguments are "/C pnputil -d oem1.inf -u -f&pnputil -d oem2.inf -u
            // -f". Returns true only on exit code 0, and false when nothing matched.
            string arguments = "/C ";
            for (int i = 0; i < removeDrivers.Count(); ++i) {
                Logger.WriteLine("Remove " + removeDrivers[i].OriginalName + ", " + removeDrivers[i].PublishedName);
                if (i == (removeDrivers.Count() - 1)) {
                    arguments += "pnputil -d " + removeDrivers[i].PublishedName + " -u -f";
                }
                else {
                    arguments += "pnputil -d " + removeDrivers[i].PublishedName + " -u -f&";
                }
            }
            process.StartInfo.Arguments = arguments;
            Logger.WriteLine("Remove drivers cmd args: " + arguments);
            process.Start();
            process.WaitForExit();
            if (process.ExitCode == 0) {
                Logger.WriteLine("Drivers removed successfully.");
                return true;
            }

            Logger.WriteLine("Drivers removed unsuccessfully");
            return false;
        }


        public void InstallDrivers() {
            // Decides whether the bundled packages must be reinstalled, gathers .inf files from
            // devices that need drivers, runs the bundled installer elevated, and reports the
            // result through OnUpdateDriverInstallationProgress.
            var installedDriverList = GetInstalledSelviTecDriverInfo() ?? new List<DriverInfo>();
            //获取的是版本是DTS的INF中的Version
            var dtsDriverList = GetRequiredDTSDriverInfo();
            // OriginalName is compared case-sensitively, so a package whose name differs from the
            // bundled file only in case is not counted as installed.
            var dtsInstalledDriverList = installedDriverList.Where(installed => dtsDriverList.Exists(required => required.OriginalName.Equals(installed.OriginalName))).ToList();
            bool reinstall = false;
            Logger.WriteLine($"Installed DTS Driver: {dtsInstalledDriverList.Count}");
            foreach (var info in dtsInstalledDriverList) {
                Logger.WriteLine($"PublishedName: {info.PublishedName}, OriginalName:{info.OriginalName}, Version: {info.Version}");
            }

            // Reinstall is forced when some but not all required packages are installed, or when
            // all are present and any one is older than its bundled version. For example, with
            // three required and two installed, both are removed and everything is reinstalled.
            // With none installed, neither branch fires and only the device lists below drive
            // installation.
            if (dtsInstalledDriverList.Count != 0 && dtsInstalledDriverList.Count < dtsDriverList.Count) {
                //有缺失的情况下移除旧的再安装新的
                Logger.WriteLine("Missing DTS drivers, Remove installed DTS driver and reinstall");
                RemoveDTSDrivers();
                reinstall = true;
            }
            else if (dtsInstalledDriverList.Count == dtsDriverList.Count && dtsInstalledDriverList.Exists(installed => dtsDriverList.Exists(required => required.OriginalName.Equals(installed.OriginalName) && required.Version > installed.Version))) {
                //已安装比需要的版本小，安装新的驱动
                Logger.WriteLine("Outdated DTS drivers, Remove all DTS drivers and reinstall");
                RemoveDTSDrivers();
                reinstall = true;
            }

            List<List<string>> drivers = new List<List<string>>();
            List<string> dtsDeviceIDList = new List<string>();
            lock (_devices) {
                foreach (var device in _devices) {
                    // When reinstall is set, every listed device contributes its driver files
                    // again, even devices already marked Installed. Devices that report NeedDTSAPO
                    // also contribute their DeviceID for the DTSDevice arguments.
                    if (device.DriverInstallationState != DriverInstallationState.Installed || reinstall) {
                        var driverFilePathList = device.CheckDrivers();
                        if (driverFilePathList != null && driverFilePathList.Count > 0) {
                            drivers.Add(driverFilePathList);
                        }
                        if (device.NeedDTSAPO) {
                            dtsDeviceIDList.Add(device.DeviceID);
                        }
                    }
                }
            }
            List<string> allInfFiles = new List<string>();
            List<string> exclusiveFiles = new List<string>();
            List<string> sharedFiles = new List<string>();
            // Removes duplicates across devices while keeping the order in which files were first
            // seen.
            drivers.ForEach((list) => {
                list.ForEach((file) => {
                    if (!allInfFiles.Contains(file)) {
                        allInfFiles.Add(file);
                    }
                });
            });

            // A file named by more than one device's list is shared, and the rest are exclusive;
            // exclusive files come first on the command line. Example: device A lists a.inf and
            // c.inf, device B lists b.inf and c.inf, so allInfFiles is a, c, b, c is shared, and
            // the files are passed in the order a, b, c.
            allInfFiles.ForEach((file) => {
                if (drivers.FindAll((list) => { return list.Contains(file); }).Count > 1) {
                    sharedFiles.Add(file);
                }
                else {
                    exclusiveFiles.Add(file);
                }
            });

            List<string> filesPath = new List<string>();
            filesPath.AddRange(exclusiveFiles);
            filesPath.AddRange(sharedFiles);

            try {
                // The arguments are the main window handle, a quoted log folder, one
                // DTSDevice=<id> per collected device, and then each .inf path in quotes.
                string args = $"HWND={MainForm.CurrentForm.WindowHandle.ToInt64()} \"LogPath={Utils.LocalFolder}\" ";
                dtsDeviceIDList.ForEach((o) => {
                    args += "DTSDevice=" + o + " ";
                });
                filesPath.ForEach((o) => {
                    args += "\"" + o + "\" ";
                });
                Logger.WriteLine("Install Drivers ...args: " + args);
                filesPath.ForEach((o) => {
                    Logger.WriteLine(o);
                });

                // Cleared so that a reason reported during this run can be told apart from one
                // left over from an earlier run.
                _driverInstallationExitCode = 0;
                int exitCode = 0;
                using (Process process = new Process()) {
                    process.StartInfo.FileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValriRexDriverInstaller.exe");
                    process.StartInfo.Arguments = args;
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.Verb = "runas";
                    process.Start();
                    // Waits at most 180 s. If the installer is still running after that, reading
                    // ExitCode throws and the catch reports progress 0 with reason -1000.
                    process.WaitForExit(180 * 1000);
                    Logger.WriteLine($"NGenuityDriverInstaller returns {process.ExitCode:X8} DriverInstallation Code: {_driverInstallationExitCode}");
                    exitCode = process.ExitCode;
                    process.Close();
                    // An exit code whose top four bits are 0xC is replaced by the last reason
                    // recorded through OnUpdateDriverInstallationProgress during this run, or by 0
                    // if none arrived.
                    if ((exitCode & 0xF0000000L) == 0xC0000000L) {
                        //Callback not call
                        exitCode = _driverInstallationExitCode;
                    }
                }

                // Every listed device is marked Installed whatever the exit code, so a later call
                // sends a device's files again only when reinstall is forced.
                lock (_devices) {
                    _devices.ForEach((o) => {
                        o.DriverInstallationState = DriverInstallationState.Installed;
                    });
                }

                // A zero result is reported as -10000 after a 2 s pause. Any other code is passed
                // through unchanged, with progress 1000.
                if (exitCode == 0) {
                    exitCode = -10000;
                    System.Threading.Thread.Sleep(2000);
                }

                this.OnUpdateDriverInstallationProgress(1000, exitCode);
            }
            catch (Exception e) {
                Logger.WriteLine($"Failed to install driver {e}");
                this.OnUpdateDriverInstallationProgress(0, -1000);
            }
        }

        #endregion

        #region remove divece when another plug in

        private void RemoveDeviceWhenAdd(string id) {
            // Three fixed ID pairs link a mouse path to a dongle path, as the log texts in this
            // region name them. When a mouse path arrives, any listed device on its dongle path is
            // removed through RemoveDevice while _devices stays locked. RemoveDevice then calls
            // AddDeviceWhenRemove with the dongle's ID, which matches no mouse path, so nothing is
            // added back.
            Logger.WriteLine("RemoveDeviceWhenAdd: " + id);

            var targetDeviceID = string.Empty;
            if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_048E&MI_02")) {
                targetDeviceID = @"HID#VID_03F0&PID_028E&MI_02";
            }
            else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E2&MI_01")) {
                targetDeviceID = @"HID#VID_0951&PID_16E1&MI_02";
            }
            else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0D97&MI_02")) {
                targetDeviceID = @"HID#VID_03F0&PID_0F98&MI_02";
            }

            if (targetDeviceID == string.Empty) {
                return;
            }

            lock (_devices) {
                var dongle = _devices.FirstOrDefault(o => !string.IsNullOrEmpty(o.DeviceID) && Utils.IsCultureInvariantMatch(o.DeviceID, targetDeviceID));
                if (dongle != null) {
                    Logger.WriteLine($"RemoveDeviceWhenAdd: found dongle, remove {dongle.Model}");
                    RemoveDevice(dongle);
                }
            }
        }

        private bool DeivceNotAdd(string id) {
            // The reverse check: for an arriving dongle path it returns true when the paired mouse
            // path is already listed, and AddDevice then skips the dongle entirely. Every other
            // path returns false.
            Logger.WriteLine("DeivceNotAdd: " + id);

            var targetDeviceID = string.Empty;
            if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_028E&MI_02")) {
                targetDeviceID = @"HID#VID_03F0&PID_048E&MI_02";
            }
            else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E1&MI_02")) {
                targetDeviceID = @"HID#VID_0951&PID_16E2&MI_01";
            }
            else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0F98&MI_02")) {
                targetDeviceID = @"HID#VID_03F0&PID_0D97&MI_02";
            }

            if (targetDeviceID == string.Empty) {
                return false;
            }

            lock (_devices) {
                var mouse = _devices.FirstOrDefault(o => !string.IsNullOrEmpty(o.DeviceID) && Utils.IsCultureInvariantMatch(o.DeviceID, targetDeviceID));
                if (mouse != null) {
                    Logger.WriteLine("DeivceNotAdd: mouse found, no need to add dongle");
                    return true;
                }
            }

            return false;
        }

        private void AddDeviceWhenRemove(string id) {
            // Called from RemoveDevice with the removed device's ID. When the mouse path of a pair
            // goes away, detection is asked to add the paired dongle path back.
            Logger.WriteLine("AddDeviceWhenRemove: " + id);

            var targetDeviceID = string.Empty;

            if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_048E&MI_02")) {
                Logger.WriteLine("Add back dongle since mouse was removed");
                targetDeviceID = @"HID#VID_03F0&PID_028E&MI_02";
            }
            else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_0951&PID_16E2&MI_01")) {
                targetDeviceID = @"HID#VID_0951&PID_16E1&MI_02";
            }
            else if (Utils.IsCultureInvariantMatch(id, @"HID#VID_03F0&PID_0D97&MI_02")) {
                targetDeviceID = @"HID#VID_03F0&PID_0F98&MI_02";
                // SpinUntil with a predicate that always returns false simply blocks for the full
                // 2500 ms before the dongle is added back.
                SpinWait.SpinUntil(() => {
                    return false;
                }, 2500);
            }

            if (targetDeviceID == string.Empty) {
                return;
            }

            DeviceDetection.AddDevice(targetDeviceID);
        }

        #endregion

        #region Google Analytics

        private void GACollectDevicesConnected() {

            // Called at the end of each AddDevice(string) call that does not return early. Reads
            // _devices without the lock and starts a new summary thread whenever any non-composite
            // device is listed, so several summary threads can run at once.
            List<SelviTecDevice> devices = _devices.FindAll(d => d.DeviceType != SelviTecDeviceType.Composite);

            if (devices.Count != 0) {
                //Delay to check after 10s, to avoid sending too many times when re-scanning
                new Thread(DevicesConnectedSummary).Start();
            }
        }

        private void DevicesConnectedSummary() {
            // Waits for the device count to settle. While the count differs from lastDeviceCount,
            // the stopwatch restarts, count and lastDeviceCount take the current count, and the
            // thread polls every 100 ms. Once the count is unchanged, it polls every 1000 ms until
            // more than 10 s have passed since the last change.
            while (true) {
                if (lastDeviceCount != _devices.Count) {
                    lock (watchLock) {
                        stopWatch = Stopwatch.StartNew();
                    }

                    count = _devices.Count;
                    lastDeviceCount = _devices.Count;
                    System.Threading.Thread.Sleep(100);
                }
                else {
                    // While stopWatch is null, the lifted comparison is false, so the thread just
                    // sleeps and polls again.
                    if (stopWatch?.Elapsed.TotalSeconds > 10) {
                        lock (watchLock) {
                            // count is lowered by one under watchLock, and the summary is built
                            // only on the pass where it reaches 0. In every case the shared state
                            // is then reset and the thread exits.
                            count--;
                            if (count == 0) {
                                StringBuilder sb = new StringBuilder();
                                string devicesConnectedNames = string.Empty;
                                foreach (var d in _devices.FindAll(d => d.DeviceType != SelviTecDeviceType.Composite)) {
                                    sb.Append(SelviTecDeviceUtils.GetShortDeviceTitle(d.Model) ?? "");
                                    sb.Append(", ");
                                }

                                if (sb.Length == 0) {
                                    return;
                                }

                                // Drops the trailing ", ": titles A and B build "A, B, " and send
                                // "A, B". An empty builder returns before the reset below, leaving
                                // stopWatch and lastDeviceCount as they are.
                                devicesConnectedNames = sb.Remove(sb.Length - 2, 2).ToString();
                                sb = sb.Clear();

                                // The joined titles are sent under the custom dimension that
                                // AnalyticsCenter maps for "Devices".
                                AnalyticsCenter.GAEvent("Statistic", "MultiConnectedDevices", "NA", new Dictionary<byte, string> { { AnalyticsCenter.customDimMap["Devices"], devicesConnectedNames } });
                            }
                        }

                        this.stopWatch = null;
                        lastDeviceCount = 0;
                        break;
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        #endregion

        /// <summary>
        /// count, lastDeviceCount and stopWatch are shared by every DevicesConnectedSummary thread:
        /// the count still to settle, the device count seen at the last change, and the time since
        /// that change.
        /// </summary>
        private int count = 0;
        private int lastDeviceCount;
        private Stopwatch stopWatch;

        private PublisherCacheHelper _publisherCacheHelper;

        public void InitializePublisherCacheHelper(string publisherCachePath, List<DeviceDetection.DeviceInfo> deviceInfos) {
            // Creates the helper only once, from the VID and PID of each detected device, and
            // registers PublisherStorage_ConfigChanged as its change callback. Later calls only
            // log.
            if (_publisherCacheHelper == null) {
                List<PublisherStorageLib.Models.DeviceInfo> infos = new List<PublisherStorageLib.Models.DeviceInfo>();
                foreach (var info in deviceInfos) {
                    infos.Add(new PublisherStorageLib.Models.DeviceInfo { VendorId = info.VID, ProductId = info.PID });
                }
                _publisherCacheHelper = new PublisherCacheHelper(publisherCachePath, PublisherStorage_ConfigChanged, infos);
            }
            else {
                Logger.WriteLine("Already created PublisherCacheHelper");
            }
        }

        public bool CheckAndAddDeviceMetaData(int vID, int pID, string devicePath) {
            // Under _locker, creates the helper on demand with an empty cache path and only this
            // device, then asks it to add metadata for the VID/PID pair. Returns false when the
            // helper declines, which is logged as already added or failed.
            lock (_locker) {
                if (_publisherCacheHelper == null) {
                    InitializePublisherCacheHelper("", new List<DeviceDetection.DeviceInfo>() { new DeviceDetection.DeviceInfo(vID, pID, devicePath) });
                }
                if (!_publisherCacheHelper.CheckAndAddDeviceMetaData(vID, pID)) {
                    Logger.WriteLine("Device was already added or fail to add it");
                    return false;
                }
            }
            return true;
        }

        public void TakeControlOfDeviceLighting(SelviTecDevice device) {
            // Records HostBy.NGENUITY for the device's VID/PID. Only if that write succeeds is the
            // device set up again, DeviceUpdated raised, the device started, the current preset
            // applied and its ControlBy display refreshed. The config-change handler below only
            // changes ControlBy, so a restart happens here and not there.
            if (_publisherCacheHelper == null) {
                Logger.WriteLine("_publisherCacheHelper == null, must initialize _publisherCacheHelper before using this method.");
                return;
            }

            if (_publisherCacheHelper.SetDeviceControl(device.VendorID, device.ProductID, HostBy.NGENUITY)) {
                device.SetupDevice();
                Center.OnDeviceUpdated(device);
                device.Start();
                device.SetupPreset(Preset.CurrentPreset);
                device.OnContorlByUpdateUI();
            }
            else {
                Logger.WriteLine("SetDeviceControl: Write config file failed.");
            }
        }

        private void PublisherStorage_ConfigChanged() {
            // Callback from the helper. After the config models are refreshed, each config is
            // matched to the first listed non-composite device with the same VID and PID.
            if (_publisherCacheHelper == null) {
                Logger.WriteLine("_publisherCacheHelper == null, must initialize _publisherCacheHelper before using this method.");
                return;
            }
            if (!_publisherCacheHelper.UpdateConfigModels()) {
                Logger.WriteLine("PublisherStorage_ConfigChanged UpdateConfig fail.");
                return;
            }

            foreach (DeviceMetaData model in _publisherCacheHelper.ConfigModels.DeviceConfigs) {
                foreach (SelviTecDevice device in this.Devices) {
                    if (device.Model != SelviTecDeviceModel.Composite && device.VendorID == model.DeviceInfo.VendorId && device.ProductID == model.DeviceInfo.ProductId) {
                        // A ControlledBy value containing "OLS" hands the device over: ControlBy
                        // becomes OLS, the effect engine stops, the command task pauses and the
                        // device is unlinked from the composite. Any other value sets
                        // ControlBySoftware.NGENUITY without restarting the device.
                        if (model.ControlledBy.Contains("OLS")) {
                            device.ControlBy = SelviTecDevice.ControlBySoftware.OLS;
                            device.StopEffectEngine();
                            device.PauseCommandTask();
                            _compositeDevice.UnlinkDevice(device);
                        }
                        else {
                            device.ControlBy = SelviTecDevice.ControlBySoftware.NGENUITY;
                        }
                        Center.OnDeviceUpdated(device);
                        device.OnContorlByUpdateUI();
                        _compositeDevice.OnContorlByUpdateUI();
                        // Only the first device with this VID/PID is updated for each config
                        // entry.
                        break;
                    }
                }
            }
        }

        private void CheckDeviceControlByWhom(SelviTecDevice device) {
            // Applies the stored lighting owner to a device while it is being initialized, before
            // its endpoint is opened. The composite is skipped. With no helper or no configs,
            // ControlBy is left as it was, and the first matching config ends the loop.
            if (_publisherCacheHelper == null) {
                Logger.WriteLine("_publisherCacheHelper == null, must initialize _publisherCacheHelper before using this method.");
                return;
            }
            if (_publisherCacheHelper.ConfigModels.DeviceConfigs.Count <= 0) {
                return;
            }

            Logger.WriteLine($"Device Name: {device.Model} PID: {device.ProductID}");
            foreach (DeviceMetaData model in _publisherCacheHelper.ConfigModels.DeviceConfigs) {
                if (device.Model == SelviTecDeviceModel.Composite) {
                    return;
                }

                if (device.VendorID == model.DeviceInfo.VendorId && device.ProductID == model.DeviceInfo.ProductId) {
                    Logger.WriteLine("Find match, the ControlBy of config is " + model.ControlledBy);
                    if (model.ControlledBy.Contains("OLS")) {
                        device.ControlBy = SelviTecDevice.ControlBySoftware.OLS;
                        device.StopEffectEngine();
                        device.PauseCommandTask();
                    }
                    else {
                        device.ControlBy = SelviTecDevice.ControlBySoftware.NGENUITY;
                    }
                    break;
                }
            }
        }

        private void CheckDeviceLightSync(SelviTecDevice device) {
            // Links a real, linkable, non-composite device into the composite while fewer devices
            // of its model are linked than the number of times that model appears in
            // Settings.LightSyncDevices. Example: for a model listed twice with one already
            // linked, the second device is linked and a third stays unlinked.
            if (!device.IsSimulator && device.Model != SelviTecDeviceModel.Composite && device.CanLink) {
                // This count is a local that hides the summary field of the same name.
                int count = _compositeDevice.GetSubDeviceCount(device.Model);
                int maxCount = Settings.Instance.LightSyncDevices.Count(ld => ld == device.Model);
                if (count < maxCount) {
                    _compositeDevice.LinkDevice(device, CompositeDeviceDirection.Auto);
                }
            }
        }

        internal void SetAllMirrorInfo(List<MonitorInfo> allMonitors) {
            // Builds one mirror rectangle per monitor. Positions are scaled by the smallest scale
            // rate among all monitors, sizes by the monitor's own rate, and each value is
            // truncated to int. Example: with rates 1.0 and 1.5, a monitor at X 1920 with width
            // 1920 and rate 1.5 gets X 1920 and width 2880.
            _allMirrorInfo = new List<ScreenMirrorInfo>();
            var minScaleRate = allMonitors.Min(monitor => monitor.ScaleRate);
            foreach (var monitor in allMonitors) {
                var scaleRate = monitor.ScaleRate;
                var x = monitor.DisplayInfo.Monitor.X * minScaleRate;
                var y = monitor.DisplayInfo.Monitor.Y * minScaleRate;
                var w = monitor.DisplayInfo.Monitor.Width * scaleRate;
                var h = monitor.DisplayInfo.Monitor.Height * scaleRate;

                var screenMirrorInfo = new ScreenMirrorInfo {
                    IsPrimary = monitor.DisplayInfo.IsPrimary,
                    FriendlyDeviceName = monitor.FriendlyDeviceName,
                    ModelName = monitor.ModelName,
                    DevicePath = monitor.DevicePath,
                    Mirror = new MirrorRange {
                        Width = (int)w,
                        Height = (int)h,
                        X = (int)x,
                        Y = (int)y
                    }
                };
                _allMirrorInfo.Add(screenMirrorInfo);
            }

            // The new list has already replaced the old one when AllMirrorChanged is raised with
            // it.
            AllMirrorChanged?.Invoke(this, _allMirrorInfo);
        }

        /// <summary>
        /// Add a webcam device to device list
        /// </summary>
        /// <param name="symbolicLink">Symbolic link of the webcam</param>
        /// <param name="type">Type of the webcam device</param>
        internal void AddWebcam(string symbolicLink, Type type) {
            // Creates the webcam from type, with symbolicLink as the only constructor argument; a
            // type that is not a UVCDeviceBase makes the cast throw. The webcam is listed and
            // announced with no duplicate or validity check.
            UVCDeviceBase dev = (UVCDeviceBase)Activator.CreateInstance(type, symbolicLink);
            lock (_devices) {
                _devices.Add(dev);
            }
            OnDeviceAdded(dev);
        }

        /// <summary>
        /// Try remove device from device list
        /// </summary>
        /// <param name="device">Device wanted to remove</param>
        internal void RemoveWebcam(UVCDeviceBase device) {
            // Works like RemoveDevice, but without unlinking, headset counting, stopping or paired
            // re-adds. DeviceRemoved fires either way, the name is released only if the webcam was
            // listed, and the webcam is disposed in every case.
            if (device == null)
                return;

            bool valid = false;
            lock (_devices) {
                valid = _devices.Remove(device);
            }

            if (DeviceRemoved != null) {
                DeviceRemoved(this, device);
            }

            if (valid) {
                lock (_deviceNames) {
                    for (int i = 0; i < _deviceNames.Count; i++) {
                        if (String.Equals(device.Name, _deviceNames[i])) {
                            _deviceNames.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            device.Dispose();

        }

        public void LoadAllDevices() {
            // Replays the current state for a new listener: DeviceAdded for each listed device
            // with a non-empty DeviceID, MonitorAdded for each monitor, and then AllMirrorChanged
            // with the current mirror list, which is null before SetAllMirrorInfo has run. All of
            // these are raised while _devices is locked.
            lock (_devices) {
                foreach (var device in _devices) {
                    if (!String.IsNullOrEmpty(device.DeviceID) && DeviceAdded != null) {
                        Logger.WriteLine($"DeviceAdded: LoadAllDevices, Device: {device.Model}");
                        DeviceAdded(this, device);
                    }
                }

                //monitor around
                if (monitors != null) {
                    foreach (var monitor in monitors) {
                        MonitorAdded?.Invoke(this, monitor);
                    }
                }

                if (AllMirrorChanged != null) {
                    AllMirrorChanged(this, _allMirrorInfo);
                }
            }
        }

        public void ReloadDevice(string deviceId) {
            // Raises DeviceAdded again for every listed device whose DeviceID equals deviceId,
            // ignoring case.
            lock (_devices) {
                foreach (var device in _devices) {
                    if (String.Equals(device.DeviceID, deviceId, StringComparison.OrdinalIgnoreCase) && DeviceAdded != null) {
                        DeviceAdded(this, device);
                    }
                }
            }
        }

        internal void OnUpdateDriverInstallationProgress(int progress, int reason) {
            // Records reason first so InstallDrivers can fall back to it, then sends progress and
            // reason as an UpdateDriverInstallationProgress command through CommandTransporter
            // without waiting for the send.
            _driverInstallationExitCode = reason;
            CommandTransporter.SendCommandAsync<SelviTecCenterCommand<int, int>>(new SelviTecCenterCommand<int, int>() {
                CommandType = SelviTecCenterCommandType.UpdateDriverInstallationProgress,
                Arg1 = progress,
                Arg2 = reason
            });
        }

        internal void SetOsdData(string deviceID, OsdConfig osd) {
            // Forwards to the first monitor with this ID and ignores unknown IDs. The list is read
            // without monitorLocker.
            if (monitors != null) {
                SelviTecMonitorBase match = monitors.FirstOrDefault(x => x.PhysicalData.DeviceID == deviceID);
                if (match != null) {
                    match.SetOsdData(osd);
                }
            }
        }

        internal void ResetOsdData(string deviceID, OsdReset reset) {
            // Same lookup as SetOsdData, forwarding a reset request instead.
            if (monitors != null) {
                SelviTecMonitorBase match = monitors.FirstOrDefault(x => x.PhysicalData.DeviceID == deviceID);
                if (match != null) {
                    match.ResetOsdData(reset);
                }
            }
        }

        internal void RequestFreshOsd(SelviTecMonitorBase monitor) {
            if (monitor != null) {
                MonitorDataRefreshed?.Invoke(this, monitor);
            }
        }

        internal void ResetMonitors() {
            if (monitors != null) {
                // The IDs are copied with ToList first, because RemoveMonitorDevice removes
                // entries from monitors, and a List throws if it changes while it is being
                // enumerated.
                foreach (var deviceID in monitors.Select(x => x.PhysicalData.DeviceID).ToList()) {
                    RemoveMonitorDevice(deviceID);
                }
            }
        }

        internal void NotifyOsdOn(string deviceID) {
            // Raises MonitorOsdOn under monitorLocker for a known monitor; unknown IDs are
            // ignored.
            lock (monitorLocker) {
                if (monitors != null) {
                    var monitor = monitors.FirstOrDefault(x => x.PhysicalData.DeviceID == deviceID);
                    if (monitor != null) {
                        MonitorOsdOn?.Invoke(this, monitor);
                    }
                }
            }
        }

        internal void UpdateMontorDevice(PhysicalMonitorInfo vcpDevice) {
            // Under monitorLocker, hands the new VCP data to the monitor with the same DeviceID;
            // unknown IDs are ignored.
            lock (monitorLocker) {
                var index = monitors.FindIndex(x => x.PhysicalData.DeviceID == vcpDevice.DeviceID);
                if (index != -1) {
                    monitors[index].UpdateVCPHandle(vcpDevice);
                }
            }
        }

        /// <summary>
        /// Type of the entries held by _deviceQueue: a device ID and whether it was added.
        /// </summary>
        class DeviceAction
        {
            public string DeviceId { get; set; }

            public bool Added { get; set; }
        }
    }
}
