/*
 * Base for the app's HID devices: Start opens a device path for reading and writing and subscribes
 * to its input reports, and Stop unsubscribes and releases it. Derived classes override
 * HidDeviceInputReportReceived to parse reports and use _hidDevice to send them. DeviceId holds
 * the lowercased path, which SelviTecCenter.RemoveDevice compares against.
 */
using System;
using Windows.Foundation;
using ValriRexGeneralHelper.Common;
using ValriRexGeneralHelper.Models;
using ValriRexGeneralHelper.Models.HID;

namespace ValriRexGeneralHelper.Devices.HID
{
    public class SelviTecHidDevice : ISelviTecDevice
    {
        // The unique stirng identifu the HID device.
        public string DeviceId { get; protected set; }

        // The HID device vendor ID.
        public ushort VID { get; protected set; }

        // The HID device product ID.
        public ushort PID { get; protected set; }

        // SelviTec device model
        public SelviTecDeviceModel Model { get; protected set; }

        /// <summary>
        /// Open device; null before Start succeeds and after Stop.
        /// </summary>
        protected HidDevice _hidDevice = null;
        protected object _hidDeviceGuard = new object();

        /// <summary>
        /// Returns true only when the path opened to a valid handle; any device this instance
        /// already holds is stopped first, so one instance never keeps two handles. Non-HID info
        /// and exceptions give false.
        /// </summary>
        public bool Start(IDeviceInfo deviceInfo)
        {
            bool ret = false;
            Stop();

            try
            {
                if (deviceInfo is HidDeviceInfo)
                {
                    // Read and write access
                    var hidDevice = HidDevice.FromId(deviceInfo.DevicePath.ToLowerInvariant(), 0xC0000000u);
                    if (hidDevice.IsValid)
                    {
                        lock (_hidDeviceGuard)
                        {
                            DeviceId = deviceInfo.DevicePath.ToLowerInvariant();
                            VID = hidDevice.VendorId;
                            PID = hidDevice.ProductId;
                            _hidDevice = hidDevice;
                            _hidDevice.InputReportReceived += HidDeviceInputReportReceived;
                        }
                        ret = true;
                    }
                    else
                    {
                        // An invalid handle is released here because it never reaches _hidDevice,
                        // where Stop would release it.
                        hidDevice.Close();
                        hidDevice.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
            }

            return ret;
        }

        public void Stop()
        {
            try
            {
                lock (_hidDeviceGuard)
                {
                    if (_hidDevice != null)
                    {
                        // Detaches the handler before closing and drops the reference, so a later
                        // Start begins from null.
                        _hidDevice.InputReportReceived -= HidDeviceInputReportReceived;
                        _hidDevice.Close();
                        _hidDevice.Dispose();
                        _hidDevice = null;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
            }
        }

        // Methods
        protected virtual void HidDeviceInputReportReceived(HidDevice sender, Byte[] args)
        {
            // Overridden by derived classes to handle input reports
        }

    }
}
