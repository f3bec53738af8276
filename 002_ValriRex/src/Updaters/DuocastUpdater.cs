/*
 * Updates a two-part microphone: a codec part, handled by an external updater program, and a
 * controller part, flashed directly over HID reports. UpdateFirmware opens each device id, reads
 * its version and asks the central updater whether newer firmware exists. It closes the handle
 * before dispatching by product id, so the updater holds no handle open while the device is being
 * rewritten. The controller path first switches the device into a separate DFU-mode HID device if
 * none is present. It then streams the image as a fixed sequence of commands, each followed by a
 * pause and an input-report read. Progress for both paths goes to the shared updater as values up
 * to 1000.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ValriRex.Common;
using ValriRex.Common.AirohaSDK_3_3_4;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    public class DuocastUpdater
    {
        private List<string> _deviceIds;
        /// <summary>
        /// Name of the controller image inside the firmware folder passed to UpdateFirmware.
        /// </summary>
        private const string BIN_FILE_NAME = @"03F0098C.bin";
        private const string FENNETRO_DFU_PATTERN = @"vid_0951&pid_175F";
        private const string HP_DFU_PATTERN = @"vid_03f0&pid_088c";

        public DuocastUpdater(List<string> deviceIds)
        {
            _deviceIds = deviceIds;
        }

        private bool UpdateCodec(ushort vid, ushort pid, string fwPath)
        {
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.UpdatingProduct, 120000);

            using (Process process = new Process())
            {
                // The updater program is expected next to the application's own executable.
                process.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CodecFWUpdater.exe");
                process.StartInfo.Arguments = $"-t 4 -c \"{fwPath}\"";
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = false;
                // The "runas" verb requests elevation and needs UseShellExecute to be true, so the
                // process output cannot be redirected.
                process.StartInfo.Verb = "runas";

                ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Updating, 200);
                process.Start();
                ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Updating, 400);
                process.WaitForExit();

                // Any exit code other than 0 and this one value throws, and UpdateFirmware lets
                // the exception reach its caller; this method never returns false.
                if (process.ExitCode != 0 && process.ExitCode != -1073740791)
                {
                    throw new Exception($"Failed to update duocast. {process.ExitCode}");
                }

            }

            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Updating, 999);
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Normal, 1000);
            return true;
        }

        private bool UpdateController(string fwPath)
        {
            // Looks for a device that is already in DFU mode before trying to switch the
            // controller into it.
            var devicePath = GetDFUPath();
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.UpdatingAdapter, 220000);
            if (devicePath.Count == 0)
            {
                // The controller is found through its own interface, and a feature report with the
                // byte 0xEA is sent to it.
                devicePath = HidDevice.FindHidDevice(@"HID#VID_03F0&PID_098C&MI_00");
                using (HidDevice dev = new HidDevice(devicePath[0], 0xC0000000, 0x80000000))
                {
                    if (dev.IsValid)
                    {
                        // Clearing the list only when the report was accepted sends control into
                        // the polling loop; if it was not accepted, the controller's own path
                        // stays in the list and is opened below.
                        if (dev.SetFeatureReport(new byte[] { 0, 0xEA }))
                        {
                            devicePath.Clear();
                        }
                    }
                }
                // Polls every 500 ms for a DFU-mode device, with no deadline.
                while (devicePath.Count == 0)
                {
                    Thread.Sleep(500);
                    devicePath = GetDFUPath();
                }
            }
            var device = new HidDevice(devicePath[0], 0xC0000000, 0x80000000);
            if (!device.IsValid)
            {
                return false;
            }
            
            // The whole image is read into memory and then sliced into 60-byte payloads.
            byte[] buffer = File.ReadAllBytes(Path.Combine(fwPath,BIN_FILE_NAME));
            int HID_SEND_BYTES = 60;
            // Ceiling division: for a 130-byte image, (130 + 59) / 60 = 3 data reports, the last
            // one carrying 130 - 120 = 10 bytes.
            int blockSize = (buffer.Length + HID_SEND_BYTES - 1) / HID_SEND_BYTES;
            // Counts 256-byte units, rounded up; a 130-byte image gives (130 + 255) / 256 = 1.
            int vector_size = (buffer.Length + 255) / 256;
            uint SelmeriaDuocastAddr = (uint)(0x8004000);
            int sentCount = 0;
            // Covers the two setup reports, each data report and the two closing reports, so the
            // last report brings progress to exactly 1000; for example 3 + 4 = 7.
            int totalSent = blockSize + 4;
            
            byte[] report = device.CreateOutputReportBuffer();
            report[0x01] = 0xC2;
            // Address and count fields are written least significant byte first, in bytes 5 to 12.
            report[5] = (byte)SelmeriaDuocastAddr;
            report[6] = (byte)(SelmeriaDuocastAddr >> 8);
            report[7] = (byte)(SelmeriaDuocastAddr >> 16);
            report[8] = (byte)(SelmeriaDuocastAddr >> 24);
            report[9] = (byte)vector_size;
            report[10] = (byte)(vector_size >> 8);
            report[11] = (byte)(vector_size >> 16);
            report[12] = (byte)(vector_size >> 24);
            device.SetOutputReport(report);
            sentCount += 1;
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Updating, (int)(((double)sentCount / totalSent) * 1000));

            // Waits one second after the first command before reading the reply; later commands
            // wait 100 ms or 50 ms.
            System.Threading.Thread.Sleep(1000);
            device.GetInputReport();

            // The same buffer is reused for every report, so it is zeroed before each command to
            // avoid leftover bytes.
            Utils.ZeroBuffer(report);
            report[0x01] = 0xC3;
            report[5] = (byte)SelmeriaDuocastAddr;
            report[6] = (byte)(SelmeriaDuocastAddr >> 8);
            report[7] = (byte)(SelmeriaDuocastAddr >> 16);
            report[8] = (byte)(SelmeriaDuocastAddr >> 24);
            // The second command sends the image length in bytes, whereas the first sent the
            // 256-byte unit count.
            report[9] = (byte)buffer.Length;
            report[10] = (byte)(buffer.Length >> 8);
            report[11] = (byte)(buffer.Length >> 16);
            report[12] = (byte)(buffer.Length >> 24);
            device.SetOutputReport(report);
            System.Threading.Thread.Sleep(100);
            device.GetInputReport();
            sentCount += 1;

            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Updating, (int)(((double)sentCount / totalSent) * 1000));
            int size = 0;
            for (int i = 0; i < blockSize; i++)
            {
                // Bytes left from this block's offset, capped at 60 below.
                size = buffer.Length - 60 * i;

                if (size > HID_SEND_BYTES)
                {
                    size = 60;
                }

                Utils.ZeroBuffer(report);
                report[0x01] = 0xC4;
                // The payload length goes in bytes 3 and 4, and the payload itself starts at byte
                // 5.
                report[3] = (byte)size;
                report[4] = (byte)(size >> 8);

                Array.Copy(buffer, i * HID_SEND_BYTES, report, 5, size);
                device.SetOutputReport(report);
                
                System.Threading.Thread.Sleep(50);
                device.GetInputReport();
                sentCount += 1;

                ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Updating, (int)((double)sentCount / totalSent * 1000));
            }
            Utils.ZeroBuffer(report);
            // The two closing commands carry only the command byte.
            report[0x01] = 0xCC;
            device.SetOutputReport(report);
            System.Threading.Thread.Sleep(50);
            device.GetInputReport();
            sentCount += 1;
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Updating, (int)(((double)sentCount / totalSent) * 1000));

            Utils.ZeroBuffer(report);
            report[0x01] = 0xC8;
            device.SetOutputReport(report);
            System.Threading.Thread.Sleep(50);
            device.GetInputReport();
            sentCount += 1;
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Updating, (int)(((double)sentCount / totalSent) * 1000));
            device.Dispose();
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Normal, 1000);
            return true;
        }

        private List<string> GetDFUPath()
        {
            // Matches either of the two DFU-mode VID/PID pairs in a single search.
            return HidDevice.FindHidDevice(@"(vid_0951&pid_175F)|(vid_03f0&pid_088c)");
        }

        public bool UpdateFirmware(string fwPath)
        {
            int fwVersion = 0;
            for (int i = 0; i < _deviceIds.Count; i++)
            {
                using (HidDevice device = new HidDevice(_deviceIds[i], 0xC0000000, 0x80000000))
                {
                    // The version is printed in hex and read back as a decimal number; for example
                    // 0x0123 gives 123, while a version with hex letters fails to parse and leaves
                    // 0.
                    int.TryParse(device.Version.ToString("X"), out fwVersion);

                    // A handle that does not open skips the device without failing the update.
                    if(device.IsValid && ValriRex.Devices.SelviTecCenter.Center.DeviceHasNewerVersion(fwVersion, device.VendorId, device.ProductId))
                    {
                        if (device.ProductId == (int)ValriRex.Devices.SelviTecProductId.Microphone_Duocast_CODEC)
                        {
                            // Closed before updating, but the Dispose at the end of the using
                            // block still runs afterwards.
                            device.Close();

                            if (!UpdateCodec(device.VendorId, device.ProductId, fwPath))
                            {
                                return false;
                            }
                        }

                        if (device.ProductId == (int)ValriRex.Devices.SelviTecProductId.Microphone_Duocast_Controller)                        
                        {
                            device.Close();

                            if (!UpdateController(fwPath))
                            {
                                return false;
                            }
                        }                        
                    }
                }
            }

            // Success is reported even when no device needed an update.
            ValriRex.Devices.SelviTecCenter.Center.Updater.OnUpdating(ValriRex.Devices.SelviTecDeviceModel.Microphone_Duocast, ValriRex.Devices.UpdateFirmwareState.Success, 1000);
            return true;
        }
    }
}
