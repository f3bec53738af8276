/*
 * Uploads an onboard lighting animation for one profile and reports progress through Handler.
 * Three exchanges run in order, each opened by a header the device must confirm and closed with
 * command 0x02. First come the frames under command 0x53 + ProfileID*0x10. Then two settings
 * packets for frame timing and the trigger effect go out under 0x23 + ProfileID*0x10. Last,
 * WriteProfileID stores ID and SnapshotId. A failed header check returns at once, leaving later
 * exchanges unsent and progress short of its end.
 */
using System;
using ValriRex.Model;
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60Sync : CMDKBAlloyOrigins60Base
    {
        /// <summary>
        /// Indexed [frame][LED][channel]; each LED needs at least three bytes, sent in the order
        /// [0], [1], [2].
        /// </summary>
        private byte[][][] _frames;

        /// <summary>
        /// Stored in one byte of the settings packet, so only its low 8 bits reach the device.
        /// </summary>
        public int FrameInterval { get; set; }

        public Guid ID { get; set; }

        public Guid SnapshotId { get; set; }

        /// <summary>
        /// When the effect is not None, TriggerColor must be set because its Type is read.
        /// </summary>
        public OnboardTriggerEffect TriggerEffect { get; set; }

        public byte TriggerSpeed { get; set; }

        public ColorItem TriggerColor { get; set; }

        public CMDKBAlloyOrigins60Sync(byte[][][] frames) : base()
        {
            this.Skip = true;
            this.ResetLighting = true;
            this._frames = frames;
        }
        // color bytes are RGB

        private void WriteProfileID(SelviTecDevice device)
        {
            byte profile = (byte)(0x29 + ((int)ProfileID) * 0x10);

            byte[] buffer = device.CreateBuffer();

            InitCommand(buffer, profile);

            buffer[9] = 2;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, profile))
                return;

            ZeroBuffer(buffer);

            System.Array.Copy(ID.ToByteArray(), 0, buffer, 1, 16);
            System.Array.Copy(SnapshotId.ToByteArray(), 0, buffer, 33, 16);

            // Both data packets go out without RequestAck and WaitAck.
            device.SetFeatureReport(buffer);

            ZeroBuffer(buffer);

            buffer[63] = 0xaa;
            buffer[64] = 0x55;

            device.SetFeatureReport(buffer);

            InitCommand(buffer, 2);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // The result is not checked, and a failure here does not stop Execute.
            VerifyCommand(device, 2);
        }


        public override void Execute(SelviTecDevice device)
        {
            Handler(this, 0);

            int frameLenPerPacket = 5; // 5 packets of bright and color, each at 16 lights
            int progress = 0;

            // size is the progress denominator: five packets per frame plus 9. Execute makes 5n +
            // 6 steps, so with 2 frames progress ends at 16/19*1000 = 842 before the last reports.
            int size = this._frames.Length * frameLenPerPacket + 9;

            byte packet = (byte)(0x53 + ((int)ProfileID) * 0x10);

            Handler(this, 0);

            // Every frame takes exactly 5 packets whatever its LED count, so this packet count,
            // frames*5, is written as a short at byte 9.
            int length = this._frames.Length * frameLenPerPacket;

            byte[] buffer = device.CreateBuffer();

            InitCommand(buffer, packet);

            Utils.ConvertShort2Bytes(length, buffer, 9);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, packet))
                return;

            progress++;
            Handler(this, (int)((float)progress / (float)size * 1000f));

            int index = 0;

            for (int i = 0; i < this._frames.Length; i++)
            {
                for (int ii = 0; ii < frameLenPerPacket; ii++)
                {
                    index = 0;

                    ZeroBuffer(buffer);

                    // Packet ii carries LEDs ii*16 to ii*16+15 of the frame, each as 0x80 followed
                    // by three channels. LEDs past the 80th are never sent, and missing ones stay
                    // zero.
                    index = ii * 16;

                    for (int iii = 0; iii < 16; iii++)
                    {
                        if (index + iii < _frames[i].Length)
                        {
                            buffer[1 + iii * 4] = 0x80;
                            buffer[1 + iii * 4 + 1] = this._frames[i][index + iii][0];
                            buffer[1 + iii * 4 + 2] = this._frames[i][index + iii][1];
                            buffer[1 + iii * 4 + 3] = this._frames[i][index + iii][2];
                        }
                    }

                    device.RequestAck();
                    device.SetFeatureReport(buffer);
                    device.WaitAck();

                    progress++;
                    Handler(this, (int)((float)progress / (float)size * 1000f));
                }
            }

            InitCommand(buffer, 0x02);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            VerifyCommand(device, 2);

            progress++;
            Handler(this, (int)((float)progress / (float)size * 1000f));

            packet = (byte)(0x23 + ((int)ProfileID) * 0x10);

            InitCommand(buffer, packet);
            buffer[9] = 2;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, packet))
                return;

            progress++;
            Handler(this, (int)((float)progress / (float)size * 1000f));

            ZeroBuffer(buffer);

            // The first settings packet holds 0x08 at byte 1, FrameInterval at 60 and the frame
            // count at 62. The count is cast to a byte, so 256 frames store 0.
            buffer[1] = 0x08;

            buffer[60] = (byte)this.FrameInterval;
            buffer[62] = (byte)this._frames.Length;

            buffer[63] = 0xaa;
            buffer[64] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            progress++;
            Handler(this, (int)((float)progress / (float)size * 1000f));

            ZeroBuffer(buffer);

            buffer[63] = 0xaa;
            buffer[64] = 0x55;

            // Byte 1 gets 0x04 for Fade, 0x05 for Explosion or 0x06 for SelviTecFlame; any other
            // effect leaves it 0. With None, no color or speed is written.
            switch (this.TriggerEffect)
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

            if (this.TriggerEffect != OnboardTriggerEffect.None)
            {
                switch (this.TriggerColor.Type)
                {
                    // Solid repeats one color in bytes 2–4 and 6–8. TwoSolid puts Colors[0] in 2–4
                    // and Colors[1] in 6–8, so it needs at least two entries. Gradiential writes
                    // no color, only the 0x01 at byte 58 that IsRandom also sets.
                    case ColorType.Solid:
                        buffer[2] = this.TriggerColor.GetSolidColor().R;
                        buffer[3] = this.TriggerColor.GetSolidColor().G;
                        buffer[4] = this.TriggerColor.GetSolidColor().B;

                        buffer[6] = this.TriggerColor.GetSolidColor().R;
                        buffer[7] = this.TriggerColor.GetSolidColor().G;
                        buffer[8] = this.TriggerColor.GetSolidColor().B;
                        break;

                    case ColorType.Gradiential:
                        buffer[58] = 0x01;
                        break;

                    case ColorType.TwoSolid:
                        buffer[2] = this.TriggerColor.Colors[0].Color.R;
                        buffer[3] = this.TriggerColor.Colors[0].Color.G;
                        buffer[4] = this.TriggerColor.Colors[0].Color.B;

                        buffer[6] = this.TriggerColor.Colors[1].Color.R;
                        buffer[7] = this.TriggerColor.Colors[1].Color.G;
                        buffer[8] = this.TriggerColor.Colors[1].Color.B;
                        break;
                }

                if(this.TriggerColor.IsRandom)
                    buffer[58] = 0x01;

                buffer[60] = this.TriggerSpeed; 
            }

            buffer[buffer.Length - 2] = 0xaa;
            buffer[buffer.Length - 1] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            progress++;
            Handler(this, (int)((float)progress / (float)size * 1000f));

            InitCommand(buffer, 2);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            VerifyCommand(device, 2);

            WriteProfileID(device);

            progress++;
            Handler(this, (int)((float)progress / (float)size * 1000f));

            // Because the counted steps end below 1000, 1000 is reported here, then 10000 after a
            // one-second pause.
            Handler(this, 0x3e8);
            System.Threading.Thread.Sleep(1000);
            Handler(this, 10000);
        }
    }
}
