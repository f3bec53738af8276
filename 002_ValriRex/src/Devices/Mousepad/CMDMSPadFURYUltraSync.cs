/*
 * Uploads an animation to the mousepad. Each frame becomes a 96-byte slot of four-byte entries
 * (129, R, G, B). The slots are announced with command 83, streamed in 64-byte reports and
 * committed with command 2; command 35, a settings report and another command 2 follow. Replies
 * are read but never checked, and progress goes to Handler scaled by 1000.
 */
using ValriRex.Common;
using System;
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYUltraSync : CMDMSPadFURYUltraCommandBase
    {
        public Color[][] Colors { get; private set; }

        public byte Interval { get; set; }

        public CMDMSPadFURYUltraSync(Color[][] colors) => this.Colors = colors;

        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 83;
            this.Handler((HXCommandBase) this, 0);
            int num1 = this.Colors.Length * 2;
            int num2 = 0;
            // Expected steps are two per frame plus four, so 2 frames give 8.
            int num3 = num1 + 4;
            byte[] numArray1 = new byte[this.Colors.Length * 96];
            for (int index1 = 0; index1 < this.Colors.Length; ++index1)
            {
                // Inner arrays must hold at most 24 colors; a longer one writes into the next
                // frame's slot.
                for (int index2 = 0; index2 < this.Colors[index1].Length; ++index2)
                {
                    int num4 = index1 * 96 + index2 * 4;
                    numArray1[num4] = (byte) 129;
                    numArray1[num4 + 1] = this.Colors[index1][index2].R;
                    numArray1[num4 + 2] = this.Colors[index1][index2].G;
                    numArray1[num4 + 3] = this.Colors[index1][index2].B;
                }
            }
            // Rounds up: 3 frames are 288 bytes, so 4 full packets plus one of 32 bytes make 5.
            int num5 = numArray1.Length / 64;
            if (numArray1.Length % 64 > 0)
                ++num5;
            byte[] buffer = device.CreateBuffer();
            this.InitCommand(buffer, cmd);
            Utils.ConvertShort2Bytes(num5, buffer, 9);
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            ++num2;
            this.Handler((HXCommandBase) this, (int) ((double) num2 / (double) num3 * 1000.0));
            int length = 0;
            for (int index = 0; index < num5; ++index)
            {
                this.ZeroBuffer(buffer);
                // The last chunk copies only the bytes that remain, and the rest of that report
                // stays cleared.
                length = numArray1.Length - index * 64;
                if (length > 64)
                    length = 64;
                Array.Copy((Array) numArray1, index * 64, (Array) buffer, 1, length);
                device.SetFeatureReport(buffer);
                Thread.Sleep(10);
                ++num2;
                this.Handler((HXCommandBase) this, (int) ((double) num2 / (double) num3 * 1000.0));
            }
            this.InitCommand(buffer, (byte) 2);
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            ++num2;
            this.Handler((HXCommandBase) this, (int) ((double) num2 / (double) num3 * 1000.0));
            byte num6 = 35;
            this.InitCommand(buffer, num6);
            buffer[9] = (byte) 1;
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            ++num2;
            this.Handler((HXCommandBase) this, (int) ((double) num2 / (double) num3 * 1000.0));
            this.ZeroBuffer(buffer);
            // Settings report: Interval goes in byte 60 and the frame count, as a byte, in byte
            // 62.
            buffer[1] = (byte) 8;
            buffer[60] = this.Interval;
            buffer[62] = (byte) this.Colors.Length;
            buffer[63] = (byte) 170;
            buffer[64] = (byte) 85;
            device.SetFeatureReport(buffer);
            Thread.Sleep(50);
            ++num2;
            this.Handler((HXCommandBase) this, (int) ((double) num2 / (double) num3 * 1000.0));
            this.InitCommand(buffer, (byte) 2);
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            ++num2;
            this.Handler((HXCommandBase) this, 1000);
            Thread.Sleep(1000);
            this.Handler((HXCommandBase) this, 10000);
        }
    }
}
