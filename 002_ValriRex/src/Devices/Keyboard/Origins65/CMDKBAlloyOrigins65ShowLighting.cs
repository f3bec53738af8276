
/*
 * Sends one live colour frame. A 0xF2 header announces five reports. Each of the five reports
 * holds sixteen 4-byte entries: a 0x81 marker plus RGB from _colors. At most 80 keys are set, and
 * slots past the end of _colors stay zero. Unlike the other commands, it sends without RequestAck
 * or WaitAck.
 */
namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65ShowLighting : CMDKBAlloyOrigins65Base
    {
        private byte[][] _colors;

        /// <summary>
        /// With this constructor _colors stays null, and Execute returns without sending anything.
        /// </summary>
        public CMDKBAlloyOrigins65ShowLighting()
        {
            ProfileID = 0;
        }

        public CMDKBAlloyOrigins65ShowLighting(byte[][] rgb)
        {
            _colors = rgb;
        }

        public override void Execute(SelviTecDevice device)
        {
            if (_colors == null) return;

            var buffer = device.CreateBuffer();
            buffer[1] = 0x04;
            buffer[2] = 0xF2;
            buffer[9] = 5;

            device.SetFeatureReport(buffer);

            if (!VerifyCommand(device, buffer[2])) return;

            int index = 0;
            for (int ii = 0; ii < 5; ii++)
            {
                index = ii * 16;

                ZeroBuffer(buffer);
                if (index < _colors.Length)
                {
                    for (int jj = 0; jj < 16; jj++)
                    {
                        // A 70-entry array fills only slots 0–5 of the last report, which starts
                        // at index 64.
                        if (index + jj < _colors.Length)
                        {
                            buffer[1 + jj * 4] = 0x81;
                            buffer[1 + jj * 4 + 1] = _colors[index + jj][0];
                            buffer[1 + jj * 4 + 2] = _colors[index + jj][1];
                            buffer[1 + jj * 4 + 3] = _colors[index + jj][2];
                        }
                    }
                }

                device.SetFeatureReport(buffer);
            }

             System.Threading.Thread.Sleep(10);
        }
    }
}
