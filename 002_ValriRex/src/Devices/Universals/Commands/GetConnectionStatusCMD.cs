/*
 * Builds one 64-byte Connection report with sub-ID 1 and no other data.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    public class GetConnectionStatusCMD : UniversalCMDBase
    {
        public override List<byte[]> CreateBuffers()
        {
            var buffer = new byte[64];
            buffer[0] = RequestReports.Connection.ToByte();
            buffer[1] = 1;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
