/*
 * Shows a live frame of 24 colors on the mousepad. The command 242 header is checked right away,
 * with no wait. The colors then go out in two reports of up to 16 four-byte entries (129, R, G,
 * B), starting at byte 1.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYUltraShowLighting : CMDMSPadFURYUltraCommandBase
    {
        public Color[] Colors { get; private set; }

        public CMDMSPadFURYUltraShowLighting()
        {
            this.ProfileID = 0;
            this.Skip = false;
            // Every slot starts with a new Color, so entries not set by a caller are still sent.
            this.Colors = new Color[24];
            for (int index = 0; index < this.Colors.Length; ++index)
                this.Colors[index] = new Color();
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte) 4;
            buffer[2] = (byte) 242;
            buffer[9] = (byte) 2;
            device.SetFeatureReport(buffer);
            if (!this.VerifyCommandAsyc(device, buffer[2]))
                return;
            for (int index1 = 0; index1 < 2; ++index1)
            {
                int index2 = 1;
                this.ZeroBuffer(buffer);
                // Report 0 carries entries 0-15 in bytes 1-64. Report 1 carries entries 16-23 in
                // bytes 1-32, and the rest of that report stays cleared.
                for (int index3 = index1 * 16; index3 < this.Colors.Length && index3 < (index1 + 1) * 16; ++index3)
                {
                    buffer[index2] = (byte) 129;
                    buffer[index2 + 1] = this.Colors[index3].R;
                    buffer[index2 + 2] = this.Colors[index3].G;
                    buffer[index2 + 3] = this.Colors[index3].B;
                    index2 += 4;
                }
                device.SetFeatureReport(buffer);
            }
            Thread.Sleep(10);
        }
    }
}
