using System;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Updaters
{
    /// <summary>
    /// Flashes a Synaptics (CNXT) audio codec over its HID interface. Every call returns 0 on
    /// success. The image goes out in output reports: byte 1 is the command (0x01 start with the
    /// image length, 0x02 data with the offset and length, 0x03 end with the byte sum of the
    /// image), and each report must be answered by an input report that repeats bytes 1 to 4.
    /// </summary>
    public class SynaCapeUpdater : IDisposable
    {
        private const int ERROR_FILE = 1;
        private const int ERROR_NO_DEVICE = 2;
        private const int ERROR_NOT_CONNECTED = 3;
        private const int ERROR_NO_ANSWER = 4;
        private const int ANSWER_TIMEOUT = 2000;
        private const int HEADER_SIZE = 9;

        private int _vendorId;
        private ushort _productId;
        private byte[] _image;
        private ISynFwUpgradeCallbacks _callbacks;
        private HidDevice _device;

        public int Initialize(int vid, ushort pid, string file)
        {
            _vendorId = vid;
            _productId = pid;
            if (!File.Exists(file))
            {
                Logger.WriteLine($"Syna image not found: {file}");
                return ERROR_FILE;
            }
            _image = File.ReadAllBytes(file);
            return _image.Length > 0 ? 0 : ERROR_FILE;
        }

        public void SetCallbacks(ISynFwUpgradeCallbacks callbacks)
        {
            _callbacks = callbacks;
        }

        /// <summary>
        /// Opens the first interface of the codec whose output reports can carry image data.
        /// </summary>
        public int ConnectDevice()
        {
            foreach (var path in HidDevice.FindHidDevice($"HID#VID_{_vendorId:X4}&PID_{_productId:X4}"))
            {
                var device = new HidDevice(path, 0xC0000000, 0x80000000);
                if (device.IsValid && device.OutputReportByteLength > HEADER_SIZE && device.InputReportByteLength > 4)
                {
                    _device = device;
                    return 0;
                }
                device.Dispose();
            }
            return ERROR_NO_DEVICE;
        }

        public int Upgrade()
        {
            if (_device == null || _image == null)
            {
                return ERROR_NOT_CONNECTED;
            }
            var report = _device.CreateOutputReportBuffer();
            var chunkSize = report.Length - HEADER_SIZE;

            OnProgress(0);
            if (!Send(report, 0x01, 0, _image.Length, null))
            {
                return ERROR_NO_ANSWER;
            }
            for (int offset = 0; offset < _image.Length; offset += chunkSize)
            {
                var size = Math.Min(chunkSize, _image.Length - offset);
                if (!Send(report, 0x02, offset, size, _image))
                {
                    return ERROR_NO_ANSWER;
                }
                OnProgress((short)((offset + size) * 100L / _image.Length));
            }
            var sum = _image.Aggregate(0, (s, b) => s + b);
            return Send(report, 0x03, 0, sum, null) ? 0 : ERROR_NO_ANSWER;
        }

        public void DisconnectDevice()
        {
            _device?.Dispose();
            _device = null;
        }

        public void Dispose()
        {
            DisconnectDevice();
        }

        private void OnProgress(short progress)
        {
            _callbacks?.OnSynaProgress(progress);
        }

        /// <summary>
        /// Bytes 1 command, 2-4 offset (little-endian), 5-8 value, then the data. For a data
        /// report the value is the chunk length.
        /// </summary>
        private bool Send(byte[] report, byte command, int offset, int value, byte[] data)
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
            if (!_device.SetOutputReport(report))
            {
                return false;
            }

            var endTime = DateTime.Now.AddMilliseconds(ANSWER_TIMEOUT);
            while (DateTime.Now < endTime)
            {
                var answer = _device.GetInputReport(report[0]);
                if (answer.Skip(1).Take(4).SequenceEqual(report.Skip(1).Take(4)))
                {
                    return true;
                }
                Thread.Sleep(10);
            }
            Logger.WriteLine($"Syna codec did not answer command {command:X2} at {offset}");
            return false;
        }
    }
}
