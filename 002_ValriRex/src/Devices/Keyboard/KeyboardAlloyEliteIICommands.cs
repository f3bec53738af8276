/*
 * Sends command sequences to a keyboard over HID feature reports. Each Execute fills a buffer from
 * device.CreateBuffer and marks it with InitCommand, which puts 0x04 in byte 1 and the command in
 * byte 2. It sends the buffer with SetFeatureReport, usually between RequestAck and WaitAck, then
 * reads a report back and checks that byte 2 repeats the command and byte 4 holds 0x01. Bulk data
 * follows as 64-byte payloads starting at index 1, usually sixteen 4-byte key records per report
 * and nine reports for 144 keys. The ProfileID inherited from the base class shifts most command
 * bytes by 16 per profile.
 */
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Shared helpers for the command classes below: building the header report and checking the
    /// device's reply to it.
    /// </summary>
    public abstract class CMDKBAlloyEliteIIBase : HXCommandBase
    {
        /// <summary>
        /// Blocks the calling thread for timeout milliseconds, then reads one report. Returns true
        /// only when byte 2 equals cmd and byte 4 is 0x01; a null report returns false.
        /// </summary>
        protected bool WaitAckAsync(SelviTecDevice device, byte cmd, int timeout)
        {
            Thread.Sleep(timeout);

            byte[] b = device.GetFeatureReport();

            if (b != null && b[2] == cmd && b[4] == 0x01)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same reply check as WaitAckAsync but with no delay. Every caller here runs it right
        /// after device.WaitAck.
        /// </summary>
        protected bool VerifyCommandAsyc(SelviTecDevice device, byte cmd)
        {
            byte[] b = device.GetFeatureReport();

            if (b != null && b[2] == cmd && b[4] == 0x01)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses a 10 ms delay before reading the reply.
        /// </summary>
        protected bool WaitAckAsync(SelviTecDevice device, byte cmd)
        {
            return WaitAckAsync(device, cmd, 10);
        }

        protected void ZeroBuffer(byte[] buffer)
        {
            Utils.ZeroBuffer(buffer);
        }

        /// <summary>
        /// Zeroes the whole buffer first, so payload bytes from an earlier report in the same
        /// sequence never reach the header report.
        /// </summary>
        protected void InitCommand(byte[] buffer, byte cmd)
        {
            ZeroBuffer(buffer);
            buffer[1] = 0x04;
            buffer[2] = cmd;
        }
    }

    /// <summary>
    /// Reads layout, colour skin and country code from the device's reply to command 0x05.
    /// </summary>
    public class CMDKBAlloyEliteIIGetDeviceInfo : CMDKBAlloyEliteIIBase
    {
        public byte Layout { get; set; }
        public byte CountryCode { get; set; }
        public ColorSkins ColorSkin { get; set; }        

        public CMDKBAlloyEliteIIGetDeviceInfo()
        {
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = 0x04;
            buffer[2] = 0x05;
            // In these commands, byte 9 of the header holds the number of follow-up reports. Here
            // it is one report, read below.
            buffer[9] = 0x01;
                       
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            // If the reply check fails, all three properties keep their earlier values.
            if(!VerifyCommandAsyc(device, buffer[2])) return;            
            buffer = device.GetFeatureReport();
            // Fields come from fixed offsets in the second report: 21 for layout, 24 for skin and
            // 25 for country code. The skin byte is cast to ColorSkins without a range check.
            Layout = buffer[21];
            ColorSkin = (ColorSkins)buffer[24];
            CountryCode = buffer[25];            
        }
    }
 
    public class CMDKBAlloyEliteIIShowLighting : CMDKBAlloyEliteIIBase
    {
        /// <summary>
        /// One RGB triple per key, indexed by key position; only bytes 0 to 2 of each entry are
        /// read.
        /// </summary>
        byte[][] _colors;

        /// <summary>
        /// _colors stays null with this constructor, so Execute returns at once.
        /// </summary>
        public CMDKBAlloyEliteIIShowLighting()
        {
            ProfileID = 0;
        }

        public CMDKBAlloyEliteIIShowLighting(byte[][] rgb)
        {
            _colors = rgb;
        }

        public override void Execute(SelviTecDevice device)
        {
            if (_colors == null) return;

            byte[] buffer = device.CreateBuffer();
            buffer[1] = 0x04;
            buffer[2] = 0xF2;
            // Announces the nine colour reports that follow. This header is sent without the
            // RequestAck/WaitAck pair the other commands use, and its reply is checked at once.
            buffer[9] = 0x09;
            device.SetFeatureReport(buffer);
            if (!VerifyCommandAsyc(device, buffer[2])) return;

            int pos = 0;
            // Report i holds keys i*16 to i*16+15, each as 0x81 followed by R, G and B at 1+j*4.
            // For example, key 37 lands in report 2, slot 5, bytes 21 to 24. Keys past
            // _colors.Length stay zero, but all nine reports are still sent.
            for (int i = 0; i < 9; i++)
            {
                pos = i * 16;
                ZeroBuffer(buffer);
                if(pos<_colors.Length)
                {
                    for (int j = 0; j < 16; j++)
                    {
                        if (pos + j < _colors.Length)
                        {
                            buffer[1 + j * 4 + 0] = 0x81;
                            buffer[1 + j * 4 + 1] = _colors[pos + j][0];
                            buffer[1 + j * 4 + 2] = _colors[pos + j][1];
                            buffer[1 + j * 4 + 3] = _colors[pos + j][2];
                        }
                    }
                }
                device.SetFeatureReport(buffer);                
            }
            // Short pause after the last colour report.
            Thread.Sleep(10);            
        }
    }

    public class CMDKBAlloyEliteIISetProfile : CMDKBAlloyEliteIIBase
    {
        ProfileAlloyEliteII _profile;

        public CMDKBAlloyEliteIISetProfile(ProfileAlloyEliteII profile)
        {
            Skip = false;
            _profile = profile;
            ProfileID = profile.ProfileID;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Command is 39 + Mode*16. For example, Onboard_2 (1) gives 55 (0x37), and
            // CurrentProfile (3) gives 87 (0x57), the byte CMDKBAlloyEliteIIResetProfile also
            // sends.
            byte cmd = (byte)(39 + ((int)_profile.Mode) * 16);
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x01;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd))
            {
                Logger.WriteLine("CMDKBAlloyEliteIISetProfile verification fails.");
                return;
            }

            // The data report carries the 64 bytes from ToBytes at indices 1 to 64. Indices 63 and
            // 64 are then overwritten with 0xAA, 0x55, which costs nothing because ToBytes fills
            // only profile bytes 0, 4, 8 and 12.
            ZeroBuffer(buffer);
            var profileData = _profile.ToBytes();
            Array.Copy(profileData, 0, buffer, 1, 64);
            buffer[63] = 0xAA;
            buffer[64] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // Sends command 0x02 to end the sequence. The result of the final reply check is not
            // used.
            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            VerifyCommandAsyc(device, 2);
        }
    }

    /// <summary>
    /// Sends command 0x22 with byte 9 set to 2, then reads the two follow-up reports.
    /// </summary>
    public class CMDKBAlloyEliteIIGetLEDInfo : CMDKBAlloyEliteIIBase 
    {
        public CMDKBAlloyEliteIIGetLEDInfo()
        {
        }

        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0x22;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x02;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd)) return;

            buffer = device.GetFeatureReport();
            device.GetFeatureReport();

            byte[] bRes = new byte[64];
            Array.Copy(buffer, 1, bRes, 0, bRes.Length);
            
            return;
        }
    }

    public class CMDKBAlloyEliteIIResetProfile : CMDKBAlloyEliteIIBase
    {
        public CMDKBAlloyEliteIIResetProfile()
        {
            
        }

        /// <summary>
        /// Reads the report that answers 0x26 (the GetProfile read command for ProfileID 0), then
        /// writes it back under 0x57 (the SetProfile command for CurrentProfile mode).
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0x26;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x01;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd)) return;

            device.RequestAck();
            // bProfile is the raw report, report-ID byte included. It is resent as it is, except
            // for the 0xAA, 0x55 written at 63 and 64.
            byte[] bProfile = device.GetFeatureReport();
            device.WaitAck();

            cmd = 0x57;
            InitCommand(buffer, cmd);
            buffer[9] = 0x01;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd)) return;

            bProfile[63] = 0xAA;
            bProfile[64] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(bProfile);
            device.WaitAck();
        }
    }

    /// <summary>
    /// Reads one profile into Profile, either the active one or the one chosen by the inherited
    /// ProfileID.
    /// </summary>
    public class CMDKBAlloyEliteIIGetProfile : CMDKBAlloyEliteIIBase
    {
        public bool IsCurrentProfile { get; set; }
        public ProfileAlloyEliteII Profile { get; private set; }
        
        public CMDKBAlloyEliteIIGetProfile()
        {
            Profile = new ProfileAlloyEliteII();
            IsCurrentProfile = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0x0;
            // 0x56 reads the current profile. Otherwise the command is 0x26 + ProfileID*16; for
            // example, ProfileID 2 gives 0x46.
            if (IsCurrentProfile)
            {
                cmd = 0x56;
            }
            else
            {
                cmd = (byte)(0x26 + ProfileID * 16);
            }
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x01;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd)) return;

            // The payload starts at index 1, so bytes 1 to 64 are shifted down to offset 0, where
            // LoadBuffer expects profile byte 0.
            buffer = device.GetFeatureReport();
            byte[] bProfile = new byte[64];
            Array.Copy(buffer, 1, bProfile, 0, bProfile.Length);
            Profile.LoadBuffer(bProfile);

            var cmdLEDInfo = new CMDKBAlloyEliteIIGetLEDInfo();
        }
    }

    /// <summary>
    /// Reads the 144-entry, 4-bytes-per-key table for the profile in ProfileID.
    /// </summary>
    public class CMDKBAlloyEliteIIGetKeyMatrix : CMDKBAlloyEliteIIBase
    {
        public byte[][] Matrix { get; private set; }
        
        public CMDKBAlloyEliteIIGetKeyMatrix()
        {
            Matrix = new byte[144][];
            for (int i = 0; i < Matrix.Length; i++) Matrix[i] = new byte[4];
        }

        public override void Execute(SelviTecDevice device)
        {
            // 0x20 + ProfileID*16, with nine follow-up reports announced in byte 9.
            byte cmd = (byte)(0x20 + ProfileID * 16);
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x09;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd)) return;

            int pos = 0;
            // Nine reads of 16 entries each fill all 144 Matrix slots. Entry j of report i comes
            // from bytes 1+j*4 to 4+j*4.
            for (int i = 0; i < 9; i++)
            {
                buffer = device.GetFeatureReport();
                pos = i * 16;
                for (int j = 0; j < 16; j++)
                {
                    Array.Copy(buffer, 1 + j * 4, Matrix[pos + j], 0, 4);
                }
            }
        }
    }

    /// <summary>
    /// Writes a 144-entry key table for the profile in ProfileID.
    /// </summary>
    public class CMDKBAlloyEliteIISetKeyMatrix : CMDKBAlloyEliteIIBase
    {
        public byte[][] Matrix { get; private set; }

        /// <summary>
        /// keyMatrix must hold at least 144 entries of at least 4 bytes each, because Execute reads
        /// Matrix[0] through Matrix[143].
        /// </summary>
        public CMDKBAlloyEliteIISetKeyMatrix(byte[][] keyMatrix)
        {
            Matrix = keyMatrix;
            Skip = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte cmd = (byte)(0x21 + ProfileID * 16);
            // The announced count of 10 covers the nine data reports plus the trailer-only report
            // sent after them.
            byte keys = 10;
            byte[] buffer = device.CreateBuffer();
            // Command 0x19 opens this sequence and 0x18 closes it. CMDKBAlloyEliteIISetMacro sends
            // the same pair in the opposite order.
            InitCommand(buffer, 0x19);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            InitCommand(buffer, cmd);
            buffer[9] = keys;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd)) return;

            int pos = 0;
            // keys - 1 = 9 data reports. Each packs 16 four-byte entries starting at index 1+j*4.
            for (int i = 0; i < keys - 1; i++)
            {
                pos = i * 16;
                ZeroBuffer(buffer);
                for (int j = 0; j < 16; j++)
                {
                    Array.Copy(Matrix[pos + j], 0, buffer, 1 + j * 4, 4);
                }
                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();
            }

            // A report that is empty except for 0xAA, 0x55 in its last two bytes.
            ZeroBuffer(buffer);
            buffer[buffer.Length - 2] = 0xAA;
            buffer[buffer.Length - 1] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            // Command 0x02 is sent without a reply check; the next report read is discarded before
            // 0x18 is sent.
            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            device.GetFeatureReport();
            InitCommand(buffer, 0x18);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
        }
    }

    /// <summary>
    /// Packs the Macros list into one byte image and streams it to the device in 64-byte reports.
    /// </summary>
    public class CMDKBAlloyEliteIISetMacro : CMDKBAlloyEliteIIBase
    {
        public List<Macro> Macros { get; private set; }

        public CMDKBAlloyEliteIISetMacro()
        {
            Macros = new List<Macro>();
            Skip = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            // The index table has 100 slots of 4 bytes. Slot i holds the byte offset of macro i
            // within the combined data, so the first macro starts at 400, right after the table.
            byte[] macroIndexTable = new byte[400];
            byte[] macroDataInfo = new byte[8];
            byte[] macroData = new byte[4];

            int sleepMS = 0;
            int startPos = 400;
            List<byte> buffers = new List<byte>();
            for (int i = 0; i < Macros.Count; i++)
            {
                // At most 100 macros fit the index table; the rest are ignored.
                if (i == 100) break;

                Utils.ConvertInt2Bytes(startPos, macroIndexTable, i * 4);

                //No more space remaining
                if (400 + startPos + 8 + Macros[i].Items.Count * 4 >= 65536) break;

                // Each macro starts with an 8-byte header whose first bytes hold its item count,
                // followed by 4 bytes per item. For example, a first macro with 3 items fills
                // offsets 400 to 419, and the next macro's offset is 420.
                Utils.ZeroBuffer(macroDataInfo);
                Utils.ConvertInt2Bytes(Macros[i].Items.Count, macroDataInfo, 0);
                startPos += 8 + (Macros[i].Items.Count * 4);
                buffers.AddRange(macroDataInfo);

                foreach (var item in Macros[i].Items)
                {
                    Utils.ZeroBuffer(macroData);
                    // Item layout is delay in bytes 0 to 1, key or button code in byte 2, and
                    // flags in byte 3. The delay is the next item's Time, 0 for the last item, or
                    // StandardTiming for every item when UseStandardTiming is set.
                    sleepMS = 0;
                    int idx = Macros[i].Items.IndexOf(item);
                    if ((idx + 1) < Macros[i].Items.Count)
                    {
                        sleepMS = (int)Macros[i].Items[idx + 1].Time;
                    }

                    if (Macros[i].UseStandardTiming)
                    {
                        sleepMS = Macros[i].StandardTiming;
                    }

                    Utils.ConvertShort2Bytes(sleepMS, macroData, 0);

                    //key/mouse + down/up
                    if (item.Type == MacroType.Keyboard)
                    {
                        // Keyboard flags are 128 for a key down plus 16 and 32 always. So a down
                        // event gives 176 (0xB0) and an up event gives 48 (0x30), with the key
                        // code in byte 2.
                        if (item.Action == KeyboardDefines.WM_KEYDOWN || item.Action == KeyboardDefines.WM_SYSKEYDOWN)
                        {
                            macroData[3] = (byte)(macroData[3] + 128);
                        }
                        //key
                        macroData[3] = (byte)(macroData[3] + 16);
                        //keypress
                        macroData[3] = (byte)(macroData[3] + 32);

                        macroData[2] = (byte)item.Key;
                    }

                    if (item.Type == MacroType.Mouse)
                    {
                        // Mouse buttons are coded 1 for left, 2 for right and 4 for middle. Up
                        // events set the flag to 16; down events set it to 144 (0x90).
                        if (item.Action == MouseDefines.WM_LBUTTONUP)
                        {
                            macroData[3] = (byte)(macroData[3] + 16);
                            macroData[2] = 1;
                        }

                        if (item.Action == MouseDefines.WM_LBUTTONDOWN)
                        {
                            macroData[3] = (byte)(macroData[3] + 128);
                            macroData[3] = (byte)(macroData[3] + 16);
                            macroData[2] = 1;
                        }

                        if (item.Action == MouseDefines.WM_RBUTTONUP)
                        {
                            macroData[3] = (byte)(macroData[3] + 16);
                            macroData[2] = 0x02;
                        }

                        if (item.Action == MouseDefines.WM_RBUTTONDOWN)
                        {
                            macroData[3] = (byte)(macroData[3] + 128);
                            macroData[3] = (byte)(macroData[3] + 16);
                            macroData[2] = 0x02;
                        }

                        if (item.Action == MouseDefines.WM_MBUTTONUP)
                        {
                            macroData[3] = (byte)(macroData[3] + 16);
                            macroData[2] = 0x04;
                        }

                        if (item.Action == MouseDefines.WM_MBUTTONDOWN)
                        {
                            macroData[3] = (byte)(macroData[3] + 128);
                            macroData[3] = (byte)(macroData[3] + 16);
                            macroData[2] = 0x04;
                        }

                        // Extra buttons get code 0x08 or 0x10 from bits 16 and 17 of Data, and the
                        // same 16/144 up/down flags.
                        if (item.Action == (int)MouseDefinesEx.WM_XBUTTONDOWN || item.Action == (int)MouseDefinesEx.WM_XBUTTONUP)
                        {
                            if ((item.Data & 0x00010000) == 0x00010000)
                            {
                                macroData[2] = 0x08;
                            }

                            if ((item.Data & 0x00020000) == 0x00020000)
                            {
                                macroData[2] = 0x10;
                            }

                            macroData[3] = (byte)(macroData[3] + 16);
                            if (item.Action == (int)MouseDefinesEx.WM_XBUTTONDOWN)
                                macroData[3] = (byte)(macroData[3] + 128);
                        }

                        // A wheel event gets flags 160 (0xA0). Byte 2 is 1 when the signed high
                        // word of Data is above zero, otherwise 0xFF.
                        if (item.Action == (int)MouseDefinesEx.WM_MOUSEWHEEL)
                        {
                            macroData[3] = (byte)(macroData[3] + 128);
                            macroData[3] = (byte)(macroData[3] + 32);

                            if ((short)((item.Data >> 16) & 0xffff) > 0)
                            {
                                macroData[2] = 0x01;
                            }
                            else
                            {
                                macroData[2] = 0xFF;
                            }
                        }
                    }

                    buffers.AddRange(macroData);
                }
            }

            //Merge index table + macros data
            byte[] data = new byte[400 + buffers.Count];
            // The index table comes first and the item bytes follow, so the offsets stored in the
            // table are positions in data.
            Array.Copy(macroIndexTable, data, 400);
            for (int i = 0; i < buffers.Count; i++) data[400 + i] = buffers[i];

            //Send to device
            int num = data.Length / 64;
            // Rounds up to whole reports. For example, 460 bytes give 7 full reports plus one
            // partial, so 8.
            if (data.Length % 64 > 0) num++;

            // 0x25 + ProfileID*16; its byte 9 carries the report count as a 16-bit value.
            byte cmd = (byte)(0x25 + ProfileID * 16);
            byte[] buffer = device.CreateBuffer();
            // Command 0x18 goes first; its reply is read and discarded.
            InitCommand(buffer, 0x18);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            device.GetFeatureReport();
            
            InitCommand(buffer, cmd);
            Utils.ConvertShort2Bytes(num, buffer, 9);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd)) return;

            startPos = 0;
            // Each report carries 64 bytes of data at index 1. The last one may be partial, and
            // its remaining bytes stay zero from ZeroBuffer.
            for (int i = 0; i < num; i++)
            {
                startPos = i * 64;
                ZeroBuffer(buffer);
                if ((data.Length - startPos) < 64)
                {
                    Array.Copy(data, startPos, buffer, 1, data.Length - startPos);
                }
                else
                {
                    Array.Copy(data, startPos, buffer, 1, 64);
                }

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();
            }

            // Here the 0x02 command and the 0xAA, 0x55 trailer share one report.
            InitCommand(buffer, 0x02);
            buffer[buffer.Length - 2] = 0xAA;
            buffer[buffer.Length - 1] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            VerifyCommandAsyc(device, 2);

            // Command 0x19 ends the sequence, and its reply is read and discarded.
            InitCommand(buffer, 0x19);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            device.GetFeatureReport();
        }
    }

    /// <summary>
    /// Uploads an animation of colour frames to the profile in ProfileID, then its timing and
    /// trigger-effect settings, reporting progress through Handler.
    /// </summary>
    public class CMDKBAlloyEliteIISync : CMDKBAlloyEliteIIBase
    {
        /// <summary>
        /// Indexed as _frames[frame][key][channel], with channels 0 to 2 read as R, G and B.
        /// </summary>
        byte[][][] _frames;

        public int FrameInterval { get; set; }
        public Guid ID { get;set; }
        
        public OnboardTriggerEffect TriggerEffect { get; set; }
        public byte TriggerSpeed { get; set; }
        public ColorItem TriggerColor { get; set; }

        public CMDKBAlloyEliteIISync(byte[][][] frames)        
        {   
            Skip = true;
            ResetLighting = true;
            _frames = frames;
        }

        public override void Execute(SelviTecDevice device)
        {
            Handler(this, 0);

            int curStep = 0;
            // Progress is curStep/total scaled to 0 to 1000. Steps actually counted are 1 +
            // frames*9 + 5, so with 2 frames total is 27 and the last computed value is 24/27*1000
            // = 888, before the explicit 1000 at the end.
            int total = _frames.Length * 9 + 9;

            byte cmd = (byte)(0x53 + ProfileID * 16);
            Handler(this, 0);            
            // Nine reports per frame. For example, 10 frames announce 90 reports as a 16-bit count
            // at byte 9.
            int length = _frames.Length * 9;

            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            Utils.ConvertShort2Bytes(length, buffer, 9);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommandAsyc(device, cmd)) return;

            curStep++;
            Handler(this, (int)(((float)curStep / total) * 1000));

            int pos = 0;
            // Frame reports use the same 16-key layout as CMDKBAlloyEliteIIShowLighting, but with
            // 0x80 as the per-key marker instead of 0x81.
            for (int i = 0; i < _frames.Length; i++)
            {
                for (int j = 0; j < 9; j++)
                {
                    pos = 0;
                    ZeroBuffer(buffer);
                    pos = j * 16;
                    for (int k = 0; k < 16; k++)
                    {
                        if (pos + k < _frames[i].Length)
                        {
                            buffer[1 + k * 4 + 0] = 0x80;
                            buffer[1 + k * 4 + 1] = _frames[i][pos + k][0];
                            buffer[1 + k * 4 + 2] = _frames[i][pos + k][1];
                            buffer[1 + k * 4 + 3] = _frames[i][pos + k][2];
                        }
                    }
                    device.RequestAck();
                    device.SetFeatureReport(buffer);
                    device.WaitAck();

                    curStep++;
                    Handler(this, (int)(((float)curStep / total) * 1000));
                }
            }

            //Exit the effect mode
            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            VerifyCommandAsyc(device, 2);

            curStep++;
            Handler(this, (int)(((float)curStep / total) * 1000));

            // 0x23 + ProfileID*16 with byte 9 set to 2 announces the two settings reports that
            // follow: the timing report and the trigger report.
            cmd = (byte)(0x23 + ProfileID * 16);
            InitCommand(buffer, cmd);
            buffer[9] = 0x02;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            VerifyCommandAsyc(device, cmd);

            curStep++;
            Handler(this, (int)(((float)curStep / total) * 1000));

            ZeroBuffer(buffer);
            buffer[1] = 0x08;
            // The frame interval goes in byte 60 and the frame count in byte 62, both truncated to
            // one byte, so counts above 255 wrap.
            buffer[0x3C] = (byte)FrameInterval;
            buffer[62] = (byte)_frames.Length;
            buffer[63] = 0xAA;
            buffer[64] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            curStep++;
            Handler(this, (int)(((float)curStep / total) * 1000));

            ZeroBuffer(buffer);
            buffer[63] = 0xAA;
            buffer[64] = 0x55;
            // Effect codes 4, 5 and 6 go in byte 1. With TriggerEffect None the report holds only
            // the trailer.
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
            
            // TriggerColor must be set whenever an effect is chosen. Solid writes the same colour
            // to bytes 2 to 4 and 6 to 8; TwoSolid writes Colors[0] and Colors[1] there.
            if (TriggerEffect != OnboardTriggerEffect.None)
            {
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
                        buffer[58] = 0x01;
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

                // Random colours set byte 58 to 0x01, the same flag used for the gradient type.
                if (TriggerColor.IsRandom)
                {
                    buffer[58] = 0x01;
                }

                buffer[60] = TriggerSpeed;
                
            }

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            curStep++;
            Handler(this, (int)(((float)curStep / total) * 1000));

            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            VerifyCommandAsyc(device, 2);

            curStep++;
            Handler(this, (int)(((float)curStep / total) * 1000));

            Handler(this, 1000);
            Thread.Sleep(1000);
            Handler(this, 10000);
        }
    }

    /// <summary>
    /// Restores the settings for profile 0 using the same 0x23 command and two-report layout that
    /// CMDKBAlloyEliteIISync uses.
    /// </summary>
    public class CMDKBAlloyEliteIIResetToDefault : CMDKBAlloyEliteIIBase
    {        
        public CMDKBAlloyEliteIIResetToDefault()
        {
            
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            byte cmd = 0x23;
            InitCommand(buffer, cmd);
            buffer[9] = 0x02;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            // The result of the reply check is not used; both settings reports are sent in any
            // case.
            VerifyCommandAsyc(device, cmd);

            ZeroBuffer(buffer);
            // Byte 1 = 0x03 with bytes 57, 59 and 60 set, and the 0xAA, 0x55 trailer.
            buffer[1] = 0x03;
            buffer[57] = 0x01;
            buffer[59] = 0xFF;
            buffer[60] = 0x10;
            buffer[63] = 0xAA;
            buffer[64] = 0x55;            
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            ZeroBuffer(buffer);
            // A trigger report holding only the trailer, so no trigger effect is set.
            buffer[63] = 0xAA;
            buffer[64] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
        }
    } 
}
