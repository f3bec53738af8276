using System;
using System.Linq;
using System.Threading;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    /// <summary>
    /// Flashes an Avnera wireless host (adapter) or client (headset) over HID. The part is found
    /// under its normal pattern and switched to its bootloader (the second pattern), or is found
    /// there already. The image then goes out in output reports: byte 1 is the command (0x01 start
    /// with the image length, 0x02 data with the offset and length, 0x03 end with the byte sum of
    /// the image), and each report must be answered by an input report that repeats bytes 1 to 4.
    /// The update counts only when the part comes back under its normal pattern and product id.
    /// Update returns 0 on success.
    /// </summary>
    public class AvneraUpdater
    {
        private const int ERROR_NO_DEVICE = 1;
        private const int ERROR_NO_BOOTLOADER = 2;
        private const int ERROR_NO_ANSWER = 3;
        private const int ERROR_NOT_RESTARTED = 4;
        private const byte CMD_ENTER_BOOTLOADER = 0x10;
        private const int ANSWER_TIMEOUT = 2000;
        private const int REENUMERATE_TIMEOUT = 10000;
        private const int HEADER_SIZE = 9;

        private readonly bool isHost;
        private readonly ushort productId;
        private readonly string normalPattern;
        private readonly string bootloaderPattern;

        /// <summary>
        /// Progress of the transfer, 0 to 1000.
        /// </summary>
        public event EventHandler<int> ProgressChanged;

        public AvneraUpdater(bool isHost, ushort pid, string pattern1, string pattern2)
        {
            this.isHost = isHost;
            productId = pid;
            normalPattern = pattern1;
            bootloaderPattern = pattern2;
        }

        public int Update(byte[] image)
        {
            var part = isHost ? "host" : "client";
            var paths = HidDevice.FindHidDevice(bootloaderPattern);
            if (paths.Count == 0)
            {
                var normalPaths = HidDevice.FindHidDevice(normalPattern);
                if (normalPaths.Count == 0)
                {
                    Logger.WriteLine($"Avnera {part} not found");
                    return ERROR_NO_DEVICE;
                }
                using (var device = new HidDevice(normalPaths[0], 0xC0000000, 0x80000000))
                {
                    var report = device.CreateOutputReportBuffer();
                    report[1] = CMD_ENTER_BOOTLOADER;
                    device.SetOutputReport(report);
                }
                paths = HidDevice.WaitAndGetHidDevicePathes(REENUMERATE_TIMEOUT, bootloaderPattern);
                if (paths.Count == 0)
                {
                    Logger.WriteLine($"Avnera {part} did not enter its bootloader");
                    return ERROR_NO_BOOTLOADER;
                }
            }

            using (var device = new HidDevice(paths[0], 0xC0000000, 0x80000000))
            {
                var report = device.CreateOutputReportBuffer();
                var chunkSize = report.Length - HEADER_SIZE;
                OnProgressChanged(0);
                if (!Send(device, report, 0x01, 0, image.Length, null))
                {
                    return ERROR_NO_ANSWER;
                }
                for (int offset = 0; offset < image.Length; offset += chunkSize)
                {
                    var size = Math.Min(chunkSize, image.Length - offset);
                    if (!Send(device, report, 0x02, offset, size, image))
                    {
                        return ERROR_NO_ANSWER;
                    }
                    OnProgressChanged((int)((offset + size) * 1000L / image.Length));
                }
                if (!Send(device, report, 0x03, 0, image.Aggregate(0, (s, b) => s + b), null))
                {
                    return ERROR_NO_ANSWER;
                }
            }

            // The part restarts into its new firmware.
            var endTime = DateTime.Now.AddMilliseconds(REENUMERATE_TIMEOUT);
            do
            {
                foreach (var path in HidDevice.FindHidDevice(normalPattern))
                {
                    if (Utils.ParseVIDPID(path, out ushort _, out ushort pid) && pid == productId)
                    {
                        return 0;
                    }
                }
                Thread.Sleep(500);
            } while (DateTime.Now < endTime);
            Logger.WriteLine($"Avnera {part} did not come back as {productId:X4}");
            return ERROR_NOT_RESTARTED;
        }

        private void OnProgressChanged(int progress)
        {
            ProgressChanged?.Invoke(this, progress);
        }

        /// <summary>
        /// Bytes 1 command, 2-4 offset (little-endian), 5-8 value, then the data. For a data
        /// report the value is the chunk length.
        /// </summary>
        private static bool Send(HidDevice device, byte[] report, byte command, int offset, int value, byte[] data)
        {
            Utils.ZeroBuffer(report);
            report[1] = command;
            report[2] = (byte)offset;
            report[3] = (byte)(offset >> 8);
            report[4] = (byte)(offset >> 16);
            report[5] = (byte)value;
            report[6] = (byte)(value >> 8);
            report[7] = (byte)(value >> 16);
            report[8] = (byte)(value >> 24);
            if (data != null)
            {
                Array.Copy(data, offset, report, HEADER_SIZE, value);
            }
            if (!device.SetOutputReport(report))
            {
                return false;
            }

            var endTime = DateTime.Now.AddMilliseconds(ANSWER_TIMEOUT);
            while (DateTime.Now < endTime)
            {
                var answer = device.GetInputReport(report[0]);
                if (answer.Skip(1).Take(4).SequenceEqual(report.Skip(1).Take(4)))
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            Logger.WriteLine($"Avnera bootloader did not answer command {command:X2} at {offset}");
            return false;
        }
    }
}
