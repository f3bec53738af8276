/*
 * Flashes a fixed binary image over HID feature reports. Upgrade reads the file, then waits until
 * a matching device with a 65-byte feature report appears. It then sends a start command, a
 * handshake whose reply is checked, a block-count command, one report per 64-byte block and a
 * closing command. Progress goes to SelviTecCenter.Center.Updater as progressCount out of
 * blockCount + 4 steps, scaled to 0 to 1000.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRex.Devices;
using static ValriRex.Devices.SelviTecCenter;
using ValriRex.Common;

namespace ValriRex.Updaters
{
    public class PulsefireFPSProUpdater
    {
        private SelviTecDeviceModel _model = SelviTecDeviceModel.MousePulsefireFPSProCD;

        public bool Upgrade(string fwPath)
        {
            // fwPath is a folder and the image name is fixed; a missing file throws from
            // File.ReadAllBytes before any device is opened.
            fwPath = Path.Combine(fwPath, "09511729.bin");
            byte[] firmware = File.ReadAllBytes(fwPath);
            string otaPath = string.Empty;

            // Repeats with no limit until a candidate qualifies, reporting PlugProduct on each
            // pass that finds none.
            while(true)
            {
                List<string> devices = HidDevice.FindHidDevice("(HID#VID_0951&PID_1729&MI_02)|(HID#VID_0951&PID_172A)");

                foreach (var p in devices)
                {
                    otaPath = p;
                    var device = new HidDevice(p, 0xC0000000, 0x80000000);
                    if (device.IsValid)
                    {
                        var featureLength = device.FeatureReportByteLength;
                        device.Dispose();
                        // Only a 65-byte feature report qualifies, which gives room for the report
                        // ID plus one 64-byte block. Any other device resets otaPath to null, so a
                        // path that failed the test is not used.
                        if (featureLength == 65)
                        {
                            break;
                        }
                    }
                    otaPath = null;
                }

                if (!string.IsNullOrEmpty(otaPath))
                    break;
                SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.PlugProduct, 0);
            }

            // Rounds up: a 1000-byte image gives 15 full blocks plus one block of 40 bytes, so 16.
            int blockCount = firmware.Length / 64;
            if (firmware.Length % 64 > 0)
                ++blockCount;

            var otaDevice = new HidDevice(otaPath, 0xC0000000, 0x80000000);

            SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Updating, 0);

            int progressCount = 0;
            // Four command steps plus one step per block. With 16 blocks each step is 1/20 of the
            // bar, so the first report shows 50. The double keeps progressCount / totalCount from
            // truncating to zero.
            double totalCount = 4 + blockCount;

            if (otaDevice.IsValid)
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
                ++progressCount;
                SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Updating, (int) ((progressCount / totalCount) * 1000));

                Utils.ZeroBuffer(buffer);
                buffer[0] = 0x02;
                buffer[1] = 0x01;
                buffer[2] = 0xaa;
                buffer[3] = 0x55;
                otaDevice.SetFeatureReport(buffer);
                Thread.Sleep(20);
                buffer = otaDevice.GetFeatureReport(buffer);
                Thread.Sleep(30);
                ++progressCount;

                SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Updating, (int) ((progressCount / totalCount) * 1000));

                // The update aborts only when none of reply bytes 5 to 8 equals 0xfa.
                if (buffer[5] != 0xfa && buffer[6] != 0xfa && buffer[7] != 0xfa && buffer[8] != 0xfa)
                {
                    SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Failure, (int) ((progressCount / totalCount) * 1000));
                    return false;
                }

                Utils.ZeroBuffer(buffer);
                buffer[0] = 0x02;
                buffer[1] = 0x05;
                buffer[2] = 0xaa;
                buffer[3] = 0x55;
                // Block count in little-endian order; only the low 16 bits are sent, which allows
                // up to 65535 blocks.
                buffer[9] = (byte) (blockCount & 0xff);
                buffer[10] = (byte) ((blockCount >> 8) & 0xff);
                otaDevice.SetFeatureReport(buffer);
                Thread.Sleep(50);
                ++progressCount;
                
                SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Updating, (int) ((progressCount / totalCount) * 1000));

                for (int i = 0; i < blockCount; ++i)
                {
                    // Zeroing the buffer first pads the last short block, for example 40 data
                    // bytes followed by 24 zeros. Only the block writes have their result checked.
                    Utils.ZeroBuffer(buffer);
                    buffer[0] = 0x02;
                    Array.Copy(firmware, (i * 64), buffer, 1, Math.Min(64, firmware.Length - (i * 64)));
                    if (!otaDevice.SetFeatureReport(buffer))
                    {
                        SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Failure, (int)((progressCount / totalCount) * 1000));
                        return false;
                    }
                    Thread.Sleep(10);
                    ++progressCount;

                    SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Updating, (int)((progressCount / totalCount) * 1000));
                }

                Utils.ZeroBuffer(buffer);
                // The closing command uses report ID 0x04 instead of 0x02. After it progressCount
                // equals totalCount, so Success is reported at 1000.
                buffer[0] = 0x04;
                buffer[1] = 0x07;
                buffer[2] = 0xaa;
                buffer[3] = 0x55;
                otaDevice.SetFeatureReport(buffer);
                Thread.Sleep(50);
                otaDevice.Close();
                ++progressCount;

                SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Success, (int) ((progressCount / totalCount) * 1000));
                return true;
            }

            // Reached when the chosen path cannot be reopened as a valid device.
            SelviTecCenter.Center.Updater.OnUpdating(_model, UpdateFirmwareState.Failure, 0);
            return false;
        }
    }
}
