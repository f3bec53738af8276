/*
 * Builds a single 65-byte bootloader report whose only nonzero byte is the command 0xAD in byte 1.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class BootloaderResetCMD : UniversalCMDBase
    {
        public override List<byte[]> CreateBuffers()
        {
            // 0xAD
            var buffer = new byte[65];
            buffer[0] = 0x00;
            buffer[1] = 0xAD;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
