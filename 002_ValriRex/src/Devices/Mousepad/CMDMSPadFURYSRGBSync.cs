/*
 * Uploads an animation to onboard slot ProfileID (0-2). It packs each frame's two colors into
 * 64-byte packages, announces the package count, and streams the packages. It then sends 0x02, a
 * slot command, a header with the frame interval and frame count, and a final 0x02, reporting
 * progress through Handler after each step.
 */
using System;
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    /// <summary>
    /// byte 00 - Report ID = 4
    /// byte 01 - Command Class = 4
    /// byte 02 - Command
    /// byte 09 - 2B Packet count
    /// byte 60 - 1B Interval
    /// </summary>
    public class CMDMSPadFURYSRGBSync : CMDMSPadFURYSRGBCommandBase
    {
        public Common.Color[][] Colors { private set; get; }

        public byte Interval { set; get; }

        public CMDMSPadFURYSRGBSync(Common.Color[][] colors)
        {
            Colors = colors;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Slots above 2 are rejected; the start code is 0x53, 0x63 or 0x73 for slots 0-2.
            if (ProfileID > 0x2) return;

            byte cmd = (byte)(0x53 + ProfileID * 0x10);

            Handler(this, 0);

            // Eight frames fit one 64-byte package. 240 frames give 30 packages; 10 frames give 2,
            // the second holding 16 data bytes followed by zeros.
            int totalPackages = Colors.Length / 8;
            if (Colors.Length % 8 > 0) totalPackages++;

            byte[] cmdBuffer = new byte[totalPackages * 64];

            for (int i = 0; i < Colors.Length; i++)
            {
                // Each frame takes 8 bytes: 0x80 and the RGB of LED 0, then 0x80 and the RGB of
                // LED 1.
                cmdBuffer[i * 8 + 0] = 0x80;
                cmdBuffer[i * 8 + 1] = Colors[i][0].R;
                cmdBuffer[i * 8 + 2] = Colors[i][0].G;
                cmdBuffer[i * 8 + 3] = Colors[i][0].B;
                cmdBuffer[i * 8 + 4] = 0x80;
                cmdBuffer[i * 8 + 5] = Colors[i][1].R;
                cmdBuffer[i * 8 + 6] = Colors[i][1].G;
                cmdBuffer[i * 8 + 7] = Colors[i][1].B;
            }

            int arrayIndex = 0;
            // Progress is arrayIndex / totalCommands on a 0-1000 scale; with 30 packages
            // totalCommands is 34, and the first step reports 29.
            int totalCommands = totalPackages + 4;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            Common.Utils.ConvertShort2Bytes(totalPackages, buffer, 9);
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            arrayIndex++;
            Handler(this, (int)((float)arrayIndex / totalCommands * 1000));

            // prepare and send lighting data
            for (int i = 0; i < totalPackages; i++)
            {
                ZeroBuffer(buffer);

                // Byte 0 keeps report ID 4, and the package fills bytes 1-64 of the 65-byte
                // buffer.
                Array.Copy(cmdBuffer, i * 64, buffer, 1, 64);

                device.SetFeatureReport(buffer);
                Thread.Sleep(10);
                arrayIndex++;
                Handler(this, (int)((float)arrayIndex / totalCommands * 1000));
            }

            InitCommand(buffer, 0x02);
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            arrayIndex++;
            Handler(this, (int)((float)arrayIndex / totalCommands * 1000));

            // This gives 0x23, 0x33 or 0x43 for slots 0-2.
            cmd = (byte)(0x23 + ProfileID * 0x10);
            InitCommand(buffer, cmd);
            buffer[9] = 0x1;
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            arrayIndex++;
            Handler(this, (int)((float)arrayIndex / totalCommands * 1000));

            ZeroBuffer(buffer);
            buffer[1] = 0x08;
            // The device class sets Interval from 1000 / FramePerSecond, which is 41 at 24 fps;
            // bytes 61-62 then hold the frame count.
            buffer[60] = Interval;        // interval ms
            Common.Utils.ConvertShort2Bytes(Colors.Length, buffer, 61);
            buffer[63] = 0xAA;
            buffer[64] = 0x55;
            device.SetFeatureReport(buffer);
            Thread.Sleep(50);
            arrayIndex++;
            Handler(this, (int)((float)arrayIndex / totalCommands * 1000));

            // Finish sending leds data
            InitCommand(buffer, 0x02);
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            arrayIndex++;
            // The last step reports 1000 directly, and 10000 follows after a one-second pause.
            Handler(this, 1000);

            Thread.Sleep(1000);

            Handler(this, 10000);
        }
    }
}
