/*
 * Builds one 64-byte MouseDPI report with sub-ID 0x02; MouseDpiCMD writes settings with 0x01.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class GetMouseDpiCMD : UniversalCMDBase
    {
        public override List<byte[]> CreateBuffers()
        {
            var buffer = new byte[64];
            buffer[0] = RequestReports.MouseDPI.ToByte();
            buffer[1] = 0x02;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
