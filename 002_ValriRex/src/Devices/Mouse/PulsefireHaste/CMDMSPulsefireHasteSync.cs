/*
 * Stores either a lighting animation or an onboard fade effect on the mouse. Unless TriggerEffect
 * is Fade, it announces the frame data, streams it in 64-byte reports and commits it with command
 * 2. In both cases it then does a verified handshake with command 35 and sends one settings
 * report. Progress goes to Handler as steps done divided by steps expected, times 1000.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public class CMDMSPulsefireHasteSync : CMDMSPulsefireHasteBase
    {
        public List<List<LightingItem>> Frames { get; internal set; }

        public byte FrameInterval { get; set; }

        public OnboardTriggerEffect TriggerEffect { get; internal set; }

        public byte TriggerSpeed { get; internal set; }

        public ColorItem TriggerColor { get; internal set; }

        public CMDMSPulsefireHasteSync() => this.TriggerEffect = OnboardTriggerEffect.None;

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            int num1 = 0;
            int num2 = 2;
            // Each frame gets a 96-byte slot, and an odd frame count adds 32 padding bytes so the
            // length divides by 64. Example: 3 frames give 288 + 32 = 320 bytes, which is 5
            // packets.
            byte[] numArray = new byte[this.Frames.Count * 96 + this.Frames.Count % 2 * 32];
            if (this.TriggerEffect != OnboardTriggerEffect.Fade)
                num2 += 2 + numArray.Length / 96;
            this.Handler((HXCommandBase) this, (int) ((float) num1 / (float) num2 * 1000f));
            if (this.TriggerEffect != OnboardTriggerEffect.Fade)
            {
                this.InitCommand(buffer, (byte) 83);
                Utils.ConvertShort2Bytes(numArray.Length / 64, buffer, 9);
                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();
                if (!this.VerifyCommandAsyc(device, buffer[2]))
                    return;
                ++num1;
                this.Handler((HXCommandBase) this, (int) ((float) num1 / (float) num2 * 1000f));
                // Only the first four bytes of each slot are filled, with 128 and the RGB of the
                // frame's first item, so every frame needs at least one item.
                for (int index = 0; index < this.Frames.Count; ++index)
                {
                    numArray[index * 96] = (byte) 128;
                    numArray[index * 96 + 1] = this.Frames[index][0].Color.R;
                    numArray[index * 96 + 2] = this.Frames[index][0].Color.G;
                    numArray[index * 96 + 3] = this.Frames[index][0].Color.B;
                }
                // The padded length is a multiple of 64, so every copy here is a full 64 bytes.
                for (int index = 0; index < numArray.Length; index += 64)
                {
                    this.ZeroBuffer(buffer);
                    Array.Copy((Array) numArray, index, (Array) buffer, 1, 64);
                    device.RequestAck();
                    device.SetFeatureReport(buffer);
                    device.WaitAck();
                    ++num1;
                    this.Handler((HXCommandBase) this, (int) ((float) num1 / (float) num2 * 1000f));
                }
                this.InitCommand(buffer, (byte) 2);
                buffer[buffer.Length - 2] = (byte) 170;
                buffer[buffer.Length - 1] = (byte) 85;
                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();
                this.VerifyCommandAsyc(device, (byte) 2);
                ++num1;
                this.Handler((HXCommandBase) this, (int) ((float) num1 / (float) num2 * 1000f));
            }
            this.InitCommand(buffer, (byte) 35);
            buffer[9] = (byte) 1;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!this.VerifyCommandAsyc(device, buffer[2]))
                return;
            ++num1;
            this.Handler((HXCommandBase) this, (int) ((float) num1 / (float) num2 * 1000f));
            this.ZeroBuffer(buffer);
            // Fade settings: the first trigger color goes in bytes 2-4 and, for TwoSolid, the
            // second in bytes 6-8. Byte 58 is 1 whenever IsRandom is set, and the speed goes in
            // byte 60.
            if (this.TriggerEffect == OnboardTriggerEffect.Fade)
            {
                buffer[1] = (byte) 4;
                buffer[2] = this.TriggerColor.Colors[0].Color.R;
                buffer[3] = this.TriggerColor.Colors[0].Color.G;
                buffer[4] = this.TriggerColor.Colors[0].Color.B;
                switch (this.TriggerColor.Type)
                {
                    case ColorType.Gradiential:
                        if (this.TriggerColor.IsRandom)
                            buffer[58] = (byte) 1;
                        break;
                    case ColorType.TwoSolid:
                        buffer[6] = this.TriggerColor.Colors[1].Color.R;
                        buffer[7] = this.TriggerColor.Colors[1].Color.G;
                        buffer[8] = this.TriggerColor.Colors[1].Color.B;
                        break;
                    case ColorType.Solid:
                        break;
                }
                if (this.TriggerColor.IsRandom)
                    buffer[58] = (byte) 1;
                buffer[60] = this.TriggerSpeed;
            }
            else
            {
                // Frame settings: the interval goes in byte 60 and the frame count in byte 62,
                // truncated to a byte above 255.
                buffer[1] = (byte) 8;
                buffer[60] = this.FrameInterval;
                buffer[62] = (byte) this.Frames.Count;
            }
            buffer[buffer.Length - 2] = (byte) 170;
            buffer[buffer.Length - 1] = (byte) 85;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            // This last report is not verified. The handler gets 1000, then 10000 after a
            // one-second pause.
            this.Handler((HXCommandBase) this, 1000);
            Thread.Sleep(1000);
            this.Handler((HXCommandBase) this, 10000);
        }
    }
}
