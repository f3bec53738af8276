/*
 * Builds one 64-byte MouseSensor report (sub-ID 0x01) for the chosen profiles. It carries the snap
 * flag, the tune setting and flag, and the lift distance.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Devices.Universals.Models;

namespace ValriRex.Devices.Universals.Commands
{
    public class MouseSensorCMD : UniversalCMDBase
    {
        private readonly MouseSensorPayload _payload;

        public MouseSensorCMD(MouseSensorPayload payload)
        {
            _payload = payload;
        }

        public override List<byte[]> CreateBuffers()
        {
            int applyProfilesBits = UniversalCommon.ConvertToHigtLowByte(_payload.ApplyProfiles);

            var buffer = new byte[64];
            buffer[0x00] = RequestReports.MouseSensor.ToByte();
            buffer[0x01] = 0x01;
            buffer[0x02] = (byte) (applyProfilesBits & 0xFF);
            buffer[0x03] = (byte) (applyProfilesBits >> 8);
            // Each boolean is sent as 0x01 or 0x00, and TuneConfig and LiftDistance are cast down
            // to a single byte.
            buffer[0x04] = _payload.IsSnapEnable ? (byte) 0x01 : (byte) 0x00;
            buffer[0x05] = (byte) _payload.TuneConfig;
            buffer[0x06] = _payload.IsTuneEnable ? (byte) 0x01 : (byte) 0x00;
            buffer[0x07] = (byte)_payload.LiftDistance;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
