using ValriRex.Common;
using System;
using System.Linq;

namespace ValriRex.Devices.Headset.CloudMIXBuds
{
    /// <summary>
    /// Talks to the charging case through the dongle's notification collection, on its own handle:
    /// peer pairing of the two buds and reading the master bud's Bluetooth address. Requests use
    /// the model's 0D 3E frame; each answer echoes the request code.
    /// </summary>
    public class CaseCommands : IDisposable
    {
        private const byte PeerPairing = 0xE1;
        private const byte ReadMasterBDA = 0xE2;
        private const int Timeout = 1000;

        private HidDevice _device;

        public CaseCommands()
        {
            var path = HidDevice.FindHidDevice(SelviTecDeviceUtils.DEVICE_HS_CLOUD_MIX_BUDS_NOTIFICATION).FirstOrDefault();
            if (path != null)
            {
                _device = HidDevice.FromId(path);
            }
        }

        /// <summary>
        /// Makes the two buds pair with each other; true when the case reports success.
        /// </summary>
        public bool EarbudsPeerPairing()
        {
            var answer = Request(PeerPairing);
            return answer != null && answer[3] == 0x00;
        }

        /// <summary>
        /// The master bud's 6-byte Bluetooth address, from byte 3 of the answer.
        /// </summary>
        public bool CaseReadMasterBudBDA(out byte[] bda)
        {
            bda = null;
            var answer = Request(ReadMasterBDA);
            if (answer == null || answer.Length < 9)
            {
                return false;
            }
            bda = answer.Skip(3).Take(6).ToArray();
            return true;
        }

        public void Dispose()
        {
            _device?.Dispose();
            _device = null;
        }

        private byte[] Request(byte code)
        {
            if (_device == null || !_device.IsValid)
            {
                return null;
            }
            try
            {
                var data = _device.CreateOutputReportBuffer();
                data[0] = CMDHSCloudMIXBudsBase.ReportId;
                data[1] = CMDHSCloudMIXBudsBase.Group;
                data[2] = code;
                _device.SetOutputReport(data);

                var answer = _device.ReadInputReport(CMDHSCloudMIXBudsBase.ReportId, Timeout);
                if (answer != null && answer.Length > 5 && answer[1] == CMDHSCloudMIXBudsBase.Group && answer[2] == code)
                {
                    return answer;
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e);
            }
            return null;
        }
    }
}
