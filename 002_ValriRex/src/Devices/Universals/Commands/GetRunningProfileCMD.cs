/*
 * Builds one 64-byte CurrentProfile report with sub-ID 0x02 and no other data.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    public class GetRunningProfileCMD : UniversalCMDBase
    {
        public override List<byte[]> CreateBuffers()
        {
            var buffer = new byte[64];
            buffer[0] = RequestReports.CurrentProfile.ToByte();
            buffer[1] = 0x02;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
