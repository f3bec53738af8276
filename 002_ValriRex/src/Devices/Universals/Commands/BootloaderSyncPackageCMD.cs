/*
 * Builds a single parameterless 65-byte bootloader report with command 0xA4. Its package-number
 * and total-number fields, bytes 5 and 9, are both fixed at 1.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class BootloaderSyncPackageCMD : UniversalCMDBase
    {
        public override List<byte[]> CreateBuffers()
        {
            // 0xA4
            var buffer = new byte[65];
            buffer[0] = 0x00;
            buffer[1] = 0xA4;

            // set package number : 1
            buffer[5] = 0x01;
            // set total number : 1
            buffer[9] = 0x01;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
