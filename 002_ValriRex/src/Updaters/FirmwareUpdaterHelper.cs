/*
 * Routes a firmware update request to one updater class chosen by device model and reports the
 * outcome as a bool. Each public method builds the same firmware folder path under
 * Utils.InstalledLocation, constructs one updater and hands it that folder; the updater does all
 * device work and returns the result. UpdateFirmware tests the model against a chain of
 * independent if blocks whose model sets do not overlap, so at most one updater runs per call. The
 * two Ralphie methods and UpdateHasteWireless are separate entry points that each drive a single
 * updater.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    public class FirmwareUpdaterHelper
    {
        /// <summary>
        /// Returns false for a model that no branch names, because result starts false and each
        /// block runs only for its own models. Most branches read deviceIds through FirstOrDefault,
        /// so an empty list hands those updaters null; only the Duocast and CloudMIXBuds updaters
        /// receive the whole list. versions is forwarded unparsed to the Sonix and CloudIIWireless
        /// updaters.
        /// </summary>
        public bool UpdateFirmware(SelviTecDeviceModel updateModel, List<string> deviceIds, string versions)
        {
            // Every entry point uses this same folder, and each updater picks its own image file
            // names inside it.
            string firmwarePath = Path.Combine(Utils.InstalledLocation, @"Assets\Firmware");
            Console.WriteLine(firmwarePath);
            Console.WriteLine("Model: {0}", updateModel);
            bool result = false;
            if (updateModel == SelviTecDeviceModel.MousePulsefireDart)
            {
                PulsefireDartUpdater updater = new PulsefireDartUpdater();
                result = updater.UpdateFirmware(firmwarePath);
            }
            // These ten models share the Sonix path; the updater receives the model, the first
            // device id and the raw versions string.
            if (updateModel == SelviTecDeviceModel.KeyboardAlloyOriginsCore ||
                updateModel == SelviTecDeviceModel.KeyboardAlloyOrigins ||
                updateModel == SelviTecDeviceModel.KeyboardAlloyElite_II ||
                updateModel == SelviTecDeviceModel.KeyboardAlloyOrigins60 ||
                updateModel == SelviTecDeviceModel.KeyboardAlloyOrigins65 ||
                updateModel == SelviTecDeviceModel.KeyboardAlloyMKW100 ||
                updateModel == SelviTecDeviceModel.MousePulsefireHaste ||
                updateModel == SelviTecDeviceModel.MousePulsefireFPSProCD ||
                updateModel == SelviTecDeviceModel.MousePad_FURYUltra ||
                updateModel == SelviTecDeviceModel.MousePad_PulsefireMatRGB)

            {
                var sonixUpdater = new SonixUpdater(updateModel, deviceIds.FirstOrDefault(), versions);
                result = sonixUpdater.Upgrade(firmwarePath);
            }
            if (updateModel == SelviTecDeviceModel.Microphone_QuadcastS)
            {
                var deviceId = deviceIds.FirstOrDefault();
                // A first device id that matches one of these three patterns goes to
                // QuadcastUpdater's WB controller routine; any other id falls through to the Sonix
                // path with the same model.
                if (Utils.IsCultureInvariantMatch(deviceId, new string[] { "HID#VID_03F0&PID_068C&MI_00", "HID#VID_03F0&PID_028C&MI_00", "HID#VID_0951&PID_1774" }))
                {
                    var quadcastUpdater = new QuadcastUpdater();
                    result = quadcastUpdater.UpdateWBControllerFirmware(firmwarePath, deviceId);
                }
                else
                {
                    var sonixUpdater = new SonixUpdater(updateModel, deviceId, versions);
                    result = sonixUpdater.Upgrade(firmwarePath);
                }
            }
            if (updateModel == SelviTecDeviceModel.Mircophone_Solocast)
            {
                var solocastUpdater = new SolocastUpdater(deviceIds.FirstOrDefault());
                result = solocastUpdater.Upgrade(firmwarePath);
            }
            if (updateModel == SelviTecDeviceModel.Microphone_Duocast)
            {
                var duocastUpdater = new DuocastUpdater(deviceIds);
                result = duocastUpdater.UpdateFirmware(firmwarePath);
            }
            // Alpha S and Flight S use UpdateSynaHeadset, while the Stinger models further down
            // call UpdateSynaCPXHeadset on the same updater class.
            if (updateModel == SelviTecDeviceModel.Headset_CloudAlphaS || updateModel == SelviTecDeviceModel.Headset_CloudFlightS)
            {
                SynaHeadsetUpdater updater = new SynaHeadsetUpdater(updateModel);
                result = updater.UpdateSynaHeadset(firmwarePath);
            }
            if (updateModel == SelviTecDeviceModel.Headset_CloudMIXBuds)
            {
                var updater = new OrcaUpdater(deviceIds);
                result = updater.Upgrade(firmwarePath);
            }
            if (updateModel == SelviTecDeviceModel.Headset_CloudIIWireless)
            {
                HeadsetCNXTAvneraUpdater updater = new HeadsetCNXTAvneraUpdater(updateModel, firmwarePath, versions);
                // Update returns an int code in which 0 means success, so any nonzero code, such
                // as -1 or -2 for a missing image file, maps to false.
                result = updater.Update() == 0;
            }
            // GSPYUpdater accepts only these six models and its constructor throws for any other.
            // Its UpdateFirmware returns true or throws, so a failure here propagates out of this
            // method rather than leaving result false.
            if (updateModel == SelviTecDeviceModel.KeyboardAlloyElite ||
                updateModel == SelviTecDeviceModel.KeyboardAlloyFPS ||
                updateModel == SelviTecDeviceModel.MousePulsefireSurge ||
                updateModel == SelviTecDeviceModel.MousePulsefireRaid ||
                updateModel == SelviTecDeviceModel.MousePulsefireFPSPro ||
                updateModel == SelviTecDeviceModel.MousePulsefireCore)
            {
                GSPYUpdater updater = new GSPYUpdater(updateModel);
                result = updater.UpdateFirmware(firmwarePath);
            }
            if (updateModel == SelviTecDeviceModel.Headset_StingerCoreWired || updateModel == SelviTecDeviceModel.Headset_StingerS)
            {
                SynaHeadsetUpdater updater = new SynaHeadsetUpdater(updateModel);
                result = updater.UpdateSynaCPXHeadset(firmwarePath);
            }
            if (updateModel == SelviTecDeviceModel.Headset_Cloud2CoreWireless)
            {
                Cloud2CoreWirelessUpdater updater = new Cloud2CoreWirelessUpdater(deviceIds.FirstOrDefault());
                result = updater.UpdateFirmware(firmwarePath);
            }
            if (updateModel == SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread)
            {
                TreadUpdater updater = new TreadUpdater(deviceIds.FirstOrDefault());
                // This path asks for UpdateMode.Both, whereas the remote-headset path below asks
                // the same updater for HeadsetOnly.
                result = updater.UpdateFirmware(UpdateMode.Both, firmwarePath);
            }
            if (updateModel == SelviTecDeviceModel.Headset_Cloud3Wireless)
            {
                Cloud3WirelessUpdater updater = new Cloud3WirelessUpdater(deviceIds.FirstOrDefault());
                result = updater.UpdateFirmware(firmwarePath);
            }
            
            
            return result;
        }
        #region Ralphie Remote Update

        /// <summary>
        /// Uses the same folder lookup as UpdateFirmware but always targets the first device id
        /// with RalphieUpdater; an empty list passes null.
        /// </summary>
        public bool UpdateRalphieModule(List<string> deviceIds)
        {
            string firmwarePath = Path.Combine(Utils.InstalledLocation, @"Assets\Firmware");
            Console.WriteLine(firmwarePath);
            Console.WriteLine("UpdateRalphieModule");
            RalphieUpdater updater = new RalphieUpdater(deviceIds.FirstOrDefault());
            return  updater.UpdateFirmware(firmwarePath);

        }

        /// <summary>
        /// Only Remote_Headset_Cloud2CoreWirelessTread is handled, and every other remote model
        /// returns false without creating an updater.
        /// </summary>
        public bool UpdateRalphieHeadset(SelviTecRemoteDeviceModel headsetDeviceModel, List<string> deviceIds)
        {
           
            string firmwarePath = Path.Combine(Utils.InstalledLocation, @"Assets\Firmware");
            Console.WriteLine(firmwarePath);
            Console.WriteLine("UpdateRalphieHeadset, headset model: {0}", headsetDeviceModel);

            if (headsetDeviceModel == SelviTecRemoteDeviceModel.Remote_Headset_Cloud2CoreWirelessTread)
            {
                TreadUpdater updater = new TreadUpdater(deviceIds.FirstOrDefault());
                return updater.UpdateFirmware(UpdateMode.HeadsetOnly, firmwarePath);
            }
            return false;
        }
        #endregion


        /// <summary>
        /// Takes no device ids and writes no console output; only the target value is passed to
        /// PulsefireHasteWirelessUpdater along with the folder.
        /// </summary>
        public bool UpdateHasteWireless(PulsefireHasteWirelessUpdater.UpdateTarget updateTarget)
        {
            string firmwarePath = Path.Combine(Utils.InstalledLocation, @"Assets\Firmware");
            PulsefireHasteWirelessUpdater updater = new PulsefireHasteWirelessUpdater(updateTarget);
            return updater.UpdateFirmware(firmwarePath);

        }
        
        
    }
}
