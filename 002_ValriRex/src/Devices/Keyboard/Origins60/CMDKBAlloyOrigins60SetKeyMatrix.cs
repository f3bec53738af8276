/*
 * Uploads a key matrix for one profile. A header with command 0x21 + ProfileID*0x10 (0x31 for
 * profile 1) announces 19 packets. Then 18 packets carry 8 rows of 8 bytes each, and a
 * trailer-only packet precedes the closing command 0x02.
 */
using System;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60SetKeyMatrix : CMDKBAlloyOrigins60Base
    {
        public byte FunctionLockKey;

        public byte[][] Matrix { get; private set; }

        public CMDKBAlloyOrigins60SetKeyMatrix(byte[][] keyMatrix) : base()
        {
            this.Matrix = keyMatrix;
            this.Skip = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte profile = (byte)(0x21 + ((int)this.ProfileID) * 0x10);

            byte totalpackets = 19; // Key matrix upload has 19 packets

            byte[] buffer = device.CreateBuffer();

            InitCommand(buffer, profile);

            buffer[9] = totalpackets;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // A failed check stops the upload before any key data is sent.
            if (!VerifyCommand(device, profile))
                return;

            int index = 0;

            // Matrix must hold at least 144 rows (18*8) of at least 8 bytes each, or the copy
            // throws. Row k goes to packet k/8 at offset 1 + (k%8)*8, so row 10 lands in packet 1
            // at bytes 17–24.
            for (int i = 0; i < (int)(totalpackets - 1); i++) // Upload 18 packets of 8 keys
            {
                index = i * 8;

                ZeroBuffer(buffer);

                for(int ii = 0; ii < 8; ii++)
                {
                    Array.Copy(Matrix[index + ii], 0, buffer, 1 + ii * 8, 8);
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

            // The reply to the closing command is read, but its contents are not checked.
            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            device.GetFeatureReport();
        }

    }
}
