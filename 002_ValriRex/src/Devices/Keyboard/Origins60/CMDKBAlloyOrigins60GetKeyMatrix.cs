/*
 * Finds which slot in a profile's key table holds the function-lock key, records its colour, and
 * then raises Handler with no payload.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60GetKeyMatrix : CMDKBAlloyOrigins60Base
    {
        public int FunctionLockKeyIndex { get; set; }

        public Color FunctionLockColor { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // A value of -1 means no function-lock entry was found.
            FunctionLockKeyIndex = -1;

            // This is a per-profile command; profile 1 gives 0x30. Byte 9 requests 0x13 = 19
            // reports, each with 8 entries of 8 bytes from byte 1, so 152 slots.
            byte cmd = (byte)(0x20 + ProfileID * 16);
            byte count = 0x13;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = count;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            byte[] b = null;
            for (int i = 0; i < count; i++)
            {
                ZeroBuffer(buffer);
                b = device.GetFeatureReport();

                if (b != null)
                {
                    for (int k = 0; k < 8; k++)
                    {
                        // An entry of type 0x07 with 0x81 in entry byte 4 marks function lock. Its
                        // slot is i*8+k, so report 2 entry 3 gives 19, and a match in a later
                        // report overwrites an earlier one.
                        if (b[1 + k * 8] == 0x07 && b[1 + k * 8 + 4] == 0x81)
                        {
                            FunctionLockKeyIndex = i * 8 + k;
                            FunctionLockColor = Color.FromRGB(b[1 + k * 8 + 1], b[1 + k * 8 + 2], b[1 + k * 8 + 3]);
                            break;
                        }
                    }
                }
            }

            if (Handler != null)
            {
                Handler(this, null);
            }
        }
    }
}
