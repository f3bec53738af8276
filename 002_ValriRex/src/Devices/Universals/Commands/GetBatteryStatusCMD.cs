/*
 * Builds one 64-byte Battery report with sub-ID 0x02; SetBatteryStatusCMD uses sub-ID 0x01 on the
 * same report.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    public class GetBatteryStatusCMD : UniversalCMDBase
    {
        public override List<byte[]> CreateBuffers()
        {
            var buffer = new byte[64];
            buffer[0] = RequestReports.Battery.ToByte();
            buffer[1] = 0x02;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
