/*
 * Encodes a Macro into the keyboard's byte format and uploads it for one key in three fixed
 * reports. Execute first builds a byte list: a big-endian play count, then three bytes per item
 * holding a 15-bit delay, a bit-15 flag and a key code. It then fills a header with type, board
 * profile, key number, repeat and macro number. Finally it sends the list in 256-byte slices, one
 * per acknowledged report.
 */
using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Keyboard
{
    public class CMDAlloyEliteSetKeyMacro : CMDAlloyEliteBase
    {
        public int KeyNumber { get; set; }
        public int MacroNumber { get; set; }
        public byte Repeat { get; set; }
        public ushort PlayTimes { get; set; }
        public Macro Macro { get; set; }
        public byte KeyCode { get; set; }

        public CMDAlloyEliteSetKeyMacro()
        {
            Type = AlloyEliteCommandType.SetKeyMacro;
            // Defaults are ProfileID 3 and Repeat 1; PlayTimes starts at 0.
            ProfileID = 3;
            Repeat = 1;
        }

        public override void Execute(SelviTecDevice device)
        {
            // A null Macro sends nothing at all.
            if (Macro == null)
            {
                return;
            }

            List<byte> macroData = new List<byte>();
            macroData.Add((byte)(PlayTimes >> 8));
            macroData.Add((byte)(PlayTimes & 0xFF));

            ushort delta = 0;

            byte keyCode = 0;
            byte mur = 0;
            byte mul = 0;

            for (int i = 0; i < Macro.Items.Count; i++)
            {
                var item = Macro.Items[i];

                // The first item always gets delay 0. Later items use their own Time, or
                // StandardTiming when UseStandardTiming is true.
                delta = 0;
                if (i > 0)
                {
                    delta = (ushort)item.Time;

                    if (true == Macro.UseStandardTiming)
                    {
                        delta = (ushort)Macro.StandardTiming;
                    }

                    // Clamping to 32767 keeps bit 15 free for the flag set below; for example,
                    // 40000 becomes 32767.
                    if (delta > 32767)
                    {
                        delta = 32767;
                    }
                }

                keyCode = 0;
                if (item.Type == Model.MacroType.Keyboard)
                {
                    // Keyboard items always send KeyData as the code; only actions 256 and 260
                    // also set bit 15.
                    if (item.Action == 256 || item.Action == 260)
                    {
                        delta |= 0x8000;
                    }

                    keyCode = item.KeyData;
                }

                // Mouse actions map to fixed codes in pairs: 513/514 give 0xB7, 516/517 give 0xB8,
                // and 519/520 give 0xB9. The lower number of each pair also sets bit 15. Unlisted
                // mouse actions send code 0.
                if (item.Type == Model.MacroType.Mouse)
                {
                    if (item.Action == 514)
                    {
                        keyCode = 0xB7;
                    }

                    if (item.Action == 513)
                    {
                        keyCode = 0xB7;
                        delta |= 0x8000;
                    }

                    if (item.Action == 517)
                    {
                        keyCode = 0xB8;
                    }

                    if (item.Action == 516)
                    {
                        keyCode = 0xB8;
                        delta |= 0x8000;
                    }

                    if (item.Action == 520)
                    {
                        keyCode = 0xB9;
                    }

                    if (item.Action == 519)
                    {
                        keyCode = 0xB9;
                        delta |= 0x8000;
                    }

                    if (item.Action == 523 || item.Action == 524)
                    {
                        // For 523 and 524, the code comes from Data bits 16 and 17. If both are
                        // set, 0xBB wins; if neither is, the code stays 0.
                        if ((item.Data & 0x10000u) == 0x10000u)
                        {
                            keyCode = 0xBA;
                        }

                        if ((item.Data & 0x20000u) == 0x20000u)
                        {
                            keyCode = 0xBB;
                        }

                        if (item.Action == 523)
                        {
                            delta |= 0x8000;
                        }
                    }

                    if (item.Action == 522)
                    {
                        // For 522, the high 16 bits of Data are read as a signed value: above zero
                        // gives 0xC0, and zero or below gives 0xC1. Both set bit 15.
                        if ((short)((item.Data >> 16) & 0xFFFFu) > 0)
                        {
                            keyCode = 0xC0;
                            delta |= 0x8000;
                        }
                        else
                        {
                            keyCode = 0xC1;
                            delta |= 0x8000;
                        }
                    }
                }

                // The delay goes out high byte first; a flagged delay of 50 is 0x8032, sent as
                // 0x80, 0x32, then the key code.
                mur = (byte)((delta >> 8) & 0xFF);
                mul = (byte)(delta & 0xFF);

                macroData.Add(mur);
                macroData.Add(mul);
                macroData.Add(keyCode);
            }

            byte[] buffer = device.CreateBuffer();

            buffer[1] = (byte)this.Type;
            buffer[2] = this.BoardProfileID;
            buffer[3] = (byte)KeyNumber;
            buffer[4] = Repeat;
            buffer[5] = (byte)MacroNumber;

            // The list is split across three reports of at most 256 bytes each, so anything past
            // 768 bytes is not sent. A 100-item macro is 2 + 300 = 302 bytes: 256 go in the first
            // report, 46 in the second, and the third carries only zeros.
            int start = 0;
            int count = macroData.Count;
            if (count > 256)
            {
                count = 256;
            }

            macroData.CopyTo(start, buffer, 8, count);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // Byte 4 held Repeat in the first report but carries 2 here and 3 in the third. The
            // data area is zeroed first so a short slice keeps no bytes from the previous report.
            // The second and third reports are sent even when the list fits in the first.
            buffer[4] = 2;
            for (int i = 8; i < buffer.Length; i++)
            {
                buffer[i] = 0;
            }

            count = macroData.Count;
            if (count > 256)
            {
                start = 256;
                count -= start;
                if (count > 256)
                {
                    count = 256;
                }

                macroData.CopyTo(start, buffer, 8, count);
            }

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            buffer[4] = 3;
            for (int i = 8; i < buffer.Length; i++)
            {
                buffer[i] = 0;
            }

            count = macroData.Count;
            if (count > 512)
            {
                start = 512;
                count -= start;
                if (count > 256)
                {
                    count = 256;
                }

                macroData.CopyTo(start, buffer, 8, count);
            }

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
        }
    }
}
