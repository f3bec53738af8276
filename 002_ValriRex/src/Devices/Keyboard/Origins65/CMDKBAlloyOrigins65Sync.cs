/*
 * Uploads an animation to profile ProfileID and reports progress through Handler. Command 0x53 +
 * ProfileID * 0x10 announces five reports per frame. Each frame goes out as five rows of sixteen
 * 4-byte entries, each a 0x80 marker plus RGB, and 0x02 closes that write. A second write under
 * 0x23 + ProfileID * 0x10 sends a settings report with frame interval and frame count, then a
 * trigger-effect report, closed by another 0x02.
 */
using System;
using System.Threading;
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65Sync : CMDKBAlloyOrigins65Base
    {
        private byte[][][] _frames;


        public int FrameInterval { get; set; }

        public Guid ID { get; set; } = Guid.Empty;

        public OnboardTriggerEffect TriggerEffect { get; set; } = OnboardTriggerEffect.None;
        public byte TriggerSpeed { get; set; } = 0;
        public ColorItem TriggerColor { get; set; }

        public CMDKBAlloyOrigins65Sync(byte[][][] frames)
        {
            Skip = true;
            ResetLighting = true;
            _frames = frames;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Handler is called without a null check, so it must be set before Execute runs.
            Handler(this, 0);

            int rowCount = 5;

            // Plans frames * 5 + 9 steps but counts frames * 5 + 6. With 10 frames the ratio ends
            // at 56 of 59, value 949, before the explicit 1000 below.
            int totalOps = _frames.Length * rowCount + 9;
            int completedOps = 0;

            var cmd = (byte)(0x53 + ProfileID * 0x10);

            Handler(this, 0);

            // This is the number of row reports, not a time: 10 frames give 50, written as two
            // bytes starting at byte 9.
            int frameTime = _frames.Length * rowCount;

            var buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            Utils.ConvertShort2Bytes(frameTime, buffer, 0x09);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // A failed header check returns after only the initial progress calls with 0.
            if (!VerifyCommand(device, cmd)) return;

            completedOps++;
            Handler(this, (int)(((float)completedOps / (float)totalOps) * 1000));

            int index = 0;
            for (int ii = 0; ii < _frames.Length; ii++)
            {
                var frame = _frames[ii];
                for (int jj = 0; jj < rowCount; jj++)
                {
                    index = 0;

                    ZeroBuffer(buffer);
                    index = jj * 16;
                    for (int kk = 0; kk < 16; kk++)
                    {
                        // Frames shorter than 80 entries leave their remaining slots zero.
                        if (index + kk < frame.Length)
                        {
                            // Rows use marker 0x80, where ShowLighting's live frame uses 0x81.
                            buffer[1 + kk * 4] = 0x80;
                            buffer[1 + kk * 4 + 1] = frame[index + kk][0];
                            buffer[1 + kk * 4 + 2] = frame[index + kk][1];
                            buffer[1 + kk * 4 + 3] = frame[index + kk][2];
                        }
                    }

                    device.RequestAck();
                    device.SetFeatureReport(buffer);
                    device.WaitAck();

                    completedOps++;
                    Handler(this, (int)(((float)completedOps / (float)totalOps) * 1000));
                }
            }

            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            VerifyCommand(device, 0x02);

            completedOps++;
            Handler(this, (int)(((float)completedOps / (float)totalOps) * 1000));

            cmd = (byte)(0x23 + ProfileID * 0x10);

            InitCommand(buffer, cmd);
            buffer[9] = 0x02;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // The result is not checked; the settings reports are sent regardless.
            VerifyCommand(device, cmd);

            completedOps++;
            Handler(this, (int)(((float)completedOps / (float)totalOps) * 1000));

            ZeroBuffer(buffer);

            // FrameInterval and the frame count are each cut to one byte, so 300 frames are sent
            // as 44.
            buffer[1] = 0x08;
            buffer[60] = (byte)FrameInterval;
            buffer[62] = (byte)_frames.Length;
            buffer[63] = 0xAA;
            buffer[64] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            completedOps++;
            Handler(this, (int)(((float)completedOps / (float)totalOps) * 1000));

            ZeroBuffer(buffer);
            buffer[63] = 0xAA;
            buffer[64] = 0x55;

            // With no effect, byte 1 stays 0 and the report holds only the trailer.
            switch (TriggerEffect)
            {
                case OnboardTriggerEffect.Fade:
                    buffer[1] = 0x04;
                    break;
                case OnboardTriggerEffect.Explosion:
                    buffer[1] = 0x05;
                    break;
                case OnboardTriggerEffect.SelviTecFlame:
                    buffer[1] = 0x06;
                    break;
            }

            if (TriggerEffect != OnboardTriggerEffect.None)
            {
                // TriggerColor must be set whenever an effect is chosen. Solid repeats one colour
                // in bytes 2–4 and 6–8, TwoSolid needs at least two Colors, and Gradiential sets
                // only flag byte 58.
                switch (TriggerColor.Type)
                {
                    case ColorType.Solid:
                        buffer[2] = TriggerColor.GetSolidColor().R;
                        buffer[3] = TriggerColor.GetSolidColor().G;
                        buffer[4] = TriggerColor.GetSolidColor().B;
                        buffer[6] = TriggerColor.GetSolidColor().R;
                        buffer[7] = TriggerColor.GetSolidColor().G;
                        buffer[8] = TriggerColor.GetSolidColor().B;
                        break;
                    case ColorType.Gradiential:
                        buffer[58] = 1;
                        break;
                    case ColorType.TwoSolid:
                        buffer[2] = TriggerColor.Colors[0].Color.R;
                        buffer[3] = TriggerColor.Colors[0].Color.G;
                        buffer[4] = TriggerColor.Colors[0].Color.B;
                        buffer[6] = TriggerColor.Colors[1].Color.R;
                        buffer[7] = TriggerColor.Colors[1].Color.G;
                        buffer[8] = TriggerColor.Colors[1].Color.B;
                        break;
                }
                // A random colour sets the same byte-58 flag as Gradiential.
                if (TriggerColor.IsRandom)
                {
                    buffer[58] = 1;
                }
                buffer[60] = TriggerSpeed;
            }

            buffer[buffer.Length - 2] = 0xAA;
            buffer[buffer.Length - 1] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            completedOps++;
            Handler(this, (int)(((float)completedOps / (float)totalOps) * 1000));

            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            VerifyCommand(device, 0x02);

            completedOps++;
            Handler(this, (int)(((float)completedOps / (float)totalOps) * 1000));
            // Forces progress to 1000, then after a one-second pause sends 10000 as the final
            // value.
            Handler(this, 1000);

            Thread.Sleep(1000);
            Handler(this, 10000);
        }
    }
}
