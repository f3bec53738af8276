/*
 * Shows colors live on an Origins 60. A header with command 0xf2 announces 5 packets. Each packet
 * carries up to 16 LEDs as 4-byte entries: 0x81 followed by three bytes of the color, for at most
 * 80 LEDs. Unlike the other commands here, it sends without RequestAck and WaitAck.
 */
using System.Threading;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60ShowLighting : CMDKBAlloyOrigins60Base
    {
        private byte[][] _colors;

        public CMDKBAlloyOrigins60ShowLighting():base()
        {
            this.ProfileID = 0;
        }

        /// <summary>
        /// Only this constructor sets colors; an object built with the other one does nothing in
        /// Execute.
        /// </summary>
        public CMDKBAlloyOrigins60ShowLighting(byte[][] rgb)
        {
            this._colors = rgb;
        }

        public override void Execute(SelviTecDevice device)
        {
            if (this._colors == null)
                return;

            byte[] buffer = device.CreateBuffer();
            buffer[1] = 0x04;
            buffer[2] = 0xf2;
            buffer[9] = 0x05;

            device.SetFeatureReport(buffer);

            if (!VerifyCommand(device, buffer[2]))
                return;

            int offset = 0;

            for (int i = 0; i < 5; i++)
            {
                offset = i * 16;

                ZeroBuffer(buffer);

                // Colors past the 80th are never sent, and missing ones stay zero. For example, 70
                // colors fill only entries 0–5 of packet 4.
                if (offset < this._colors.Length)
                {
                    for (int ii = 0; ii < 16; ii++)
                    {
                        if ((offset + ii) < this._colors.Length)
                        {
                            buffer[1 + ii * 4] = 0x81; 
                            buffer[1 + ii * 4 + 1] = this._colors[offset + ii][0];
                            buffer[1 + ii * 4 + 2] = this._colors[offset + ii][1];
                            buffer[1 + ii * 4 + 3] = this._colors[offset + ii][2];
                        }
                    }
                }

                device.SetFeatureReport(buffer);
            }

            Thread.Sleep(10);
        }
    }
}
