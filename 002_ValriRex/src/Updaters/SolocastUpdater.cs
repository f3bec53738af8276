/*
 * Updates a microphone's firmware by launching an external updater executable with elevation and
 * waiting for it to exit. The constructor turns the HID device id into a numeric type code passed
 * on the command line, and Upgrade reports fixed progress steps around the process run and Success
 * at the end.
 */
using ValriRex.Common;
using ValriRex.Devices;
using static ValriRex.Devices.SelviTecCenter;
using System;
using System.Diagnostics;
using System.IO;

namespace ValriRex.Updaters
{
    public class SolocastUpdater
    {
        /// <summary>
        /// Stays -1 when the id matches none of the listed interfaces, and is then passed to the
        /// tool unchanged.
        /// </summary>
        private int _type = -1;

        /// <summary>
        /// Two listed ids share code 2, and no id maps to 4.
        /// </summary>
        public SolocastUpdater(string deviceId)
        {
            if (Utils.IsCultureInvariantMatch(deviceId, new[] { "HID#VID_03F0&PID_078B&MI_02&Col01" }))
            {
                _type = 1;
            }
            else if (Utils.IsCultureInvariantMatch(deviceId, new[] { "HID#VID_03F0&PID_0592&MI_02&Col01", "HID#VID_03F0&PID_0992&MI_02&Col02" }))
            {
                _type = 2;
            }
            else if (Utils.IsCultureInvariantMatch(deviceId, new[] { "HID#VID_0951&PID_170F&MI_02&Col01" }))
            {
                _type = 3;
            }
            else if (Utils.IsCultureInvariantMatch(deviceId, new[] { "HID#VID_03F0&PID_098B&MI_02" }))
            {
                _type = 5;
            }
        }

        /// <summary>
        /// Throws instead of returning false when the tool exits with a nonzero code other than one
        /// specific accepted value, so true is the only return value. Progress 0, 200 and 400 are
        /// sent before and right after start, then 999 and Success with 1000 after exit.
        /// </summary>
        public bool Upgrade(string fwPath)
        {
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Mircophone_Solocast, ValriRex.Devices.UpdateFirmwareState.Updating, 0);

            var filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CodecFWUpdater.exe");

            ProcessStartInfo process = new ProcessStartInfo(filepath);
            // With type 2 and folder fw the arguments read -t 2 -c "fw"; the quotes keep a path
            // with spaces as one argument.
            process.Arguments = $@"-t {_type} -c ""{fwPath}""";
            // Shell execution is required for the runas verb, which asks Windows to start the tool
            // elevated.
            process.UseShellExecute = true;
            process.CreateNoWindow = false;
            process.Verb = "runas";
            
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Mircophone_Solocast, ValriRex.Devices.UpdateFirmwareState.Updating, 200);

            using (Process proc = new Process())
            {
                proc.StartInfo = process;
                proc.Start();

                ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Mircophone_Solocast, ValriRex.Devices.UpdateFirmwareState.Updating, 400);

                proc.WaitForExit();

                if (proc.ExitCode != 0 && proc.ExitCode != -1073740791)
                {
                    throw new Exception("Failed to update solocast.");
                }
            }

            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Mircophone_Solocast, ValriRex.Devices.UpdateFirmwareState.Updating, 999);
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(SelviTecDeviceModel.Mircophone_Solocast, ValriRex.Devices.UpdateFirmwareState.Success, 1000);

            return true;
        }
    }
}
