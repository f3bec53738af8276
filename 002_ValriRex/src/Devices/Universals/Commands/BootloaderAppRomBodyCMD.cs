/*
 * Builds one 65-byte bootloader report that carries a slice of a firmware image. The slice starts
 * at a caller-given offset and is at most 56 bytes long. The report is tagged with a package
 * number, and each call to CreateBuffers yields a list holding just that one buffer.
 */
using System;
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class BootloaderAppRomBodyCMD : UniversalCMDBase
    {
        private readonly int _packageNumber;
        private readonly byte[] _binFileData;
        private readonly int _bodyOffset;

        public BootloaderAppRomBodyCMD(byte[] binFileData, int packageNumber, int bodyOffset)
        {
            _binFileData = binFileData;
            _packageNumber = packageNumber;
            _bodyOffset = bodyOffset;
        }

        public override List<byte[]> CreateBuffers()
        {
            // Layout: byte 0 is 0x00, bytes 5–8 hold the package number low byte first, and bytes
            // 9 onward hold the data, so 9 + 56 = 65 fills the buffer exactly. Byte 1 stays zero
            // here.
            var buffer = new byte[65];
            buffer[0] = 0x00;
            // set package number
            buffer[5] = (byte) (_packageNumber & 0xFF);
            buffer[6] = (byte) (_packageNumber >> 8);
            buffer[7] = (byte) (_packageNumber >> 16);
            buffer[8] = (byte) (_packageNumber >> 24);

            int copyLength;
            // The last slice is shortened, so with a 100-byte image and offset 56, 56 + 56 = 112 >
            // 100 gives copyLength 44 and the unused tail stays zero. An offset past the image end
            // gives a negative length, which Array.Copy rejects with an exception.
            if (_bodyOffset + 56 > _binFileData.Length)
            {
                copyLength = _binFileData.Length - _bodyOffset;
            }
            else
            {
                copyLength = 56;
            }

            // file data
            var tempBytes = new byte[copyLength];
            Array.Copy(_binFileData, _bodyOffset, tempBytes, 0, copyLength);
            int index = 9;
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
