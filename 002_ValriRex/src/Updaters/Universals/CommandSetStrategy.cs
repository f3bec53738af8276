using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Devices.Universals;
using ValriRex.Devices.Universals.Commands;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Updaters.Universals
{
    /// <summary>
    /// Flashes a command-set device: the device is switched into its bootloader, then the DFU
    /// endpoint gets Connected, SyncPackage, the app ROM header (file length and the first 48 bytes),
    /// one body package per 56 bytes, and BackToAppMode. Each report must be answered by an input
    /// report that repeats its command byte and package number. A report left unanswered sends
    /// Reset and fails the update.
    /// </summary>
    class CommandSetStrategy : IUniversalStrategy
    {
        private readonly SelviTecDevice _device;
        private readonly ICommandSetFirmware _firmware;

        public CommandSetStrategy(SelviTecDevice device)
        {
            _device = device;
            _firmware = (ICommandSetFirmware)device;
        }

        public bool Start()
        {
            var binFile = Path.Combine(Utils.InstalledLocation, @"Assets\Firmware", _firmware.GetFirmwareBinFile());
            var binFileData = File.ReadAllBytes(binFile);
            Logger.WriteLine($"Command set update {_device.Model} ({_firmware.GetODM()}): {binFile}, {binFileData.Length} bytes");

            var bodyCount = (Math.Max(binFileData.Length - BootloaderConst.APP_ROM_HEADER_SIZE, 0) + BootloaderConst.APP_ROM_BODY_SIZE - 1) / BootloaderConst.APP_ROM_BODY_SIZE;
            var progress = new FWProgressHelper(_device.Model, bodyCount + BootloaderConst.BOOTLOADER_FIXED_CMD_COUNT);
            progress.Stage(UpdateFirmwareState.EnterBootloader, 0);

            if (!_firmware.IsDFUMode())
            {
                new EnterBootloaderCMD().Execute(_device);
            }

            var paths = HidDevice.WaitAndGetHidDevicePathes(BootloaderConst.READ_TIME_OUT, _firmware.GetDFUEndpoints());
            if (paths.Count == 0)
            {
                Logger.WriteLine($"DFU endpoint {_firmware.GetDFUEndpoints()} not found");
                return false;
            }

            using (var dfu = new HidDevice(paths[0], 0xC0000000, 0x80000000))
            {
                var commands = new List<UniversalCMDBase>
                {
                    new BootloaderConnectedCMD(),
                    new BootloaderSyncPackageCMD(),
                    new BootloaderAppRomHeaderCMD(binFileData, 0),
                };
                for (int i = 0; i < bodyCount; i++)
                {
                    commands.Add(new BootloaderAppRomBodyCMD(binFileData, i + 1, BootloaderConst.APP_ROM_HEADER_SIZE + i * BootloaderConst.APP_ROM_BODY_SIZE));
                }
                commands.Add(new BootloaderBackToAppModeCMD(bodyCount + 1));

                foreach (var command in commands)
                {
                    progress.Update();
                    foreach (var buffer in command.CreateBuffers())
                    {
                        if (!dfu.SetOutputReport(buffer) || !WaitAnswer(dfu, buffer))
                        {
                            Logger.WriteLine($"Bootloader did not answer {Utils.BytesToHex(buffer.Take(9).ToArray())}");
                            foreach (var reset in new BootloaderResetCMD().CreateBuffers())
                            {
                                dfu.SetOutputReport(reset);
                            }
                            return false;
                        }
                    }
                }
            }

            progress.Completed();
            return true;
        }

        /// <summary>
        /// Polls input reports until one repeats the command byte and package number of the sent
        /// report, for at most READ_TIME_OUT ms.
        /// </summary>
        private static bool WaitAnswer(HidDevice dfu, byte[] sent)
        {
            var endTime = DateTime.Now.AddMilliseconds(BootloaderConst.READ_TIME_OUT);
            while (DateTime.Now < endTime)
            {
                var answer = dfu.GetInputReport((byte)sent[BootloaderConst.BYTE_REPORT_ID]);
                if (answer.Length > 8 && answer[1] == sent[1] && answer.Skip(5).Take(4).SequenceEqual(sent.Skip(5).Take(4)))
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }
    }
}
