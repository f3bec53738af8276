/*
 * Main window that ties the parts together at runtime. OnLoad starts the Wi-Fi monitor, opens
 * supported devices through SelviTecCenter, registers the window for HID arrival and removal, and
 * subscribes to power events; OnClosed undoes each of these. WndProc turns device-change messages
 * into AddDevice and RemoveDevice calls, each Wi-Fi poll is forwarded to every Ralphie headset,
 * and a resume from sleep reopens all devices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using ValriRexGeneralHelper.Common;
using ValriRexGeneralHelper.Monitors;
using ValriRexGeneralHelper.Models;
using ValriRexGeneralHelper.Models.HID;
using ValriRexGeneralHelper.Models.Monitors;

namespace ValriRexGeneralHelper
{
    public partial class MainForm : Form
    {
        private WiFiInterfaceMonitor _wifiInterfaceMonitor;

        public MainForm()
        {
            InitializeComponent();
            _wifiInterfaceMonitor = new WiFiInterfaceMonitor();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Logger.WriteLine("MainForm onLoaded");

            _wifiInterfaceMonitor.OnWifiInfoUpdated += OnWiFiInfoUpdated;
            _wifiInterfaceMonitor.Start();

            SelviTecCenter.Instance.Start();
            // Uses this.Handle, which exists by OnLoad; arrival and removal messages then reach
            // WndProc.
            DeviceDetection.RegisterDeviceNotification(this.Handle);
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }


        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Logger.WriteLine("MainForm onClosed");

            _wifiInterfaceMonitor.Stop();
            SelviTecCenter.Instance.Stop();
            DeviceDetection.UnregisterDeviceNotification();
            Logger.StopLogging();
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
        }

        /// <summary>
        /// base.WndProc runs for every message, including the device-change ones handled here.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case Win32APIs.WM_DEVICECHANGE:
                    switch (m.WParam.ToInt32())
                    {
                        case Win32APIs.DBT_DEVICEARRIVAL:
                            // AddDevice and RemoveDevice both return early when given null info.
                            SelviTecCenter.Instance.AddDevice(Utils.ParseWindowMessageToHidDeviceInfo(ref m));
                            break;
                        case Win32APIs.DBT_DEVICEREMOVECOMPLETE:
                            SelviTecCenter.Instance.RemoveDevice(Utils.ParseWindowMessageToHidDeviceInfo(ref m));
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Runs on the monitor's background thread, not the UI thread.
        /// </summary>
        private void OnWiFiInfoUpdated(List<WifiInterfaceInfo> infos)
        {
            Logger.WriteLine($"OnWiFiInfoUpdated, found [{infos.Count}] wlan interfaces.");
            foreach (var info in infos)
            {
                Logger.WriteLine($"Name: {info.Name}, Desc: {info.Description}, State: {info.State}, Band: {info.Band}, Channel: {info.Channel}");
            }

            if (infos.Count > 0)
            {
                // FindDeviceByModel returns a new list, so this loop runs outside the center's
                // lock; Ralphie entries are the HeadsetRalphie instances created in AddDevice.
                var ralphie = SelviTecCenter.Instance.FindDeviceByModel(SelviTecDeviceModel.Ralphie);
                foreach (var dev in ralphie)
                {
                    (dev as Devices.HID.Headset.HeadsetRalphie).SetWiFiChannel(infos);
                }
            }
        }
        /// <summary>
        /// On resume, Stop closes and drops every device and Start enumerates and reopens the
        /// present ones; any exception is swallowed.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // ACPI resume from suspend(S3)
            if (e.Mode == PowerModes.Resume)
            {
                try
                {
                    SelviTecCenter.Instance.Stop();
                    SelviTecCenter.Instance.Start();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
