/*
 * Builds one 64-byte Device report with sub-ID 0x01; FactoryResetCMD uses 0x02 on the same report.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    public class GetDeviceInfoCMD : UniversalCMDBase
    {
        public override List<byte[]> CreateBuffers()
        {
            var buffer = new byte[64];
            buffer[0] = RequestReports.Device.ToByte();
            buffer[1] = 0x01;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
