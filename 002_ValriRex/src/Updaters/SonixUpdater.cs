using System;
using System.IO;
using System.Threading;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    /// <summary>
    /// Flashes a Sonix MCU by streaming the image as 64-byte chunks in 65-byte feature reports,
    /// the protocol PulsefireFPSProUpdater speaks: unlock, query (answered with 0xFA in bytes 5 to
    /// 8), block count, the blocks, then the finish command under report ID 4. The image is named
    /// after the device's VID and PID. The FPS Pro CD goes to PulsefireFPSProUpdater itself.
    /// </summary>
    public class SonixUpdater
    {
        private readonly SelviTecDeviceModel _model;
        private readonly string _deviceId;
        private readonly string _versions;

        public SonixUpdater(SelviTecDeviceModel model, string deviceId, string versions)
        {
            _model = model;
            _deviceId = deviceId;
            _versions = versions;
        }

        public bool Upgrade(string fwPath)
        {
            // This model gets none of the logging, image lookup or progress calls below.
            if (_model == SelviTecDeviceModel.MousePulsefireFPSProCD)
            {
                return new PulsefireFPSProUpdater().Upgrade(fwPath);
            }

            Logger.WriteLine($"Sonix update {_model} {_deviceId} {_versions}");
            ushort vid = 0, pid = 0;
            // A null or unparsable device id yields no file, which fails below. VID 0x0951 and PID
            // 0x16E4 give "095116E4.bin".
            var file = _deviceId != null && Utils.ParseVIDPID(_deviceId, out vid, out pid) ? Path.Combine(fwPath, $"{vid:X4}{pid:X4}.bin") : null;
            if (file == null || !File.Exists(file))
            {
                Logger.WriteLine($"No firmware image for {_deviceId}");
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }
            var firmware = File.ReadAllBytes(file);

            string otaPath = null;
            foreach (var path in HidDevice.FindHidDevice($"HID#VID_{vid:X4}&PID_{pid:X4}"))
            {
                using (var device = new HidDevice(path, 0xC0000000, 0x80000000))
                {
                    // Only an interface with 65-byte feature reports is used: one report ID byte
                    // plus 64 payload bytes. The first such path wins.
                    if (device.IsValid && device.FeatureReportByteLength == 65)
                    {
                        otaPath = path;
                        break;
                    }
                }
            }
            if (otaPath == null)
            {
                UpdateProgress(UpdateFirmwareState.Failure, 0);
                return false;
            }

            // This rounds up, so a 1000-byte image gives 16 blocks, the last holding 40 bytes. The
            // 4 extra steps in the total are unlock, query, count and finish.
            int blockCount = (firmware.Length + 63) / 64;
            double totalCount = 4 + blockCount;
            int progressCount = 0;
            // Progress runs from 0 to 1000. With 16 blocks the total is 20, and each step adds 50.
            // After the last block the count is 19 of 20, which is 950. Only success posts 1000,
            // since the finish step adds no count.
            UpdateProgress(UpdateFirmwareState.Updating, 0);

            using (var otaDevice = new HidDevice(otaPath, 0xC0000000, 0x80000000))
            {
                byte[] buffer = otaDevice.CreateFeatureReportBuffer();
                buffer[0] = 0x02;
                buffer[1] = 0xaa;
                buffer[2] = 0x55;
                buffer[3] = 0xa5;
                buffer[4] = 0x5a;
                buffer[5] = 0xff;
                buffer[6] = 0x00;
                buffer[7] = 0x33;
                buffer[8] = 0xcc;
                otaDevice.SetFeatureReport(buffer);
                Thread.Sleep(50);
                UpdateProgress(UpdateFirmwareState.Updating, (int)(++progressCount / totalCount * 1000));

                // Clearing the buffer keeps bytes of the previous report from being sent with the
                // next command.
                Utils.ZeroBuffer(buffer);
                buffer[0] = 0x02;
                buffer[1] = 0x01;
                buffer[2] = 0xaa;
                buffer[3] = 0x55;
                otaDevice.SetFeatureReport(buffer);
                Thread.Sleep(20);
                var answer = otaDevice.GetFeatureReport(buffer);
                Thread.Sleep(30);
                UpdateProgress(UpdateFirmwareState.Updating, (int)(++progressCount / totalCount * 1000));
                // This checks bytes 5 to 8 of the answer; a 0xFA in any one of them is enough to
                // go on.
                if (Array.IndexOf(answer, (byte)0xfa, 5, 4) < 0)
                {
                    UpdateProgress(UpdateFirmwareState.Failure, (int)(progressCount / totalCount * 1000));
                    return false;
                }

                Utils.ZeroBuffer(buffer);
                buffer[0] = 0x02;
                buffer[1] = 0x05;
                buffer[2] = 0xaa;
                buffer[3] = 0x55;
                // The block count is sent as 16 bits, low byte first. An image over 65535 blocks
                // (4,194,240 bytes) loses the high bits.
                buffer[9] = (byte)(blockCount & 0xff);
                buffer[10] = (byte)((blockCount >> 8) & 0xff);
                otaDevice.SetFeatureReport(buffer);
                Thread.Sleep(50);
                UpdateProgress(UpdateFirmwareState.Updating, (int)(++progressCount / totalCount * 1000));

                for (int i = 0; i < blockCount; ++i)
                {
                    Utils.ZeroBuffer(buffer);
                    buffer[0] = 0x02;
                    // The payload starts after report ID 2 in byte 0. Math.Min trims the last
                    // block, and the rest of it stays zero from the clear above.
                    Array.Copy(firmware, i * 64, buffer, 1, Math.Min(64, firmware.Length - i * 64));
                    // A failed block stops the update at once, without sending the finish command.
                    if (!otaDevice.SetFeatureReport(buffer))
                    {
                        UpdateProgress(UpdateFirmwareState.Failure, (int)(progressCount / totalCount * 1000));
                        return false;
                    }
                    Thread.Sleep(10);
                    UpdateProgress(UpdateFirmwareState.Updating, (int)(++progressCount / totalCount * 1000));
                }

                Utils.ZeroBuffer(buffer);
                // The finish command goes under report ID 4, unlike the earlier reports, which use
                // ID 2.
                buffer[0] = 0x04;
                buffer[1] = 0x07;
                buffer[2] = 0xaa;
                buffer[3] = 0x55;
                if (!otaDevice.SetFeatureReport(buffer))
                {
                    UpdateProgress(UpdateFirmwareState.Failure, (int)(progressCount / totalCount * 1000));
                    return false;
                }
                Thread.Sleep(50);
            }

            UpdateProgress(UpdateFirmwareState.Success, 1000);
            return true;
        }

        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            SelviTecCenter.Center.Updater.OnUpdating(_model, state, progress);
        }
    }
}
