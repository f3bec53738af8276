/*
 * Builds the opening bootloader report, command byte 0xA0, for a firmware image. It packs the
 * package number, the total image length and the image's first 48 bytes into one 65-byte buffer.
 */
using System;
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class BootloaderAppRomHeaderCMD : UniversalCMDBase
    {
        private readonly int _packageNumber;
        private readonly byte[] _binFileData;

        internal BootloaderAppRomHeaderCMD(byte[] binFileData, int packageNumber)
        {
            _binFileData = binFileData;
            _packageNumber = packageNumber;
        }

        public override List<byte[]> CreateBuffers()
        {
            // 0xA0
            var buffer = new byte[65];
            buffer[0] = 0x00;
            buffer[1] = 0xA0;
            // set package number
            buffer[5] = (byte) (_packageNumber & 0xFF);
            // The package number goes low byte first into bytes 5–8, the same place the body and
            // back-to-app reports use.
            buffer[6] = (byte) (_packageNumber >> 8);
            buffer[7] = (byte) (_packageNumber >> 16);
            buffer[8] = (byte) (_packageNumber >> 24);

            // set file length
            buffer[13] = (byte) (_binFileData.Length & 0xFF);
            // Bytes 13–16 hold the image length low byte first, so a 70,000-byte image (0x011170)
            // is written as 0x70, 0x11, 0x01, 0x00.
            buffer[14] = (byte) (_binFileData.Length >> 8);
            buffer[15] = (byte) (_binFileData.Length >> 16);
            buffer[16] = (byte) (_binFileData.Length >> 24);

            // file data
            byte[] tempBytes = new byte[48];
            // Exactly 48 bytes are always copied, so the image must be at least 48 bytes long or
            // Array.Copy throws. 17 + 48 = 65 fills the buffer, and bytes 9–12 stay zero.
            Array.Copy(_binFileData, 0, tempBytes, 0, 48);

            int index = 17;
            for (int i = 0; i < tempBytes.Length; i++)
            {
                buffer[index] = tempBytes[i];
                index++;
            }
            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
