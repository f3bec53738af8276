/*
 * Packs macros into one image and uploads it in 64-byte packets. The image starts with a 400-byte
 * table of 4-byte offsets, one per macro slot, so at most 100 macros fit. Every macro then takes
 * an 8-byte header holding its item count, followed by 4 bytes per item. The image is announced
 * with command 0x25 + ProfileID*0x10 and its packet count. It is then sent packet by packet and
 * closed with command 0x02 carrying the 0xaa 0x55 trailer.
 */
using System;
using System.Collections.Generic;

using ValriRex.Model;
using ValriRex.Common;


namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60SetMacro : CMDKBAlloyOrigins60Base
    {
        public List<Macro> Macros { get; private set; }

        public CMDKBAlloyOrigins60SetMacro():base()
        {
            this.Macros = new List<Macro>();
            this.Skip = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            // The offset table; entries for unused slots stay zero.
            byte[] buffer = new byte[400];

            byte[] listBuffer = new byte[8];

            byte[] itemBuffer = new byte[4];

            int time = 0;

            List<byte> Macrobuffer = new List<byte>();

            // Where the next macro begins, counted from the start of the image, so the first macro
            // starts right after the table.
            int offset = 400;


            for (int m = 0; m < Macros.Count; m++)
            {
                if (m == 100)
                    break;

                Utils.ConvertInt2Bytes(offset, buffer, m * 0x04);

                // Macros stop being added once this sum reaches 0x10000; the macro that fails the
                // test and all after it are left out of the image.
                if (400 + offset + 8 + Macros[m].Items.Count * 4 >= 0x10000)
                    break;

                Utils.ZeroBuffer(listBuffer);

                Utils.ConvertShort2Bytes(Macros[m].Items.Count, listBuffer, 0);

                // Example: a macro of 3 items at offset 400 takes 8 + 12 = 20 bytes, so the next
                // macro starts at 420.
                offset += 8 + Macros[m].Items.Count * 4;

                Macrobuffer.AddRange(listBuffer);

                foreach (MacroItem mitem in Macros[m].Items)
                {
                    Utils.ZeroBuffer(itemBuffer);

                    time = 0;

                    // Each item's 2-byte time is taken from the Time of the item after it, so it
                    // holds the wait that follows this item; the last item gets 0.
                    int n = Macros[m].Items.IndexOf(mitem);

                    if (n + 1 < Macros[m].Items.Count)
                        time = (int)Macros[m].Items[n + 1].Time;

                    // UseStandardTiming replaces every item's time in this macro with
                    // StandardTiming.
                    if (Macros[m].UseStandardTiming)
                        time = Macros[m].StandardTiming;

                    Utils.ConvertShort2Bytes(time, itemBuffer, 0);

                    // Byte 2 holds the key or button code and byte 3 the flags. 0x80 is set for
                    // key down, button down and wheel events, never for releases.
                    if (mitem.Type == MacroType.Keyboard)
                    {
                        if (mitem.Action == 0x0100 || mitem.Action == 0x0104) // WM_KEYDOWN, WM_SYSKEYDOWN
                            itemBuffer[3] |= 0x80;

                        itemBuffer[3] |= 0x10;
                        itemBuffer[3] |= 0x20;

                        // Only the low 8 bits of Key are stored.
                        itemBuffer[2] = (byte)mitem.Key;
                    }

                    // Button codes are 0x01 left, 0x02 right, 0x04 middle, and 0x08 and 0x10 for
                    // the two extra buttons; button items carry 0x10 in byte 3. A mouse action not
                    // matched below leaves bytes 2 and 3 zero, so only its time is sent.
                    if (mitem.Type == MacroType.Mouse)
                    {
                        // Left button
                        if (mitem.Action == 0x0202) // WM_LBUTTONUP
                        {
                            itemBuffer[3] |= 0x10;
                            itemBuffer[2] = 0x01;
                        }

                        if (mitem.Action == 0x0201) // WM_LBUTTONDOWN
                        {
                            itemBuffer[3] |= 0x80;
                            itemBuffer[3] |= 0x10;
                            itemBuffer[2] = 0x01;
                        }


                        // Right button
                        if (mitem.Action == 0x0205) // WM_RBUTTONUP
                        {
                            itemBuffer[3] |= 0x10;
                            itemBuffer[2] = 0x02;
                        }

                        if (mitem.Action == 0x0204) // WM_RBUTTONDOWN
                        {
                            itemBuffer[3] |= 0x80;
                            itemBuffer[3] |= 0x10;
                            itemBuffer[2] = 0x02;
                        }


                        // Middle button
                        if (mitem.Action == 0x0208) // WM_MBUTTONUP
                        {
                            itemBuffer[3] |= 0x10;
                            itemBuffer[2] = 0x04;
                        }

                        if (mitem.Action == 0x0207) // WM_MBUTTONDOWN
                        {
                            itemBuffer[3] |= 0x80;
                            itemBuffer[3] |= 0x10;
                            itemBuffer[2] = 0x04;
                        }

                        if ((mitem.Action == 0x020B) || (mitem.Action == 0x020C)) // WM_XBUTTONDOWN, WM_XBUTTONUP
                        {
                            // Data bit 0x010000 or 0x020000 picks the extra button. If both are
                            // set, 0x10 is kept because it is written last; if neither is set,
                            // byte 2 stays 0.
                            if ((mitem.Data & 0x010000) == 0x010000)
                                itemBuffer[2] = 0x08;

                            if ((mitem.Data & 0x020000) == 0x020000)
                                itemBuffer[2] = 0x10;

                            itemBuffer[3] |= 0x10;

                            if (mitem.Action == 0x020B) // WM_XBUTTONDOWN
                                itemBuffer[3] |= 0x80;
                        }


                        if (mitem.Action == 0x020A) // WM_MOUSEWHEEL
                        {
                            itemBuffer[3] |= 0x80;
                            itemBuffer[3] |= 0x20;

                            // The high word of Data is read as a signed 16-bit delta. A positive
                            // value stores 0x01; zero or negative stores 0xff.
                            if (((short)((mitem.Data >> 16) & 0xffff)) > 0)
                                itemBuffer[2] = 0x01;
                            else
                                itemBuffer[2] = 0xff;
                        }
                    }

                    Macrobuffer.AddRange(itemBuffer);
                }
            }

            byte[] fullBuffer = new byte[400 + Macrobuffer.Count];

            Array.Copy(buffer, fullBuffer, 400);

            for (int i = 0; i < Macrobuffer.Count; i++)
                fullBuffer[i + 400] = Macrobuffer[i];

            // Ceiling division: a 420-byte image is 6 full packets plus 36 bytes, so 7 packets,
            // with the last one zero-padded.
            int packets = (int)(fullBuffer.Length / 64);

            if (fullBuffer.Length % 64 > 0)
                packets++;

            byte profile = (byte)(0x25 + ((int)this.ProfileID) * 0x10);

            byte[] ubuffer = device.CreateBuffer();

            InitCommand(ubuffer, profile);

            // Written as a short at byte 9 because a large image needs more than 255 packets;
            // 0x10000 bytes would need 1024.
            Utils.ConvertShort2Bytes(packets, ubuffer, 9);

            device.RequestAck();
            device.SetFeatureReport(ubuffer);
            device.WaitAck();

            // A failed check stops before any image data is sent.
            if (!VerifyCommand(device, profile))
                return;

            offset = 0;

            for (int i = 0; i < packets; i++)
            {
                offset = i * 64;

                ZeroBuffer(ubuffer);


                // The payload always sits at ubuffer[1..64], so ubuffer must hold at least 65
                // bytes.
                if (fullBuffer.Length - offset < 64)
                    Array.Copy(fullBuffer, offset, ubuffer, 1, fullBuffer.Length - offset);
                else
                    Array.Copy(fullBuffer, offset, ubuffer, 1, 64);


                device.RequestAck();
                device.SetFeatureReport(ubuffer);
                device.WaitAck();
            }

            // InitCommand zeroes the buffer again, so the trailer is the closing command's only
            // extra content.
            InitCommand(ubuffer, 2);

            ubuffer[ubuffer.Length - 2] = 0xAA;
            ubuffer[ubuffer.Length - 1] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(ubuffer);
            device.WaitAck();

            if (!VerifyCommand(device, 2))
                return;
            
        }
    }
}
