/*
 * Flashes a firmware image to HID devices of six models using 264-byte feature reports. The
 * constructor's Setup picks the device pattern, image file name, product id and block count for
 * the model, and it throws for any other model. UpdateFirmware reads the image, then calls
 * EnterDFU to send command 0x30 and wait for detection. It then reopens the device, sends 0x32,
 * streams the image in 256-byte blocks with command 0x34, sends 0x30 again and waits for
 * re-detection, and finally sends command 3 on a fresh handle. Progress goes to
 * SelviTecCenter.Center.Updater.OnUpdating on a 0–1000 scale, and every failure throws a bare
 * Exception.
 */
using System;
using System.IO;
using ValriRex.Devices;
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Updaters
{
    public class GSPYUpdater
    {
        /// <summary>
        /// Number of 256-byte blocks sent. Setup overwrites this starting value for each accepted
        /// model, giving 224 × 256 = 57344 bytes for the keyboards and 96 × 256 = 24576 for the
        /// mice.
        /// </summary>
        private int FW_BLOCKS = 224;
        private ushort productId;
        private SelviTecDeviceModel updateModel;
        private string fwFilename;
        private string hid_pattern;
        
        public GSPYUpdater(SelviTecDeviceModel model)
        {
            updateModel = model;
            Setup();
            
        }

        /// <summary>
        /// Sends command 0x30 in a 264-byte feature report to the device that GetDevice returns.
        /// Detection for hid_pattern is started before the report goes out. The method then polls
        /// DeviceDetection.Detected every 100 ms with no time limit, so it blocks until detection
        /// reports the device.
        /// </summary>
        public void EnterDFU()
        {
            byte[] buffer = new byte[264];

            buffer[0] = 7;
            buffer[1] = 0x30;
            SelviTecCenter.Center.Updater.OnUpdating(updateModel, UpdateFirmwareState.EnterBootloader, 0);
            DeviceDetection.DetectConnecton(hid_pattern, true);

            using (HidDevice device = GetDevice())
            {
                if (!device.SetFeatureReport(buffer))
                {
                    throw new Exception();
                }
            }
            
            while(!DeviceDetection.Detected)
            {
                Thread.Sleep(100);
            }
            
            

        }

        /// <summary>
        /// Each branch sets all four per-model values together. An unlisted model throws, which
        /// makes the constructor throw before any device is touched. The Alloy Elite and Raid
        /// patterns list two alternatives, but productId holds a single value.
        /// </summary>
        private void Setup()
        {
            if (updateModel == SelviTecDeviceModel.KeyboardAlloyElite)
            {
                hid_pattern = "(HID#VID_0951&PID_16BE&MI_02&Col05)|(HID#VID_0951&PID_16BE&MI_01&Col05)";
                fwFilename = "095116BE.bin";
                productId = 0x16BE;
                FW_BLOCKS = 224;
                
            }
            else if (updateModel == SelviTecDeviceModel.KeyboardAlloyFPS)
            {
                hid_pattern = "(HID#VID_0951&PID_16DC&MI_02&Col05)";
                fwFilename = "095116DC.bin";
                productId = 0x16DC;
                FW_BLOCKS = 224;
            }
            else if (updateModel == SelviTecDeviceModel.MousePulsefireSurge)
            {
                hid_pattern = "(HID#VID_0951&PID_16D3&MI_01&Col05)";
                fwFilename = "095116D3.bin";
                productId = 0x16D3;
                FW_BLOCKS = 96;
                
            }
            else if (updateModel == SelviTecDeviceModel.MousePulsefireRaid)
            {
                hid_pattern = "(HID#VID_0951&PID_16E4&MI_01&Col05)|(HID#VID_0951&PID_16F9&MI_01&Col05)";
                fwFilename = "095116E4.bin";
                productId = 0x16E4;
                FW_BLOCKS = 96;
            }
            else if (updateModel == SelviTecDeviceModel.MousePulsefireCore)
            {
                hid_pattern = "(HID#VID_0951&PID_16DE&MI_01&Col05)";
                fwFilename = "095116DE.bin";
                productId = 0x16DE;
                FW_BLOCKS = 96;
            }else if (updateModel == SelviTecDeviceModel.MousePulsefireFPSPro)
            {
                hid_pattern = "(HID#VID_0951&PID_16D7&MI_01&Col05)";
                fwFilename = "095116D7.bin";
                productId = 0x16D7;
                FW_BLOCKS = 96;
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Polls FindHidDevice every 500 ms with no time limit and returns the first path that
        /// opens as valid. The caller owns and disposes the returned device, which every caller
        /// here does with using.
        /// </summary>
        private HidDevice GetDevice()
        {
            while (true)
            {
                var hidpaths = HidDevice.FindHidDevice(new string[] { hid_pattern });

                foreach (string path in hidpaths)
                {
                    var device = new HidDevice(path, 0xC0000000, 0x80000000);
                    if (device.IsValid)
                    {
                        return device;
                    }
                }

                Thread.Sleep(500);
            }
            
        }

        public bool UpdateFirmware(string fwPath)
        {
            // The image is read before any command is sent, so a missing file throws without
            // putting the device into its update mode.
            byte[] fw = File.ReadAllBytes(Path.Combine(fwPath, fwFilename));
            byte[] buffer = new byte[264];
            EnterDFU();

            // Each 100 ms tick below adds 0.1, so total is the tick count of all phases divided by
            // 10: 120 wait ticks (12), one tick per block, 20 settle ticks (2) and 30 final ticks
            // (3). For 96 blocks total is 26.6, and after the first wait the reported value is
            // (int)(12 / 26.6 × 1000) = 451; for 224 blocks total is 39.4 and the same point
            // reports 304.
            double total = 12 + (FW_BLOCKS * 0.1) + 2 + 3;
            double progress = 0;
            bool isDetected;
            using (HidDevice device = GetDevice())
            {
                Utils.ZeroBuffer(buffer);
                buffer[0] = 7;
                buffer[1] = 0x32;

                if (!device.SetFeatureReport(buffer))
                {
                    throw new Exception();
                }

                // A fixed 12 s pause (120 × 100 ms) follows the 0x32 command, and progress is
                // reported throughout the wait.
                for (int i = 0; i < 120; i++)
                {
                    Thread.Sleep(100);
                    progress += 0.1;
                    SelviTecCenter.Center.Updater.OnUpdating(updateModel, UpdateFirmwareState.EnterBootloader, (int)(progress / total * 1000));
                }

                int offset = 0, size = 0;

                // Block i carries up to 256 image bytes starting at i × 256, placed at buffer
                // offset 8 after the header. The buffer is zeroed first, so a short final chunk
                // and any block past the end of the image go out zero-padded, and image bytes
                // beyond FW_BLOCKS × 256 are never sent. For example, with a 24000-byte image and
                // 96 blocks, block 93 starts at 23808 and copies 192 bytes, while blocks 94 and 95
                // carry only zeros. buffer[2] holds i as a byte, which fits because the largest
                // index used is 223.
                for (int i = 0; i < FW_BLOCKS; i++)
                {
                    Utils.ZeroBuffer(buffer);
                    buffer[0] = 7;
                    buffer[1] = 0x34;	/* send data */
                    buffer[2] = (byte)i;

                    offset = i * 256;
                    if (offset < fw.Length)
                    {
                        size = fw.Length - offset;
                        if (size > 256)
                        {
                            size = 256;
                        }
                        Array.Copy(fw, offset, buffer, 8, size);
                    }

                    // The last block gets 0x951 and productId written at buffer[256] and
                    // buffer[258]. These positions overlap payload bytes 248–251 of that block, so
                    // those image bytes are replaced in the final block.
                    if (i == FW_BLOCKS - 1)
                    {
                        Utils.ConvertShortBE2Bytes(0x951, buffer, buffer.Length - 8);
                        Utils.ConvertShortBE2Bytes(productId, buffer, buffer.Length - 6);
                    }

                    if (!device.SetFeatureReport(buffer))
                    {
                        throw new Exception();
                    }

                    Thread.Sleep(100);
                    progress += 0.1;
                    SelviTecCenter.Center.Updater.OnUpdating(updateModel, UpdateFirmwareState.Updating, (int)(progress / total * 1000));
                }

                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(100);
                    progress += 0.1;
                    SelviTecCenter.Center.Updater.OnUpdating(updateModel, UpdateFirmwareState.EnterBootloader, (int)(progress / total * 1000));
                }

                // Detection is restarted before the 0x30 report. The report's own return value is
                // not checked, and success is judged only by detection in the loop below.
                DeviceDetection.DetectConnecton(hid_pattern, true);

                Utils.ZeroBuffer(buffer);
                buffer[0] = 7;
                buffer[1] = 0x30;	/* jump to main */
                device.SetFeatureReport(buffer);

                isDetected = false;
                // Allows up to 50 × 100 ms = 5 s for detection. If detection never comes, the
                // method throws; otherwise it waits one more second before reopening the device.
                for (int i = 0; i < 50; i++)
                {
                    if (DeviceDetection.Detected)
                    {
                        isDetected = true;
                        break;
                    }

                    Thread.Sleep(100);
                }

                if (isDetected)
                {
                    Thread.Sleep(1000);
                }
                else
                {
                    throw new Exception();
                }
            }

            SelviTecCenter.Center.Updater.OnUpdating(updateModel, UpdateFirmwareState.Updating, (int)(progress / total * 1000));

            // A new handle is obtained because the device was re-detected after the 0x30 command.
            // This step sends command 3 with buffer[2] = 0, then waits 3 s in 30 ticks, which
            // brings progress up to total.
            using (HidDevice device = GetDevice())
            {
                Utils.ZeroBuffer(buffer);
                buffer[0] = 7;
                buffer[1] = 3;	/* CUK switch off */
                buffer[2] = 0;	/* CUK switch off */

                if (!device.SetFeatureReport(buffer))
                {
                    throw new Exception();
                }
                for (int i = 0; i < 30; i++)
                {
                    Thread.Sleep(100);
                    progress += 0.1;
                    SelviTecCenter.Center.Updater.OnUpdating(updateModel, UpdateFirmwareState.Updating, (int)(progress / total * 1000));
                }
            }

            // Success is reported at exactly 1000, whatever rounding the tick sum picked up. The
            // method only ever returns true, since every failure above throws instead.
            SelviTecCenter.Center.Updater.OnUpdating(updateModel, UpdateFirmwareState.Success, 1000);

            Thread.Sleep(1000);

            return true;
        }
    }
}
