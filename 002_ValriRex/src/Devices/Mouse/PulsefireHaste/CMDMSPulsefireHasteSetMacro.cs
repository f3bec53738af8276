/*
 * Serializes a list of macros into one binary blob and streams it to the mouse in 64-byte reports.
 * The blob starts with a 400-byte table of four-byte offsets, one slot per macro up to 100. Each
 * macro then gets an 8-byte header holding its item count, followed by a 4-byte record per item. A
 * header report gives the packet count and must be verified before any packet is sent, and a final
 * command 2 report with a two-byte trailer closes the transfer.
 */
using ValriRex.Common;
using ValriRex.Model;
using System;
using System.Collections.Generic;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public class CMDMSPulsefireHasteSetMacro : CMDMSPulsefireHasteBase
    {
        public List<ValriRex.Model.Macro> Macros { get; private set; }

        public CMDMSPulsefireHasteSetMacro()
        {
            this.Macros = new List<ValriRex.Model.Macro>();
            this.Skip = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Offset table: macro i's offset goes at byte i*4, so 100 slots fill the 400 bytes and
            // any further macros are ignored.
            byte[] numArray1 = new byte[400];
            byte[] numArray2 = new byte[8];
            byte[] numArray3 = new byte[4];
            int num1 = 0;
            List<byte> list = new List<byte>();
            // Offsets count from the start of the blob, so the first macro begins right after the
            // table at 400. Example: a first macro with 3 items sits at 400 and the next one at
            // 400 + 8 + 3*4 = 420.
            int num2 = 400;
            for (int index1 = 0; index1 < this.Macros.Count; ++index1)
            {
                if (index1 == 100)
                    break;
                Utils.ConvertInt2Bytes(num2, numArray1, index1 * 4);
                // Stops at the first macro for which 400 plus its offset plus its own size reaches
                // 65536; no macro from there on is serialized.
                if (400 + num2 + 8 + this.Macros[index1].Items.Count * 4 >= 65536)
                    break;
                Utils.ZeroBuffer(numArray2);
                Utils.ConvertInt2Bytes(this.Macros[index1].Items.Count, numArray2, 0);
                num2 = num2 + 8 + this.Macros[index1].Items.Count * 4;
                list.AddRange((IEnumerable<byte>) numArray2);
                foreach (MacroItem item in this.Macros[index1].Items)
                {
                    Utils.ZeroBuffer(numArray3);
                    // Item record layout: bytes 0-1 hold the delay, byte 2 a key or button code
                    // and byte 3 flag bits. The delay is the Time of the following item (found
                    // through IndexOf), 0 for the last item, unless UseStandardTiming replaces it
                    // for every item.
                    num1 = 0;
                    int index2 = this.Macros[index1].Items.IndexOf(item);
                    if (index2 + 1 < this.Macros[index1].Items.Count)
                        num1 = (int) this.Macros[index1].Items[index2 + 1].Time;
                    if (this.Macros[index1].UseStandardTiming)
                        num1 = this.Macros[index1].StandardTiming;
                    Utils.ConvertShort2Bytes(num1, numArray3, 0);
                    // Keyboard records always carry flags 16 and 32; actions 256 and 260 also add
                    // 128, and byte 2 holds the low byte of Key.
                    if (item.Type == MacroType.Keyboard)
                    {
                        if (item.Action == 256 || item.Action == 260)
                            numArray3[3] |= (byte) 128;
                        numArray3[3] |= (byte) 16;
                        numArray3[3] |= (byte) 32;
                        numArray3[2] = (byte) item.Key;
                    }
                    // Mouse actions come in pairs: 513/514 give code 1, 516/517 code 2 and 519/520
                    // code 4, and the lower action of each pair also sets flag 128. Mouse actions
                    // not handled below keep only the delay, with byte 3 left at 0.
                    if (item.Type == MacroType.Mouse)
                    {
                        if (item.Action == 514)
                        {
                            numArray3[3] |= (byte) 16;
                            numArray3[2] = (byte) 1;
                        }
                        if (item.Action == 513)
                        {
                            numArray3[3] |= (byte) 128;
                            numArray3[3] |= (byte) 16;
                            numArray3[2] = (byte) 1;
                        }
                        if (item.Action == 517)
                        {
                            numArray3[3] |= (byte) 16;
                            numArray3[2] = (byte) 2;
                        }
                        if (item.Action == 516)
                        {
                            numArray3[3] |= (byte) 128;
                            numArray3[3] |= (byte) 16;
                            numArray3[2] = (byte) 2;
                        }
                        if (item.Action == 520)
                        {
                            numArray3[3] |= (byte) 16;
                            numArray3[2] = (byte) 4;
                        }
                        if (item.Action == 519)
                        {
                            numArray3[3] |= (byte) 128;
                            numArray3[3] |= (byte) 16;
                            numArray3[2] = (byte) 4;
                        }
                        // Actions 523 and 524 take code 8 from Data bit 16 or code 16 from bit 17.
                        // Bit 17 wins when both are set, and 523 also adds flag 128.
                        if (item.Action == 523 || item.Action == 524)
                        {
                            if (((int) item.Data & 65536) == 65536)
                                numArray3[2] = (byte) 8;
                            if (((int) item.Data & 131072) == 131072)
                                numArray3[2] = (byte) 16;
                            numArray3[3] |= (byte) 16;
                            if (item.Action == 523)
                                numArray3[3] |= (byte) 128;
                        }
                        // Action 522 sets only flag 32 and reads the sign of Data's high 16 bits:
                        // 120 (0x0078) gives 1, while -120 (0xFF88) or 0 gives 255.
                        if (item.Action == 522)
                        {
                            numArray3[3] |= (byte) 32;
                            if ((int) (short) ((int) item.Data >> 16 & (int) ushort.MaxValue) > 0)
                                numArray3[2] = (byte) 1;
                            else
                                numArray3[2] = byte.MaxValue;
                        }
                    }
                    list.AddRange((IEnumerable<byte>) numArray3);
                }
            }
            // The blob always holds the full 400-byte table, even when there are fewer than 100
            // macros.
            byte[] numArray4 = new byte[400 + list.Count];
            Array.Copy((Array) numArray1, (Array) numArray4, 400);
            for (int index = 0; index < list.Count; ++index)
                numArray4[index + 400] = list[index];
            // Rounds up: one macro of 3 items makes 420 bytes, which is 6 full packets plus one of
            // 36 bytes, so 7 packets.
            int num3 = numArray4.Length / 64;
            if (numArray4.Length % 64 > 0)
                ++num3;
            byte num4 = this.IsApMode ? (byte) 101 : (byte) 37;
            byte[] buffer = device.CreateBuffer();
            this.InitCommand(buffer, num4);
            // The packet count goes to the device in bytes 9 and 10 and also bounds the send loop
            // below.
            Utils.ConvertShort2Bytes(num3, buffer, 9);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!this.VerifyCommandAsyc(device, num4))
                return;
            num2 = 0;
            for (int index = 0; index < num3; ++index)
            {
                num2 = index * 64;
                this.ZeroBuffer(buffer);
                // Each chunk lands at byte 1 of the report; a short final chunk leaves the rest of
                // the report as ZeroBuffer left it.
                if (numArray4.Length - num2 < 64)
                {
                    Array.Copy((Array) numArray4, num2, (Array) buffer, 1, numArray4.Length - num2);
                }
                else
                {
                    Array.Copy((Array) numArray4, num2, (Array) buffer, 1, 64);
                }
                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();
            }
            // Ends the transfer; the result of this last verification is not used.
            this.InitCommand(buffer, (byte) 2);
            buffer[buffer.Length - 2] = (byte) 170;
            buffer[buffer.Length - 1] = (byte) 85;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            this.VerifyCommandAsyc(device, (byte) 2);
        }
    }
}
