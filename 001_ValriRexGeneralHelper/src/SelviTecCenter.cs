/*
 * Single shared registry of opened devices. Start enumerates present HID devices and passes each
 * to AddDevice, which opens only supported Ralphie paths as HeadsetRalphie; MainForm adds and
 * removes devices as arrival and removal messages come in and asks FindDeviceByModel for matches.
 * _devicesGuard covers the list in AddDevice, RemoveDevice and FindDeviceByModel.
 */
using System.Collections.Generic;
using ValriRexGeneralHelper.Common;
using ValriRexGeneralHelper.Devices.HID.Headset;
using ValriRexGeneralHelper.Models;
using ValriRexGeneralHelper.Models.HID;

namespace ValriRexGeneralHelper
{
    public sealed class SelviTecCenter
    {
        // The instance of this singleton
        private static SelviTecCenter _instance;

        // The instance guard for synchronizing the creation of the singleton instance
        private static readonly object _instanceGuard = new object();

        // All the SelviTec devices detected
        private List<ISelviTecDevice> _devices;

        // Instance accessor for other classes to access
        public static SelviTecCenter Instance
        {
            // Double-checked lock: the outer check skips locking once the instance exists, and the
            // inner one keeps two threads from both creating it.
            get
            {
                if (_instance == null)
                {
                    lock (_instanceGuard)
                    {
                        if (_instance == null)
                        {
                            _instance = new SelviTecCenter();
                        }
                    }
                }
                return _instance;
            }
        }

        private object _devicesGuard = new object();

        private SelviTecCenter()
        {
            _devices = new List<ISelviTecDevice>();
        }

        public void Start()
        {
            // Detect connected devices using HID interface
            var devices = Common.DeviceDetection.DetectAllDevices();
            foreach (var device in devices)
            {
                AddDevice(device);
            }
        }
        /// <summary>
        /// Stops every device and empties the list; Start can rebuild it afterwards, as on power
        /// resume.
        /// </summary>
        public void Stop()
        {
            // Stop all the SelviTec devices and clear the list
            foreach (var dev in _devices)
            {
                dev.Stop();
            }
            _devices.Clear();
        }

        /// <summary>
        /// Ignores null and non-HID info. A device joins the list only if its Start succeeded.
        /// </summary>
        public void AddDevice(IDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                return;
            }

            if (deviceInfo is HidDeviceInfo hidDeviceInfo)
            {
                // The supported-path check runs first; the Ralphie path match then decides which
                // class is created.
                if (Utils.IsSupportedDevice(hidDeviceInfo.DevicePath, GlobalValues.SupportedDevicePaths))
                {
                    if (Utils.IsCultureInvariantMatch(
                        hidDeviceInfo.DevicePath.ToLowerInvariant(), GlobalValues.RalphieDevicePath) 
                        || Utils.IsCultureInvariantMatch(
                        hidDeviceInfo.DevicePath.ToLowerInvariant(), GlobalValues.RalphieTreadDevicePath))
                    {
                        var keyboard = new HeadsetRalphie();
                        if (keyboard.Start(hidDeviceInfo))
                        {
                            lock (_devicesGuard)
                            {
                                _devices.Add(keyboard);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the entry by lowercased path, matching the lowercased DeviceId set in
        /// SelviTecHidDevice.Start; it is removed from the list before Stop releases it. Unknown
        /// paths are ignored.
        /// </summary>
        public void RemoveDevice(IDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                return;
            }

            if (deviceInfo is HidDeviceInfo hidDeviceInfo)
            {
                if (Utils.IsSupportedDevice(hidDeviceInfo.DevicePath, GlobalValues.SupportedDevicePaths))
                {
                    lock (_devicesGuard)
                    {
                        var dev = _devices.Find(x => x.DeviceId.Equals(hidDeviceInfo.DevicePath.ToLowerInvariant()));
                        if (dev != null)
                        {
                            _devices.Remove(dev);
                            dev.Stop();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// FindAll returns a new list, so callers can iterate it while other threads change
        /// _devices.
        /// </summary>
        public List<ISelviTecDevice> FindDeviceByModel(SelviTecDeviceModel targetModel)
        {
            lock (_devicesGuard)
            {
                var ret = _devices.FindAll(x => x.Model == targetModel);
                return ret;
            }
        }
    }
}
