/*
 * Builds a single 65-byte bootloader report with command byte 0xAB and the caller's package
 * number.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class BootloaderBackToAppModeCMD : UniversalCMDBase
    {
        private readonly int _packageNumber;

        public BootloaderBackToAppModeCMD(int packageNumber)
        {
            _packageNumber = packageNumber;
        }

        public override List<byte[]> CreateBuffers()
        {
            // 0xAB
            var buffer = new byte[65];
            buffer[0] = 0x00;
            buffer[1] = 0xAB;

            // set package number
            buffer[5] = (byte)(_packageNumber & 0xFF);
            // Bytes 5–8 carry the package number low byte first, the same layout as the header and
            // body reports; every other byte is zero.
            buffer[6] = (byte)(_packageNumber >> 8);
            buffer[7] = (byte)(_packageNumber >> 16);
            buffer[8] = (byte)(_packageNumber >> 24);

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
