/*
 * Writes a profile's key matrix. Command 0x21 + ProfileID * 0x10 announces 0x0B reports. Ten
 * reports then each carry sixteen 4-byte Matrix rows, and a trailer report holds 0xAA 0x55 in its
 * last two bytes. Command 0x02 closes the write, after which one report is read back.
 */
using System;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65SetKeyMatrix : CMDKBAlloyOrigins65Base
    {
        public byte FunctionLockKey;
        public byte[][] Matrix { get; private set; }

        public CMDKBAlloyOrigins65SetKeyMatrix(byte[][] keyMatrix)
        {
            Matrix = keyMatrix;
            Skip = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            var cmd = (byte)(0x21 + ProfileID * 0x10);
            // The eleven reports are ten data reports plus the trailer.
            byte diffCount = 0x0B;

            var buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = diffCount;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, cmd)) return;

            int index = 0;
            for (int ii = 0; ii < diffCount - 1; ii++)
            {
                index = ii * 16;

                ZeroBuffer(buffer);
                for (int jj = 0; jj < 16; jj++)
                {
                    // Matrix needs at least 160 rows of 4 or more bytes; report 3, slot 5 copies
                    // Matrix[53] into bytes 21–24.
                    Array.Copy(Matrix[index + jj], 0, buffer, 1 + jj * 4, 4);
                }

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();
            }

            ZeroBuffer(buffer);

            buffer[buffer.Length - 2] = 0xAA;
            buffer[buffer.Length - 1] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            device.GetFeatureReport();
        }
    }
}
