/*
 * Runs firmware updates for the Device property and reports failures through the Updating event.
 * DoUpgrade reads what it needs from the device and closes it, along with its paired devices,
 * before flashing. It unregisters them from SelviTecCenter, picks a helper method by model, and
 * rescans afterwards. UpgradeUniversalDevice hands the open device to UniversalUpdateHelper. Both
 * set UpgradeMode for the duration and clear it even when the update throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Analytics;
using ValriRex.Common;
using ValriRex.Devices.Mouse;
using ValriRex.Updaters;
using ValriRex.Updaters.Universals;

namespace ValriRex.Devices
{
    /// <summary>
    /// This is the wrapper of the firmware updater
    /// </summary>
    public sealed class Updater
    {
        /// <summary>
        /// The model being updated, for analytics and failure events.
        /// </summary>
        private SelviTecDeviceModel updateModel;
        private bool dialogIsPopup;

        /// <summary>
        /// Raised through OnUpdating; within this class it only reports failures, with a progress
        /// of 0.
        /// </summary>
        public event FirmwareProgressHandler Updating;

        public Updater()
        {
        }

        public SelviTecDevice Device { get; set; }

        public bool UpgradeMode { get; set; }

        public void OnUpdating(SelviTecDeviceModel updateModel, UpdateFirmwareState state, int progress)
        {
            Device_Updating(updateModel, state, progress);
        }

        /// <summary>
        /// The device is neither closed nor removed here. A false helper result and an exception
        /// both raise a Failure event; an exception is also logged and sent to analytics.
        /// </summary>
        public void UpgradeUniversalDevice()
        {
            try
            {
                UpgradeMode = true;
                updateModel = Device.Model;

                //### Tracking Start
                AnalyticsCenter.ReportInfo("Update Firmware", new Dictionary<string, object> { { "device", SelviTecDeviceUtils.GetShortDeviceTitle(updateModel) },
                    { "version", Device.Version },
                });

                var helper = new UniversalUpdateHelper(Device);
                if (!helper.UpdateFirmware())
                {
                    OnUpdating(updateModel, UpdateFirmwareState.Failure, 0);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(AppDomain.CurrentDomain.BaseDirectory ?? "");
                Logger.WriteLine(ex);

                OnUpdating(updateModel, UpdateFirmwareState.Failure, 0);

                //### Tracking Start
                AnalyticsCenter.ReportException("Update Firmware Failed", ex, "device", SelviTecDeviceUtils.GetShortDeviceTitle(updateModel));
            }
            // Reached on both paths, because the catch does not rethrow.
            UpgradeMode = false;
        }

        /// <summary>
        /// Closes Device and removes it from SelviTecCenter before flashing. The rescan at the end
        /// lets it be picked up again. Returns the helper's result, or false if an exception was
        /// thrown.
        /// </summary>
        public bool DoUpgrade()
        {
            UpgradeMode = true;
            // Read before the device is closed and removed below.
            var requiredVersions = Device.RequiredVersions;
            SelviTecCenter.Center.Updater.UpgradeMode = true;
            updateModel = Device.Model;

            //### Tracking Start
            AnalyticsCenter.ReportInfo("Update Firmware", new Dictionary<string, object> { { "device", SelviTecDeviceUtils.GetShortDeviceTitle(updateModel) },
                { "version", Device.Version },
            });

            var deviceInfo = new List<string>();

            //复合设备特殊处理
            if (updateModel == SelviTecDeviceModel.MousePulsefireDart)
            {
                // ToList takes a copy first, so RemoveDevice does not change the sequence being
                // walked. Each paired device appends its own info to deviceInfo before it is
                // closed.
                var devices = SelviTecCenter.Center.Devices
                    .Where(d => d.PairID == Device.PairID && d.Model == SelviTecDeviceModel.MousePulsefireDart)
                    .ToList();

                foreach (var device in devices)
                {
                    device.RetriveUpdateDeviceInfo(deviceInfo);
                    device.CloseDevice();
                    SelviTecCenter.Center.RemoveDevice(device);
                }
            }
            else
            {
                Device.RetriveUpdateDeviceInfo(deviceInfo);

                Device.CloseDevice();
                SelviTecCenter.Center.RemoveDevice(Device);
            }

            var ret = false;
            try
            {
                var helper = new FirmwareUpdaterHelper();
                // Model-specific steps. For every other model the generic UpdateFirmware below
                // runs.
                switch (updateModel)
                {
                    case SelviTecDeviceModel.MousePulsefireHasteWireless:

                        var mouse = Device as MousePulsefireHasteWireless;
                        // The lock is held for the whole flash, so other code locking
                        // UpdateCheckLock waits until it ends.
                        lock (mouse.UpdateCheckLock)
                        {
                            var target = mouse.UpdateTarget;
                            Logger.WriteLine($"updateTarget: {target}");
                            ret = helper.UpdateHasteWireless(target);
                        }
                        break;
                    case SelviTecDeviceModel.Headset_Ralphie:
                        var headset = Device as SelviTecHeadsetDevice;
                        // If Device is not a SelviTecHeadsetDevice, nothing is flashed, ret stays
                        // false and no Failure event is raised.
                        if (headset != null)
                        {
                            // Unknown updates only the module; any other remote model selects the
                            // headset update for that model.
                            if (headset.RemoteDeviceModel == SelviTecRemoteDeviceModel.Unknown)
                            {
                                ret = helper.UpdateRalphieModule(deviceInfo);
                            }
                            else
                            {
                                ret = helper.UpdateRalphieHeadset(headset.RemoteDeviceModel, deviceInfo);
                            }
                        }
                        break;
                }

                // Mirrors the two cases above. For MousePulsefireDart, for example, UpdateFirmware
                // receives the info gathered from every paired device.
                if (updateModel != SelviTecDeviceModel.MousePulsefireHasteWireless && updateModel != SelviTecDeviceModel.Headset_Ralphie)
                {
                    ret = helper.UpdateFirmware(updateModel, deviceInfo, requiredVersions);
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves ret false, because no assignment completes before the
                // throw.
                Logger.WriteLine(AppDomain.CurrentDomain.BaseDirectory ?? "");
                Logger.WriteLine(ex);

                OnUpdating(updateModel, UpdateFirmwareState.Failure, 0);

                //### Tracking Start
                AnalyticsCenter.ReportException("Update Firmware Failed", ex, "device", SelviTecDeviceUtils.GetShortDeviceTitle(updateModel));
            }
            UpgradeMode = false;
            // Runs whether the flash succeeded or not, so a device that is still present is
            // registered again.
            SelviTecCenter.Center.ScanUnloadedDevices();
            return ret;
        }

        private void Device_Updating(SelviTecDeviceModel model, UpdateFirmwareState state, int progress)
        {
            // With no subscribers nothing happens.
            Updating?.Invoke(model, state, progress);
        }
    }
}
