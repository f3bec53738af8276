/*
 * Builds one 64-byte Battery report with sub-ID 0x01 that carries a low-battery threshold byte and
 * a save flag.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    public class SetBatteryStatusCMD : UniversalCMDBase
    {
        private readonly byte _lowBatteryThreshold;
        private readonly bool _isSave;

        public SetBatteryStatusCMD(byte lowBatteryThreshold, bool isSave)
        {
            _lowBatteryThreshold = lowBatteryThreshold;
            _isSave = isSave;
        }

        public override List<byte[]> CreateBuffers()
        {
            var buffer = new byte[64];
            buffer[0] = RequestReports.Battery.ToByte();
            buffer[1] = 0x01;
            buffer[2] = _lowBatteryThreshold;
            // The save flag goes into byte 3 as 0x01 or 0x00.
            buffer[3] = _isSave ? (byte)0x01 : (byte)0x00;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
