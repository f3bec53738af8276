/*
 * Builds one 64-byte report on the Bootloader report ID with sub-ID 0x01, followed by the two
 * fixed lock constants.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class EnterBootloaderCMD : UniversalCMDBase
    {
        private const int SECRET_LOCK_FIRST = 0xAF;
        private const int SECRET_LOCK_SECOND = 0xC4;

        public override List<byte[]> CreateBuffers()
        {
            var buffer = new byte[64];
            buffer[0] = RequestReports.Bootloader.ToByte();
            buffer[1] = 0x01;
            // The two constants go into bytes 2 and 3 in this order, and the rest of the buffer
            // stays zero.
            buffer[2] = SECRET_LOCK_FIRST;
            buffer[3] = SECRET_LOCK_SECOND;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
