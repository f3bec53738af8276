/*
 * Builds one 64-byte report on the Device report ID with sub-ID 0x02, which is the same report
 * that device-info queries use with 0x01.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class FactoryResetCMD : UniversalCMDBase
    {
        public override List<byte[]> CreateBuffers()
        {
            var buffer = new byte[64];
            buffer[0] = RequestReports.Device.ToByte();
            buffer[1] = 0x02;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
