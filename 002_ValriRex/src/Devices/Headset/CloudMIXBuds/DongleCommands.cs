using ValriRex.Common;
using System;
using System.Linq;

namespace ValriRex.Devices.Headset.CloudMIXBuds
{
    /// <summary>
    /// Talks to the earbuds' USB dongle on its own handle (the major HID collection), outside the
    /// device's command queue: firmware versions of the two buds and the pairing steps. Requests
    /// use the model's 0D 3E frame; each answer echoes the request code.
    /// </summary>
    public class DongleCommands : IDisposable
    {
        private const byte AgentVersion = 0xF3;
        private const byte PartnerVersion = 0xF4;
        private const byte WriteMasterBDA = 0xF5;
        private const byte Reset = 0xF6;
        private const int Timeout = 1000;

        private HidDevice _device;

        public DongleCommands()
        {
            var path = HidDevice.FindHidDevice(SelviTecDeviceUtils.DEVICE_HS_CLOUD_MIX_BUDS).FirstOrDefault();
            if (path != null)
            {
                _device = HidDevice.FromId(path);
            }
        }

        public void GetAgentFWVersion(out Version version)
        {
            version = ToVersion(Request(AgentVersion));
        }

        public void GetPartnerFWVersion(out Version version)
        {
            version = ToVersion(Request(PartnerVersion));
        }

        /// <summary>
        /// Gives the dongle the master bud's 6-byte Bluetooth address; true when it acknowledged.
        /// </summary>
        public bool DongleWriteMasterBudBDA(byte[] bda)
        {
            if (bda == null || bda.Length != 6)
            {
                return false;
            }
            var answer = Request(WriteMasterBDA, bda);
            return answer != null && answer[3] == 0x00;
        }

        public bool DongleReset()
        {
            var answer = Request(Reset);
            return answer != null && answer[3] == 0x00;
        }

        public void Dispose()
        {
            _device?.Dispose();
            _device = null;
        }

        /// <summary>
        /// Major, minor and build in bytes 3..5; no version without an answer.
        /// </summary>
        private static Version ToVersion(byte[] answer)
        {
            return answer == null ? null : new Version(answer[3], answer[4], answer[5]);
        }

        private byte[] Request(byte code, byte[] payload = null)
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
                payload?.CopyTo(data, 3);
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
