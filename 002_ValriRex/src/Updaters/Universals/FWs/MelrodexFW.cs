using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ValriRex.Common;
using ValriRex.Common.Object.FWUpdate;
using ValriRex.Devices;
using ValriRex.Devices.Universals;

namespace ValriRex.Updaters.Universals.FWs
{
    /// <summary>
    /// Flashes a universal wireless device through the vendor's FWUpdater.dll, the way the
    /// Pulsefire Haste Wireless is flashed: the part the device was found on first, then the
    /// product over its cable when it needs an update too. A part counts as updated only when the
    /// library reports success and the part is found again afterwards.
    /// </summary>
    class MelrodexFW : IUniversalStrategy
    {
        public delegate void MelrodexUpdateProgressHandler(int state, int progress);

        [DllImport("Haste2WirelessFWUpdate\\FWUpdater.dll")]
        public static extern bool FWU_Update([MarshalAs(UnmanagedType.LPTStr)] string fwPath, MelrodexUpdateProgressHandler handler);

        [DllImport("Haste2WirelessFWUpdate\\FWUpdater.dll")]
        public static extern uint FWU_Get_FW_ErrorCode();

        private readonly SelviTecDevice _device;
        private readonly IMelrodexFirmware _firmware;
        private readonly FWProgressHelper _progress;

        public MelrodexFW(SelviTecDevice device)
        {
            _device = device;
            _firmware = (IMelrodexFirmware)device;
            _progress = new FWProgressHelper(device.Model, 100);
        }

        public bool Start()
        {
            Logger.WriteLine($"Updating {_device.Model} through {_firmware.GetDllFilePath()}");

            var targets = new List<UpdateTarget>();
            if (IsTarget(UpdateTarget.Product))
            {
                targets.Add(UpdateTarget.Product);
            }
            else
            {
                targets.Add(UpdateTarget.Mouse);
                if (_device.ProductNeedUpdate)
                {
                    targets.Add(UpdateTarget.Product);
                }
            }

            foreach (var target in targets)
            {
                if (!UpdatePart(target))
                {
                    return false;
                }
            }

            _progress.Completed();
            return true;
        }

        private bool IsTarget(UpdateTarget target)
        {
            return Utils.IsCultureInvariantMatch(_device.DeviceID, _firmware.GetDevicePattern(target, false), _firmware.GetDevicePattern(target, true));
        }

        private bool UpdatePart(UpdateTarget target)
        {
            var patterns = new[] { _firmware.GetDevicePattern(target, false), _firmware.GetDevicePattern(target, true) };
            var devices = HidDevice.FindHidDevice(patterns);
            if (devices.Count == 0)
            {
                // Waits for the part to be plugged in.
                _progress.Stage(UpdateFirmwareState.PlugProductWithPic, 0);
                while (devices.Count == 0)
                {
                    Thread.Sleep(1000);
                    devices = HidDevice.FindHidDevice(patterns);
                }
            }

            _progress.Stage(target == UpdateTarget.Product ? UpdateFirmwareState.UpdatingProduct : UpdateFirmwareState.UpdatingAdapter, 0);
            var file = Path.Combine(Utils.InstalledLocation, @"Assets\Firmware", _firmware.GetFirmwareBinPath(target));
            Logger.WriteLine($"Updating {target}: {file}");
            if (!FWU_Update(file, OnUpdateProgress))
            {
                Logger.WriteLine($"Failed to update {target}! Error Code: 0x{FWU_Get_FW_ErrorCode():X}");
                return false;
            }

            // The part restarts in its normal mode after the flash.
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(1000);
                if (HidDevice.FindHidDevice(_firmware.GetDevicePattern(target, false)).Count > 0)
                {
                    return true;
                }
            }
            Logger.WriteLine($"{target} was not found after the update");
            return false;
        }

        /// <summary>
        /// The library reports 0 to 100 per state; states above 10 are only logged.
        /// </summary>
        private void OnUpdateProgress(int state, int progress)
        {
            if (state <= 10)
            {
                _progress.Stage(UpdateFirmwareState.Updating, state >= 8 ? 1000 : progress * 10);
            }
            Console.WriteLine($"{state} {progress}");
        }
    }
}
