/*
 * Serialises Macros into one blob and uploads it to profile ProfileID. The blob is a 400-byte
 * table of up to 100 four-byte record offsets, followed by one record per macro. Each record is an
 * 8-byte header carrying the event count, then 4 bytes per event holding timing, action parameter
 * and flags. The upload runs command 0x18, then 0x25 + ProfileID * 0x10 with the chunk count, the
 * blob in 64-byte reports, a 0xAA 0x55 trailer report, command 0x19, and a closing 0x02 that also
 * carries the trailer.
 */
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65SetMacro : CMDKBAlloyOrigins65Base
    {
        public List<Macro> Macros { get; private set; }

        public CMDKBAlloyOrigins65SetMacro()
        {
            Macros = new List<Macro>();
            Skip = true;
        }

        //BIG ENDIAN, 00 E8 00 00=array item
        public override void Execute(SelviTecDevice device)
        {
            var arrayItems = new byte[400];
            //64bit size (Big Endian)
            var arrayItemSize = new byte[(64 / 8) * 1];
            //32bit (Big Endian)=macro events items, 8bit=event type, 8bit=action-param, 16bit=timing
            var arrayItemMacroItems = new byte[4];
            //timing in ms WORD (2 byte)
            int time = 0;

            List<byte> items = new List<byte>();

            // Offsets are measured from the start of the blob, so the first record begins right
            // after the 400-byte table.
            int pos = 400;
            for (int ii = 0; ii < Macros.Count; ii++)
            {
                // The table has room for 100 offsets; any further macros are dropped.
                if (ii == 100) break;
                Utils.ConvertInt2Bytes(pos, arrayItems, ii * 4);
                // Stops before a record whose end would pass 65535; a first macro of 10 events
                // checks 400 + 400 + 8 + 40 = 848.
                if (400 + pos + 8 + (Macros[ii].Items.Count * 4) > ushort.MaxValue) break;

                //Item LENGTH
                Utils.ZeroBuffer(arrayItemSize);
                Utils.ConvertInt2Bytes(Macros[ii].Items.Count, arrayItemSize, 0);
                // Three events advance pos from 400 to 420.
                pos += 8 + (Macros[ii].Items.Count * 4);

                items.AddRange(arrayItemSize);
                foreach (var item in Macros[ii].Items)
                {
                    Utils.ZeroBuffer(arrayItemMacroItems);
                    time = 0;
                    var index = Macros[ii].Items.IndexOf(item);
                    // Each event stores the delay before the following event, and the last event
                    // gets 0. IndexOf returns the first equal item, so repeated equal events share
                    // the delay of that first position.
                    if (index + 1 < Macros[ii].Items.Count) time = (int)Macros[ii].Items[index + 1].Time;
                    // Fixed timing replaces every event's delay, the last one included.
                    if (Macros[ii].UseStandardTiming) time = Macros[ii].StandardTiming;
                    //timing
                    Utils.ConvertShort2Bytes(time, arrayItemMacroItems, 0);
                    //event type
                    if (item.Type == MacroType.Keyboard)
                    {
                        if (item.Action == 0x100 || item.Action == 0x104)
                            arrayItemMacroItems[3] |= 0x80;
                        // Keyboard events set flags 0x10 and 0x20 in byte 3, plus 0x80 for actions
                        // 0x100 and 0x104, which gives 0xB0 or 0x30.
                        arrayItemMacroItems[3] |= 0x10;
                        arrayItemMacroItems[3] |= 0x20;
                        //action-param
                        arrayItemMacroItems[2] = (byte)item.Key;
                    }

                    // Events of other types, and mouse actions not matched below, keep only their
                    // timing, with zero parameter and flags.
                    if (item.Type == MacroType.Mouse)
                    {
                        //LBUTTONDOWN
                        if (item.Action == 0x202)
                        {
                            arrayItemMacroItems[3] |= 0x10;
                            arrayItemMacroItems[2] = 0x01;
                        }
                        //LBUTTONUP
                        if (item.Action == 0x201)
                        {
                            // The actions labelled as button-up get 0x80 on top of 0x10 in byte 3,
                            // while byte 2 names the button as 0x01, 0x02 or 0x04.
                            arrayItemMacroItems[3] |= 0x80;
                            arrayItemMacroItems[3] |= 0x10;
                            arrayItemMacroItems[2] = 0x01;
                        }
                        //RBUTTONDOWN
                        if (item.Action == 0x205)
                        {
                            arrayItemMacroItems[3] |= 0x10;
                            arrayItemMacroItems[2] = 0x02;
                        }
                        //RBUTTONUP
                        if (item.Action == 0x204)
                        {
                            arrayItemMacroItems[3] |= 0x80;
                            arrayItemMacroItems[3] |= 0x10;
                            arrayItemMacroItems[2] = 0x02;
                        }
                        //MBUTTONDOWN
                        if (item.Action == 0x208)
                        {
                            arrayItemMacroItems[3] |= 0x10;
                            arrayItemMacroItems[2] = 0x04;
                        }
                        //MBUTTONUP
                        if (item.Action == 0x207)
                        {
                            arrayItemMacroItems[3] |= 0x80;
                            arrayItemMacroItems[3] |= 0x10;
                            arrayItemMacroItems[2] = 0x04;
                        }
                        //SCROLL
                        if (item.Action == 0x20B || item.Action == 0x20C)
                        {
                            //UP
                            if ((item.Data & 0x10000) == 0x10000) arrayItemMacroItems[2] = 0x08;
                            //DOWN
                            if ((item.Data & 0x20000) == 0x20000) arrayItemMacroItems[2] = 0x10;
                            // Byte 2 is 0x10 when both Data bits are set, since the second check
                            // runs last, and stays 0 when neither is set.
                            arrayItemMacroItems[3] |= 0x10;
                            if (item.Action == 0x20B) arrayItemMacroItems[3] |= 0x80;
                        }
                        //MOUSEWHEEL
                        if (item.Action == 0x20A)
                        {
                            arrayItemMacroItems[3] |= 0x80;
                            arrayItemMacroItems[3] |= 0x20;
                            // The wheel delta is the high 16 bits of Data read as signed.
                            // 0x00780000 gives 120 and byte 2 becomes 0x01; 0xFF880000 gives -120
                            // and byte 2 becomes 0xFF. A delta of 0 also gives 0xFF.
                            if ((short)((item.Data >> 16) & 0xffff) > 0)
                            {
                                arrayItemMacroItems[2] = 0x01;
                            }
                            else
                            {
                                arrayItemMacroItems[2] = 0xFF;
                            }
                        }
                    }
                    items.AddRange(arrayItemMacroItems);
                }
            }

            var content = new byte[400 + items.Count];
            System.Array.Copy(arrayItems, content, 400);
            for (int ii = 0; ii < items.Count; ii++)
            {
                content[ii + 400] = items[ii];
            }

            // Rounds up to whole 64-byte reports: a 428-byte blob gives 6 full reports plus one
            // for the remaining 44 bytes, 7 in total.
            var result = content.Length / 0x40;
            if ((content.Length % 0x40) > 0) result++;

            var cmd = (byte)(0x25 + ProfileID * 0x10);

            var buffer = device.CreateBuffer();
            InitCommand(buffer, 0x18);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, 0x18)) return;

            InitCommand(buffer, cmd);
            // Announces one report more than the number of data chunks, counting the trailer
            // report sent after them.
            Utils.ConvertShort2Bytes(result + 1, buffer, 9);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, cmd)) return;

            pos = 0;
            for (int ii = 0; ii < result; ii++)
            {
                pos = ii * 0x40;

                ZeroBuffer(buffer);
                // The final partial chunk copies only its remaining bytes; ZeroBuffer has already
                // left the rest of the report zero.
                if (content.Length - pos < 64)
                {
                    System.Array.Copy(content, pos, buffer, 1, content.Length - pos);
                }
                else
                {
                    System.Array.Copy(content, pos, buffer, 1, 64);
                }

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();
            }

            // Utils.ZeroBuffer leaves byte 0 at 0 here rather than 0x07.
            Utils.ZeroBuffer(buffer);
            buffer[buffer.Length - 2] = 0xAA;
            buffer[buffer.Length - 1] = 0x55;
            device.SetFeatureReport(buffer);

            InitCommand(buffer, 0x19);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, 0x19)) return;

            InitCommand(buffer, 0x02);
            buffer[buffer.Length - 2] = 0xAA;
            buffer[buffer.Length - 1] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            VerifyCommand(device, 0x02);
        }
    }
}
