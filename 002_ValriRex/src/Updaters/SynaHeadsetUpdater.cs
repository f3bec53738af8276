using System;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    /// <summary>
    /// Flashes the Synaptics codec of a wired headset through SynaCapeUpdater. The image is named
    /// after the codec's VID and PID: .sfs for the Syna headsets and .cpx for the CPX ones.
    /// </summary>
    public class SynaHeadsetUpdater : ISynFwUpgradeCallbacks
    {
        private readonly SelviTecDeviceModel updateModel;
        private readonly string hidPattern;

        /// <summary>
        /// Throws for a model that has no Synaptics codec.
        /// </summary>
        public SynaHeadsetUpdater(SelviTecDeviceModel model)
        {
            updateModel = model;
            switch (model)
            {
                case SelviTecDeviceModel.Headset_CloudFlightS:
                    // Each pattern names the codec's VID and PID and the interface number to open.
                    hidPattern = "HID#VID_0951&PID_16EA&MI_05";
                    break;
                case SelviTecDeviceModel.Headset_CloudAlphaS:
                    // Two VID/PID pairs are listed here. The image name comes from whichever
                    // device is listed first, so either pair can name it.
                    hidPattern = "(HID#VID_0951&PID_16ED&MI_05)|(HID#VID_03F0&PID_0C91&MI_05)";
                    break;
                case SelviTecDeviceModel.Headset_StingerCoreWired:
                    hidPattern = "HID#VID_0951&PID_1709&MI_03";
                    break;
                case SelviTecDeviceModel.Headset_StingerS:
                    hidPattern = "HID#VID_0951&PID_1715&MI_03";
                    break;
                default:
                    throw new ArgumentException($"No Synaptics codec in {model}");
            }
        }

        public bool UpdateSynaHeadset(string fwPath)
        {
            return Update(fwPath, ".sfs");
        }

        public bool UpdateSynaCPXHeadset(string fwPath)
        {
            return Update(fwPath, ".cpx");
        }

        private bool Update(string fwPath, string extension)
        {
            int ret = -1;
            try
            {
                // Updating 0 is posted before the search, so a missing device shows Updating and
                // then Failure.
                UpdateProgress(UpdateFirmwareState.Updating, 0);
                var devices = HidDevice.FindHidDevice(hidPattern);
                if (devices.Count > 0)
                {
                    // Only the first match is updated, even when several devices fit the pattern.
                    Utils.ParseVIDPID(devices[0], out ushort vid, out ushort pid);
                    using (var updater = new SynaCapeUpdater())
                    {
                        // VID 0x0951 and PID 0x16EA with ".sfs" give "095116EA.sfs".
                        ret = updater.Initialize(vid, pid, Path.Combine(fwPath, $"{vid:X4}{pid:X4}{extension}"));
                        // Each step runs only while ret is 0, so ret keeps the first nonzero code,
                        // and that code is logged.
                        if (ret == 0)
                        {
                            updater.SetCallbacks(this);
                            ret = updater.ConnectDevice();
                        }
                        if (ret == 0)
                        {
                            ret = updater.Upgrade();
                        }
                        // DisconnectDevice runs even after a failed Initialize or ConnectDevice.
                        updater.DisconnectDevice();
                    }
                }
                else
                {
                    Logger.WriteLine($"{updateModel} not found: {hidPattern}");
                }
            }
            catch (Exception ex)
            {
                // Any exception counts as failure with code -1.
                Logger.WriteLine(ex);
                ret = -1;
            }

            Logger.WriteLine($"Syna update of {updateModel}: {ret}");
            if (ret == 0)
            {
                UpdateProgress(UpdateFirmwareState.Success, 1000);
                return true;
            }
            UpdateProgress(UpdateFirmwareState.Failure, 0);
            return false;
        }

        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            SelviTecCenter.Center.Updater.OnUpdating(updateModel, state, progress);
        }

        public void OnSynaProgress(short nProgress)
        {
            // Times ten: 45 becomes 450, and 100 becomes the 1000 that success posts.
            UpdateProgress(UpdateFirmwareState.Updating, nProgress * 10);
        }
    }
}
