/*
 * Uploads a sequence of lighting frames to the keyboard, then tags it with a GUID and a frame
 * count. colors[i][j] is frame i, channel j, and each one is sent as 144 bytes in its own
 * acknowledged report. After the frames come an ID report in block 0xE, index 6, and a closing
 * report giving the frame count and FrameInterval.
 */
using System;
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard
{
    public class CMDKBAlloyEliteSyncProfile : CMDAlloyEliteBase
    {
        private byte[][][] colors;

        public byte FrameInterval { get; set; }
        public Guid ID { get; internal set; }

        public CMDKBAlloyEliteSyncProfile(byte[][][] rgb)
        {
            this.colors = rgb;
        }

        public override void Execute(SelviTecDevice device)
        {
            if (colors == null)
            {
                return;
            }

            int start = 0;
            bool saved = false;
            int savedProfile = 0xE;
            int mul7 = 0;
            int mod7 = 0;

            for (int i = 0; i < colors.Length; i++)
            {
                // Each frame index is split into block i / 7 and slot i % 7; frame 15 goes to
                // block 2, slot 1. Each channel array must hold at least 144 bytes.
                mul7 = i / 7;
                mod7 = i % 7;

                for (int j = 0; j < colors[i].Length; j++)
                {
                    byte[] buffer = device.CreateBuffer();
                    buffer[0] = (byte)7;
                    buffer[1] = (byte)0x18;
                    buffer[2] = this.BoardProfileID;
                    buffer[3] = (byte)(j + 1);
                    buffer[4] = (byte)mul7;
                    buffer[5] = (byte)mod7;
                    Array.Copy(colors[i][j], start, buffer, 8, 144);

                    device.RequestAck();
                    device.SetFeatureReport(buffer);
                    device.WaitAck();

                    // saved becomes true only when a frame with at least one channel reaches block
                    // 14, which needs more than 98 frames. Otherwise an empty report to block 14,
                    // slot 0 is sent first.
                    if (mul7 == savedProfile)
                    {
                        saved = true;
                    }
                }
            }

            byte[] buff2 = device.CreateBuffer();
            if (saved == false)
            {
                buff2[0] = (byte)7;
                buff2[1] = (byte)0x18;
                buff2[2] = this.BoardProfileID;
                buff2[3] = 1;
                buff2[4] = (byte)savedProfile;
                buff2[5] = 0;

                device.RequestAck();
                device.SetFeatureReport(buff2);
                device.WaitAck();
            }

            Utils.ZeroBuffer(buff2);

            buff2[0] = 7;
            buff2[1] = 0x18;
            buff2[2] = this.BoardProfileID;
            buff2[3] = 1;
            buff2[4] = (byte)savedProfile;
            buff2[5] = 6;
            // The GUID is copied in ToByteArray order, which is the order new Guid(byte[]) reads
            // it back in.
            Array.Copy(ID.ToByteArray(), 0, buff2, 8, 16);

            device.RequestAck();
            device.SetFeatureReport(buff2);
            device.WaitAck();

            Utils.ZeroBuffer(buff2);

            buff2[0] = 7;
            buff2[1] = 0x19;
            buff2[2] = this.BoardProfileID;
            // The frame count is cast to a byte, so it holds counts only up to 255.
            buff2[3] = (byte)colors.Length;
            buff2[4] = FrameInterval;

            device.RequestAck();
            device.SetFeatureReport(buff2);
            device.WaitAck();
        }
    }
}
