/*
 * Uploads a sequence of lighting frames to onboard memory for BoardProfileID, then writes the
 * playback settings. The order is fixed: a 0x93 header carrying the ID Guid, a 0xA4 start marker
 * with the frame count, seven chunks per frame, a 0xA4 end marker, and the 0xA0 settings report.
 * The settings report carries the interval, the frame count and an optional trigger effect.
 * Handler gets progress in thousandths after each step and is called without a null check, so it
 * must be set before Execute.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public class CMDKBAlloyOriginsCoreSync : CMDKBAlloyOriginsCoreBase
    {
        /// <summary>
        /// Frames are sent in order as frame numbers 1 to N, each split into seven chunks at
        /// offsets i*60.
        /// </summary>
        private byte[][] _frames;

        public int FrameInterval { get; set; }
        public Guid ID { get; set; }
        public CMDKBAlloyOriginsCoreSync(byte[][] frames)
            : base()
        {
            Skip = true;
            _frames = frames;
            ResetLighting = true;
            TriggerEffect = OnboardTriggerEffect.None;
        }

        public OnboardTriggerEffect TriggerEffect { get; set; }
        public byte TriggerSpeed { get; set; }
        public Common.ColorItem TriggerColor { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            int checksum = 0;
            byte[] buf = device.CreateBuffer();
            byte reportID;

            reportID = 0x93;
            InitCommand(buf, reportID);
            buf[2] = (byte)(BoardProfileID << 4);
            buf[4] = 0x20;
            // The Guid's 16 bytes from ToByteArray are copied to offset 5.
            byte[] idData = ID.ToByteArray();
            Array.Copy(idData, 0, buf, 5, idData.Length);

            int progress = 0;
            // Counts seven steps per frame plus four. With checksum at 0, two frames give 2*7+4 =
            // 18, so after the first step Handler receives 1/18*1000, truncated to 55.
            int progressMax = _frames.Length * 7 + 4 + checksum;

            Handler(this, (int)((float)progress / (float)progressMax * 1000));

            device.SetOutputReport(reportID, buf);
            device.GetInputReport(reportID);

            progress++;
            Handler(this, (int)((float)progress / (float)progressMax * 1000));

            Common.Utils.ZeroBuffer(buf);
            reportID = 0xA4;
            // Marker 0x55 opens the upload with the frame count; no reply is read for this report.
            InitCommand(buf, reportID, BoardProfileID, 0);
            buf[4] = 0x02;
            buf[5] = 0x55;
            buf[6] = (byte)(_frames.Length);
            device.SetOutputReport(reportID, buf);

            progress++;
            Handler(this, (int)((float)progress / (float)progressMax * 1000));

            int length = 0;

            for (int c = 0; c < _frames.Length; c++)
            {
                for (int i = 0; i < 7; i++)
                {
                    Common.Utils.ZeroBuffer(buf);
                    reportID = 0xA5;
                    InitCommand(buf, reportID);
                    // The upper nibble holds the board profile and the lower one the chunk index;
                    // profile 2, chunk 3 gives 0x23.
                    buf[2] = (byte)(BoardProfileID << 4);
                    buf[2] |= (byte)(i);
                    buf[3] = (byte)(c + 1);

                    if (i == 6)
                    {
                        buf[4] = 0x14;
                    }
                    else
                    {
                        buf[4] = 0x3c;
                    }

                    // Takes the bytes left from this chunk's offset, capped at 60. A 380-byte
                    // frame sends 60 bytes for chunks 0 to 5 and 380-360 = 20 for chunk 6,
                    // matching its 0x14 length byte.
                    length = _frames[c].Length - i * 60;
                    if (length > 60)
                        length = 60;

                    Array.Copy(_frames[c], i * 60, buf, 5, length);
                    device.SetOutputReport(reportID, buf);
                    device.GetInputReport(reportID);

                    progress++;
                    Handler(this, (int)((float)progress / (float)progressMax * 1000));
                }
            }

            // Marker 0xAA closes the upload, again with the frame count and no reply read.
            reportID = 0xA4;
            InitCommand(buf, reportID, BoardProfileID, 0);
            buf[4] = 0x02;
            buf[5] = 0xAA;
            buf[6] = (byte)_frames.Length;
            device.SetOutputReport(reportID, buf);

            progress++;
            Handler(this, (int)((float)progress / (float)progressMax * 1000));

            reportID = 0xA0;
            InitCommand(buf, reportID, BoardProfileID, 0);
            buf[4] = 0x17;

            buf[5] = 0x09;

            // Uses byte arithmetic: FrameInterval 0x30 is sent as 0x20, and in an unchecked
            // context 0x05 wraps to 0xF5.
            buf[6] = (byte)FrameInterval;
            buf[6] -= 0x10;
            buf[0xF] = (byte)_frames.Length;

            // Puts the effect code at 0x11 (Fade 4, Explosion 5, SelviTecFlame 6) and the speed at
            // 0x12; any other effect leaves 0x11 as it was.
            if (TriggerEffect != OnboardTriggerEffect.None)
            {
                switch (TriggerEffect)
                {
                    case OnboardTriggerEffect.Fade:
                        buf[0x11] = 0x04;
                        break;
                    case OnboardTriggerEffect.Explosion:
                        buf[0x11] = 0x05;
                        break;
                    case OnboardTriggerEffect.SelviTecFlame:
                        buf[0x11] = 0x06;
                        break;
                }
                buf[0x12] = TriggerSpeed;
                buf[19] = 0x00;

                Common.Color color;
                // Sets the color mode at byte 20: Solid 1 with RGB at 21 to 23, TwoSolid 2 with a
                // second RGB at 24 to 26, Gradiential 3 with no RGB bytes.
                switch (TriggerColor.Type)
                {
                    case Common.ColorType.Solid:
                        buf[20] = 0x01;
                        color = TriggerColor.GetSolidColor();
                        buf[21] = color.R;
                        buf[22] = color.G;
                        buf[23] = color.B;
                        break;
                    case Common.ColorType.Gradiential:
                        buf[20] = 0x03;
                        break;
                    case Common.ColorType.TwoSolid:
                        buf[20] = 0x02;
                        color = TriggerColor.Colors[0].Color;
                        buf[21] = color.R;
                        buf[22] = color.G;
                        buf[23] = color.B;
                        color = TriggerColor.Colors[1].Color;
                        buf[24] = color.R;
                        buf[25] = color.G;
                        buf[26] = color.B;
                        break;
                }

                // Random replaces the mode byte with 4 but keeps any RGB bytes already written.
                if (TriggerColor.IsRandom)
                {
                    buf[20] = 0x04;
                }
            }

            device.SetOutputReport(reportID, buf);
            device.GetInputReport(reportID);

            progress++;
            // Reports 1000, waits one second, then sends 10000 as the last value.
            Handler(this, 1000);
            System.Threading.Thread.Sleep(1000);
            Handler(this, (int)((float)10000));
        }
    }
}
