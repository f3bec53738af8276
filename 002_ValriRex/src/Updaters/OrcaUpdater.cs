using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    /// <summary>
    /// Flashes the earbuds through their dongle's command interface (the first device id). The
    /// image is named after the dongle's VID and PID. It goes out in output reports: byte 1 is the
    /// command (0x01 start with the image length, 0x02 data with the offset and length, 0x03 end
    /// with the byte sum of the image), and each report must be answered by an input report that
    /// repeats bytes 1 to 4.
    /// </summary>
    public class OrcaUpdater
    {
        private const int ANSWER_TIMEOUT = 2000;
        private const int HEADER_SIZE = 9;
        private readonly List<string> _deviceIds;
        private readonly SelviTecDeviceModel _model = SelviTecDeviceModel.Headset_CloudMIXBuds;

        public OrcaUpdater(List<string> deviceIds)
        {
            _deviceIds = deviceIds;
        }

        public bool Upgrade(string fwPath)
        {
            var success = false;
            try
            {
                var deviceId = _deviceIds.FirstOrDefault();
                if (deviceId != null && Utils.ParseVIDPID(deviceId, out ushort vid, out ushort pid))
                {
                    var image = File.ReadAllBytes(Path.Combine(fwPath, $"{vid:X4}{pid:X4}.bin"));
                    using (var device = new HidDevice(deviceId, 0xC0000000, 0x80000000))
                    {
                        success = device.IsValid && Transfer(device, image);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex);
                success = false;
            }

            UpdateProgress(success ? UpdateFirmwareState.Success : UpdateFirmwareState.Failure, success ? 1000 : 0);
            return success;
        }

        private bool Transfer(HidDevice device, byte[] image)
        {
            var report = device.CreateOutputReportBuffer();
            var chunkSize = report.Length - HEADER_SIZE;
            UpdateProgress(UpdateFirmwareState.Updating, 0);
            if (!Send(device, report, 0x01, 0, image.Length, null))
            {
                return false;
            }
            for (int offset = 0; offset < image.Length; offset += chunkSize)
            {
                var size = Math.Min(chunkSize, image.Length - offset);
                if (!Send(device, report, 0x02, offset, size, image))
                {
                    return false;
                }
                UpdateProgress(UpdateFirmwareState.Updating, (int)((offset + size) * 1000L / image.Length));
            }
            return Send(device, report, 0x03, 0, image.Aggregate(0, (s, b) => s + b), null);
        }

        private void UpdateProgress(UpdateFirmwareState state, int progress)
        {
            SelviTecCenter.Center.Updater.OnUpdating(_model, state, progress);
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
            Logger.WriteLine($"Earbuds did not answer command {command:X2} at {offset}");
            return false;
        }
    }
}
