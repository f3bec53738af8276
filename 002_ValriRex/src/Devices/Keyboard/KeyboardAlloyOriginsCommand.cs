/*
 * Builds and sends feature-report commands for a keyboard: reading device info and profiles,
 * writing profiles, key matrices and macros, and streaming live or stored lighting frames. Every
 * command derives from CMDKBAlloyOriginsBase. Its InitCommand puts 4 in byte 1 and the command
 * code in byte 2 of a zeroed buffer, and its VerifyCommand reads the next feature report and
 * accepts it only if byte 2 echoes the code and byte 4 is 1. Write commands follow one order: a
 * header naming the command and packet count, a check, the data packets, then a closing 0x02
 * command. Profile-scoped codes add ProfileID times 0x10 to a base code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Devices.Keyboard;
using ValriRex.Model;

namespace ValriRex.Devices.Keyboard
{
    #region ProfileAlloyOrigins

    /// <summary>
    /// Holds one profile's settings and maps them to and from the 64-byte block the device
    /// exchanges: ID at byte 0, game mode at 4, a key-disable bit mask at 8 and brightness at 12.
    /// </summary>
    public class ProfileAlloyOrigins
    {
        public byte ProfileID { get; set; }

        public bool GameMode { get; set; }

        public bool DisableAltTab { get; set; }

        public bool DisableAltF4 { get; set; }

        public bool DisableShiftTab { get; set; }

        public bool DisableCtrlEsc { get; set; }

        public byte Brightness { get; set; }

        /// <summary>
        /// Expects at least 13 bytes. Every flag is reset before the mask is read, so a cleared bit
        /// always clears its property. Bits of byte 8 are 1 Alt+Tab, 2 Alt+F4, 4 Shift+Tab and 8
        /// Ctrl+Esc, and other bits are ignored.
        /// </summary>
        public void LoadBuffer(byte[] buffer)
        {
            ProfileID = buffer[0];
            GameMode = buffer[4] == 1;
            DisableAltTab = false;
            DisableAltF4 = false;
            DisableCtrlEsc = false;
            DisableShiftTab = false;

            if ((buffer[8] & 1) == 1)
            {
                DisableAltTab = true;
            }

            if ((buffer[8] & 2) == 2)
            {
                DisableAltF4 = true;
            }

            if ((buffer[8] & 4) == 4)
            {
                DisableShiftTab = true;
            }

            if ((buffer[8] & 8) == 8)
            {
                DisableCtrlEsc = true;
            }

            // Converts the 0–255 device value to a percentage, truncated: 128 gives 50.19, stored
            // as 50.
            Brightness = (byte)(buffer[12] * 100d / 255d);
        }

        /// <summary>
        /// Bytes not set here stay zero, so the block carries nothing beyond these fields.
        /// </summary>
        public byte[] ToBytes()
        {
            var p = new byte[64];
            p[0] = ProfileID;
            p[4] = (byte)(GameMode ? 1 : 0);
            byte keyDisableFunc = 0;
            if (DisableAltTab) keyDisableFunc |= 1;
            if (DisableAltF4) keyDisableFunc |= 2;
            if (DisableShiftTab) keyDisableFunc |= 4;
            if (DisableCtrlEsc) keyDisableFunc |= 8;
            p[8] = keyDisableFunc;
            // Scales the percentage back to 0–255 and truncates: 50 gives 127.5, stored as 127, so
            // loading 128 and saving again yields 127.
            p[12] = (byte)(Brightness * 255 / 100d);
            
            return p;
        }

        /// <summary>
        /// Copies by serialising the other profile and loading the bytes, so brightness passes
        /// through both roundings above.
        /// </summary>
        public void Clone(ProfileAlloyOrigins profile)
        {
            LoadBuffer(profile.ToBytes());
        }
    }

    #endregion ProfileAlloyOrigins

    /// <summary>
    /// ProfileID starts at 3, and with the base+ID*0x10 codes used below that selects the same code
    /// as the current-profile path: 0x27+0x30 is 0x57 and 0x26+0x30 is 0x56.
    /// </summary>
    public abstract class CMDKBAlloyOriginsBase : HXCommandBase
    {
        public CMDKBAlloyOriginsBase()
        {
            ProfileID = 3;
        }

        /// <summary>
        /// Sleeps for timeout milliseconds before a single read, with no retry; returns false when
        /// the report is null or bytes 2 and 4 do not show the code acknowledged.
        /// </summary>
        protected bool WaitAck(SelviTecDevice device, byte cmd, int timeout)
        {
            Thread.Sleep(timeout);
            var buf = device.GetFeatureReport();
            if (buf != null && buf[2] == cmd && buf[4] == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each call consumes one feature report, so a caller that wants the reply payload must
        /// read again afterwards, as GetDeviceInfo and GetProfile do.
        /// </summary>
        protected bool VerifyCommand(SelviTecDevice device, byte cmd)
        {
            var buf = device.GetFeatureReport();
            if (buf != null && buf[2] == cmd && buf[4] == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses a 10 ms wait.
        /// </summary>
        protected bool WaitAck(SelviTecDevice device, byte cmd)
        {
            return WaitAck(device, cmd, 10);
        }

        protected void ZeroBuffer(byte[] buffer)
        {
            Common.Utils.ZeroBuffer(buffer);
        }

        /// <summary>
        /// Zeroing first means no bytes from a previous packet survive into the header.
        /// </summary>
        protected void InitCommand(byte[] buffer, byte cmd)
        {
            ZeroBuffer(buffer);
            buffer[1] = 4;
            buffer[2] = cmd;
        }
    }

    public class CMDKBAlloyOriginsGetDeviceInfo : CMDKBAlloyOriginsBase
    {
        public byte Layout { get; set; }

        public byte CountryCode { get; set; }

        public ColorSkins ColorSkin { get; set; }

        /// <summary>
        /// Sends command 5 with 1 in byte 9 and waits on the device's ack handshake. Only after the
        /// echo check does it read a further report for the payload: layout at byte 21, skin at 24,
        /// country code at 25. On a failed check all three keep their previous values.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var buf = device.CreateBuffer();
            buf[1] = 4;
            buf[2] = 5;
            buf[9] = 1;

            // RequestAck comes before the write and WaitAck after it; every acknowledged write in
            // this file keeps that order.
            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            if (!VerifyCommand(device, buf[2]))
            {
                return;
            }

            buf = device.GetFeatureReport();
            Layout = buf[21];
            CountryCode = buf[25];
            ColorSkin = (ColorSkins)buf[24];
        }
    }

    public class CMDKBAlloyOriginsKeepAlive : CMDKBAlloyOriginsBase
    {
        /// <summary>
        /// Runs the inherited Execute first, then sends code 224 (0xE0); the check result is
        /// discarded, so a failed keep-alive does not stop the command that called it.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            var buf = device.CreateBuffer();
            buf[1] = 4;
            buf[2] = 224;

            device.SetFeatureReport(buf);

            VerifyCommand(device, buf[2]);
        }
    }

    public class CMDKBAlloyOriginsShowLighting : CMDKBAlloyOriginsBase
    {
        /// <summary>
        /// Only this constructor sets ProfileID to 0; the rgb constructor keeps the base value 3.
        /// </summary>
        public CMDKBAlloyOriginsShowLighting()
        {
            ProfileID = 0;
        }

        /// <summary>
        /// One entry per key, each at least three bytes read as R, G, B; null makes Execute return
        /// without sending anything.
        /// </summary>
        private byte[][] _colors;

        public CMDKBAlloyOriginsShowLighting(byte[][] rgb)
        {
            _colors = rgb;
        }

        public override void Execute(SelviTecDevice device)
        {
            if (_colors == null)
            {
                return;
            }

            var buf = device.CreateBuffer();
            buf[1] = 4;
            buf[2] = 242;
            // Byte 9 announces nine data packets, which the loop below always sends.
            buf[9] = 9;

            device.SetFeatureReport(buf);

            if (!VerifyCommand(device, buf[2]))
            {
                return;
            }

            // Nine packets of 16 entries cover key indices 0 to 143. Entries past the end of
            // _colors stay zero, and packets beyond it go out all zero: with 100 colours, packet 6
            // carries keys 96–99 and packets 7 and 8 are blank.
            var s = 0;
            for (var i = 0; i < 9; i++)
            {
                s = i * 16;
                ZeroBuffer(buf);
                if (s < _colors.Length)
                {
                    for (var j = 0; j < 16; j++)
                    {
                        if (s + j < _colors.Length)
                        {
                            // Each entry takes four bytes from offset 1, 0x81 then R, G, B, so
                            // entry 15 ends at index 64 and the buffer needs at least 65 bytes.
                            buf[1 + j * 4] = 0x81;
                            buf[1 + j * 4 + 1] = _colors[s + j][0];
                            buf[1 + j * 4 + 2] = _colors[s + j][1];
                            buf[1 + j * 4 + 3] = _colors[s + j][2];
                        }
                    }
                }
                // Data packets are written without RequestAck or WaitAck, unlike the header.
                device.SetFeatureReport(buf);
            }

            Thread.Sleep(10);
        }
    }

    public class CMDKBAlloyOriginsSetProfile : CMDKBAlloyOriginsBase
    {
        /// <summary>
        /// Fills in the new profile before it is written; when null, Brightness is set to 255
        /// instead.
        /// </summary>
        readonly CMDKBAlloyOriginsInitProfileHandler _setProfileDataHandler;

        public bool ChangeBrightness { get; set; }

        public bool IsCurrentProfile { get; set; }

        public bool APMode { get; set; }

        /// <summary>
        /// Skip is false here, while the key-matrix, macro and sync commands set it true; APMode
        /// defaults to true, so the 0x67 path is taken unless it is cleared.
        /// </summary>
        public CMDKBAlloyOriginsSetProfile(CMDKBAlloyOriginsInitProfileHandler handler)
        {
            Skip = false;
            _setProfileDataHandler = handler;
            ChangeBrightness = false;
            IsCurrentProfile = false;
            APMode = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            Logger.WriteLine("CMDKBAlloyOriginsSetProfile:");

            var profile = new ProfileAlloyOrigins();

            if (_setProfileDataHandler == null)
            {
                profile.Brightness = 255;
            }
            else
            {
                _setProfileDataHandler.Invoke(profile);
            }

            // Code choice: current profile 0x57, otherwise 0x27+ProfileID*0x10 (ProfileID 1 gives
            // 0x37); APMode then replaces either with 0x67.
            byte cmd = 0;
            if (IsCurrentProfile)
                cmd = 0x57;
            else
                cmd = (byte)(0x27 + ProfileID * 0x10);

            // In APMode a keep-alive precedes the header and the profile keeps the ID the handler
            // set, or zero by default; otherwise that ID is replaced by this command's ProfileID.
            if (APMode)
            {
                cmd = 0x67;
                var cmdKeepAlive = new CMDKBAlloyOriginsKeepAlive();
                cmdKeepAlive.Execute(device);
            }
            else
                profile.ProfileID = ProfileID;

            Logger.WriteLine($"cmd: {cmd:X}");

            var buf = device.CreateBuffer();
            InitCommand(buf, cmd);
            // Byte 9 = 1 announces the single data packet that follows.
            buf[9] = 1;

            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            ZeroBuffer(buf);
            // The 64 profile bytes go in from offset 1, so profile byte n lands at buffer index
            // n+1, the same shift GetProfile undoes when reading.
            Array.Copy(profile.ToBytes(), 0, buf, 0x1, 64);

            var sb = new StringBuilder();
            foreach (var b in buf)
            {
                sb.Append($"{b:X}, ");
            }
            // The hex dump is logged before the two trailing bytes are set, so it does not show
            // them.
            Logger.WriteLine($"{sb}");

            // The data packet ends with 0xAA, 0x55 in its last two positions.
            buf[buf.Length - 2] = 0xAA;
            buf[buf.Length - 1] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            // Closing 0x02 command; its check result is not used.
            InitCommand(buf, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            VerifyCommand(device, 0x02);
        }
    }

    public class CMDKBAlloyOriginsGetProfile : CMDKBAlloyOriginsBase
    {
        public ProfileAlloyOrigins Profile { get; private set; }

        public bool IsCurrentProfile { get; set; }

        public bool IsApMode { get; set; }

        public CMDKBAlloyOriginsGetProfile()
        {
            Profile = new ProfileAlloyOrigins();

            IsCurrentProfile = false;

            IsApMode = true;
        }

        /// <summary>
        /// Code choice: current profile 0x56; otherwise 0x26+ProfileID*0x10, replaced by 0x66 when
        /// IsApMode is set, so IsApMode has no effect on the current-profile path.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0;
            if (IsCurrentProfile)
                cmd = 0x56;
            else
            {
                cmd = (byte)(0x26 + ProfileID * 0x10);
                if (IsApMode)
                    cmd = 0x66;
            }

            var buf = device.CreateBuffer();
            InitCommand(buf, cmd);
            buf[9] = 1;
            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            // Reads the reply after the echo check and skips byte 0 when copying 64 bytes, so the
            // report must be at least 65 bytes long.
            buf = device.GetFeatureReport();
            var data = new byte[64];
            Array.Copy(buf, 1, data, 0, data.Length);
            Profile.LoadBuffer(data);
            // ProfileID is then taken from the reply, so any later profile-scoped code from this
            // object uses the ID the device reported.
            ProfileID = Profile.ProfileID;
        }
    }

    public class CMDKBAlloyOriginsSetKeyMatrix : CMDKBAlloyOriginsBase
    {
        /// <summary>
        /// Needs at least 144 rows of at least four bytes each; fewer makes the copy below throw.
        /// </summary>
        public byte[][] Matrix { get; private set; }

        public CMDKBAlloyOriginsSetKeyMatrix(byte[][] keyMatrix)
        {
            Matrix = keyMatrix;
            Skip = true;
        }

        /// <summary>
        /// Keep-alive first, then the header 0x21+ProfileID*0x10 announcing ten packets: nine data
        /// packets and one closing packet.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var cmdKeepAlive = new CMDKBAlloyOriginsKeepAlive();
            cmdKeepAlive.Execute(device);

            var cmd = (byte)(0x21 + ProfileID * 0x10);

            //packages
            byte packages = 10;
            var buf = device.CreateBuffer();
            InitCommand(buf, cmd);
            buf[9] = packages;

            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            var s = 0;
            // Loops packages-1 times, nine packets of 16 rows, so rows 0 to 143 are sent; each
            // row's four bytes are copied unchanged from offset 1.
            for (var i = 0; i < packages - 1; i++)
            {
                s = i * 16;
                ZeroBuffer(buf);

                for (var j = 0; j < 16; j++)
                {
                    Array.Copy(Matrix[s + j], 0, buf, 1 + j * 4, 4);
                }

                device.RequestAck();
                device.SetFeatureReport(buf);
                device.WaitAck();
            }

            // The tenth packet carries no rows, only 0xAA, 0x55 in its last two bytes.
            ZeroBuffer(buf);
            buf[buf.Length - 2] = 0xAA;
            buf[buf.Length - 1] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            InitCommand(buf, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            // The final report is read and discarded.
            device.GetFeatureReport();
        }
    }

    public class CMDKBAlloyOriginsSetMacro : CMDKBAlloyOriginsBase
    {
        /// <summary>
        /// Only the first 100 macros fit the offset table; further ones are not sent.
        /// </summary>
        public List<Macro> Macros { get; private set; }

        public CMDKBAlloyOriginsSetMacro()
        {
            Macros = new List<Macro>();
            Skip = true;
        }

        /// <summary>
        /// Builds one image and uploads it in 64-byte packets. The image is a 400-byte table of
        /// 4-byte offsets, one per macro, followed by one record per macro. Each record is an
        /// 8-byte header holding its item count, then four bytes per item.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            //get macro data package
            #region get macro

            var offset = new byte[400];
            var pos = new byte[8];
            var time = new byte[4];
            var data = 0;
            var singleMacro = new List<byte>();
            // len is the image offset where the next record starts; records begin after the
            // 400-byte table.
            var len = 400;

            for (var i = 0; i < Macros.Count; i++)
            {
                if (i == 100)
                    break;

                // The table entry for macro i is written before the size check, so it holds len
                // even when that check then ends the loop. Example: macro 0 with 3 items gets
                // offset 400 and moves len to 420, the offset of macro 1.
                Common.Utils.ConvertInt2Bytes(len, offset, i * 4);

                if (400 + len + 8 + Macros[i].Items.Count * 4 >= 65536)//every package is 64bytes, the last 2 bytes is check byte
                    break;
                Common.Utils.ZeroBuffer(pos);
                Common.Utils.ConvertInt2Bytes(Macros[i].Items.Count, pos, 0);
                len = len + 8 + Macros[i].Items.Count * 4;
                singleMacro.AddRange(pos);

                foreach (var item in Macros[i].Items)
                {
                    Common.Utils.ZeroBuffer(time);
                    data = 0;

                    // IndexOf finds the first equal item, so a repeated item takes the delay that
                    // follows its first occurrence.
                    var iIndex = Macros[i].Items.IndexOf(item);
                    // Each item stores the delay before the next item, taken from that next item's
                    // Time; the last item gets 0 unless standard timing applies, which overrides
                    // every item.
                    if (iIndex + 1 < Macros[i].Items.Count)
                    {
                        data = (int)Macros[i].Items[iIndex + 1].Time;
                    }

                    if (Macros[i].UseStandardTiming)
                    {
                        data = Macros[i].StandardTiming;
                    }

                    // Bytes 0–1 hold the delay, byte 2 the key or button code, and byte 3 flags:
                    // 0x80 for a press, 0x10 for keys and buttons, 0x20 for keys and the wheel. A
                    // key-down of 0x41 sets byte 2 to 0x41 and byte 3 to 0xB0; its key-up gives
                    // 0x30.
                    Common.Utils.ConvertShort2Bytes(data, time, 0);

                    if (item.Type == MacroType.Keyboard)
                    {
                        if (item.Action == (uint)MouseHook.WM.KEYDOWN
                            || item.Action == (uint)MouseHook.WM.SYSKEYDOWN)
                        {
                            time[0x3] |= 0x80;
                        }
                        time[0x3] |= 0x10;
                        time[0x3] |= 0x20;

                        time[2] = (byte)item.Key;
                    }

                    // Mouse button codes are left 1, right 2 and middle 4; releases set only 0x10
                    // in byte 3.
                    if (item.Type == MacroType.Mouse)
                    {
                        if (item.Action == (uint)MouseHook.WM.LBUTTONUP)
                        {
                            time[0x3] |= 0x10;

                            time[2] = 1;
                        }

                        if (item.Action == (uint)MouseHook.WM.LBUTTONDOWN)
                        {
                            time[0x3] |= 0x80;
                            time[0x3] |= 0x10;

                            time[2] = 1;
                        }

                        if (item.Action == (uint)MouseHook.WM.RBUTTONUP)
                        {
                            time[0x3] |= 0x10;

                            time[2] = 2;
                        }

                        if (item.Action == (uint)MouseHook.WM.RBUTTONDOWN)
                        {
                            time[0x3] |= 0x80;
                            time[0x3] |= 0x10;

                            time[2] = 2;
                        }

                        if (item.Action == (uint)MouseHook.WM.MBUTTONUP)
                        {
                            time[0x3] |= 0x10;

                            time[2] = 4;
                        }

                        if (item.Action == (uint)MouseHook.WM.MBUTTONDOWN)
                        {
                            time[0x3] |= 0x80;
                            time[0x3] |= 0x10;

                            time[2] = 4;
                        }

                        if (item.Action == (uint)MouseHook.WM.XBUTTONDOWN
                            || item.Action == (uint)MouseHook.WM.XBUTTONUP)
                        {
                            // The X-button code comes from Data: bit 0x10000 gives 8 and bit
                            // 0x20000 gives 0x10, with the later test winning if both are set; if
                            // neither is set, byte 2 stays 0.
                            if ((item.Data & 0x00010000) == 0x00010000)
                                time[2] = 8;
                            if ((item.Data & 0x00020000) == 0x00020000)
                                time[2] = 0x10;

                            time[3] |= 0x10;

                            if (item.Action == (uint)MouseHook.WM.XBUTTONDOWN)
                                time[3] |= 0x80;
                        }

                        if (item.Action == (uint)MouseHook.WM.MOUSEWHEEL)
                        {
                            time[3] |= 0x80;
                            time[3] |= 0x20;

                            // The wheel delta is the high 16 bits of Data read as a signed value;
                            // a positive delta sends 1, zero or negative sends 0xFF.
                            if ((Int16)((item.Data >> 16) & 0xffff) > 0)
                            {
                                time[2] = 0x1;
                            }
                            else
                            {
                                time[2] = 0xff;
                            }
                        }
                    }

                    singleMacro.AddRange(time);
                }
            }

            var buf = new byte[400 + singleMacro.Count];
            Array.Copy(offset, buf, 400);

            for (var i = 0; i < singleMacro.Count; i++)
            {
                buf[i + 400] = singleMacro[i];
            }

            #endregion get macro

            // Rounds up to whole packets: a 420-byte image is six full packets plus 36 bytes, so
            // seven.
            var packages = buf.Length / 64;

            if (buf.Length % 64 > 0)
                packages++;

            var cmd = (byte)(0x25 + ProfileID * 0x10);

            var cmdBuf = device.CreateBuffer();
            // Sends 0x18 and discards the reply before the keep-alive and upload header; 0x19 at
            // the end follows the same pattern.
            InitCommand(cmdBuf, 0x18);
            device.RequestAck();
            device.SetFeatureReport(cmdBuf);
            device.WaitAck();
            device.GetFeatureReport();

            var cmdKeepAlive = new CMDKBAlloyOriginsKeepAlive();
            cmdKeepAlive.Execute(device);

            InitCommand(cmdBuf, cmd);
            // The header carries the packet count as a 16-bit value at byte 9.
            Common.Utils.ConvertShort2Bytes(packages, cmdBuf, 0x9);

            device.RequestAck();
            device.SetFeatureReport(cmdBuf);
            device.WaitAck();

            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            data = 0;
            for (var i = 0; i < packages; i++)
            {
                data = i * 64;
                ZeroBuffer(cmdBuf);

                // The last packet copies only the remaining bytes, and the rest stays zero from
                // ZeroBuffer.
                if (buf.Length - data < 64)
                {
                    Array.Copy(buf, data, cmdBuf, 0x1, buf.Length - data);
                }
                else
                {
                    Array.Copy(buf, data, cmdBuf, 0x1, 64);
                }

                // Data packets go out without the ack handshake, with a fixed 10 ms pause after
                // each.
                device.SetFeatureReport(cmdBuf);

                Thread.Sleep(10);
            }

            // Here the closing 0x02 packet also carries 0xAA, 0x55 in its last two bytes.
            InitCommand(cmdBuf, 0x02);
            cmdBuf[cmdBuf.Length - 2] = 0xAA;
            cmdBuf[cmdBuf.Length - 1] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(cmdBuf);
            device.WaitAck();

            VerifyCommand(device, 0x02);

            InitCommand(cmdBuf, 0x19);
            device.RequestAck();
            device.SetFeatureReport(cmdBuf);
            device.WaitAck();

            device.GetFeatureReport();
        }
    }

    public class CMDKBAlloyOriginsSync : CMDKBAlloyOriginsBase
    {
        /// <summary>
        /// _frames[j][k] holds the R, G, B of key k in frame j; up to 144 keys per frame are sent.
        /// </summary>
        private byte[][][] _frames;

        /// <summary>
        /// Written as a single byte, so values above 255 keep only their low eight bits.
        /// </summary>
        public int FrameInterval { get; set; }

        public Guid ID { get; set; }

        public OnboardTriggerEffect TriggerEffect { get; set; }

        public byte TriggerSpeed { get; set; }

        public ColorItem TriggerColor { get; set; }

        public CMDKBAlloyOriginsSync(byte[][][] frames)
        {
            Skip = true;
            ResetLighting = true;
            _frames = frames;
        }

        /// <summary>
        /// Uploads the frames, then the frame settings and trigger effect. Progress goes through
        /// Handler as a per-mille of maxRate, and 10000 is sent at the very end.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var delayCount = 200;
            var syncRate = 0;

            var totalSyncRate = _frames.Length * 0x09;
            // maxRate counts one progress step per data packet (nine per frame), nine more for the
            // header and closing steps, and 200 wait steps. With 10 frames it is 299; the steps
            // actually counted reach 298 before the last call sends 1000 directly.
            var maxRate = totalSyncRate + 0x09 + delayCount;
            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));

            var buf = device.CreateBuffer();
            byte cmd = (byte)(0x53 + ProfileID * 0x10);

            Logger.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}]ProcessCommandTask step 1");
            InitCommand(buf, cmd);
            // The header carries the data-packet count, frames times nine, as a 16-bit value at
            // byte 9.
            Common.Utils.ConvertShort2Bytes(totalSyncRate, buf, 0x9);

            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));

            // The I/O timeout is raised to 3000 for the header exchange and put back only after
            // the check succeeds.
            var oldtimeout = device.IOTimeout;
            device.IOTimeout = 3000;
            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            device.IOTimeout = oldtimeout;

            syncRate++;
            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));

            Logger.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}]ProcessCommandTask step 2");
            var s = 0;

            // Each frame takes nine packets of 16 keys. Entries use 0x80 as the first byte, then
            // R, G, B, and keys past the end of the frame stay zero.
            for (var j = 0; j < _frames.Length; j++)
            {
                for (var i = 0; i < 9; i++)
                {
                    s = 0;
                    ZeroBuffer(buf);
                    s = i * 16;
                    for (var k = 0; k < 16; k++)
                    {
                        if (s + k < _frames[j].Length)
                        {
                            buf[1 + k * 4] = 0x80;
                            buf[1 + k * 4 + 1] = _frames[j][s + k][0];
                            buf[1 + k * 4 + 2] = _frames[j][s + k][1];
                            buf[1 + k * 4 + 3] = _frames[j][s + k][2];
                        }
                    }

                    device.RequestAck();
                    device.SetFeatureReport(buf);
                    device.WaitAck();

                    syncRate++;
                    Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));
                }
            }

            Logger.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}]ProcessCommandTask step 3");
            InitCommand(buf, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            VerifyCommand(device, 0x02);
            syncRate++;
            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));

            // Waits 200 × 10 ms, about two seconds, before the settings command, counting one
            // progress step per pause.
            for (var i = 0; i < delayCount; i++)
            {
                Thread.Sleep(10);

                syncRate++;
                Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));
            }

            cmd = (byte)(0x23 + ProfileID * 0x10);

            InitCommand(buf, cmd);
            // Byte 9 = 2 announces the two packets that follow: frame settings and trigger effect.
            buf[0x9] = 0x02;

            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            VerifyCommand(device, cmd);
            Logger.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}]ProcessCommandTask step 4");
            syncRate++;
            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));

            ZeroBuffer(buf);
            // Frame settings packet: byte 1 is 0x08, byte 0x3C the interval and byte 0x3E the
            // frame count truncated to a byte. 0xAA, 0x55 follow at 0x3F and 0x40, so the buffer
            // must be at least 65 bytes.
            buf[1] = 0x08;
            buf[0x3c] = (byte)FrameInterval;
            buf[0x3e] = (byte)_frames.Length;
            buf[0x3f] = 0xAA;
            buf[0x40] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();
            syncRate++;
            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));

            ZeroBuffer(buf);
            // Effect codes: 0 for none, Fade 4, Explosion 5, SelviTecFlame 6. An unlisted effect
            // leaves 0 but still writes speed and colours.
            buf[1] = 0x00;
            buf[0x3F] = 0xAA;
            buf[0x40] = 0x55;

            // With effect None the packet holds only the two trailing bytes.
            if (TriggerEffect != OnboardTriggerEffect.None)
            {
                switch (TriggerEffect)
                {
                    case OnboardTriggerEffect.Fade:
                        buf[1] = 0x04;
                        break;

                    case OnboardTriggerEffect.Explosion:
                        buf[1] = 0x05;
                        break;

                    case OnboardTriggerEffect.SelviTecFlame:
                        buf[1] = 0x06;
                        break;

                    default:
                        break;
                }

                buf[0x3C] = TriggerSpeed;
                buf[0x13] = 0x00;
                // Bytes 2–4 and 6–8 take two colours. Solid repeats one colour in both, and
                // TwoSolid uses Colors[0] and Colors[1], so it needs at least two entries. Other
                // types leave both zero.
                switch (TriggerColor.Type)
                {
                    case ColorType.Solid:
                        var c = TriggerColor.GetSolidColor();
                        buf[0x2] = c.R;
                        buf[0x3] = c.G;
                        buf[0x4] = c.B;

                        buf[0x6] = c.R;
                        buf[0x7] = c.G;
                        buf[0x8] = c.B;
                        break;

                    case ColorType.TwoSolid:
                        c = TriggerColor.Colors[0].Color;
                        buf[0x2] = c.R;
                        buf[0x3] = c.G;
                        buf[0x4] = c.B;

                        c = TriggerColor.Colors[1].Color;
                        buf[0x6] = c.R;
                        buf[0x7] = c.G;
                        buf[0x8] = c.B;
                        break;

                    default:
                        break;
                }

                // A random colour sets byte 0x3A to 1.
                if (TriggerColor.IsRandom)
                {
                    buf[0x3A] = 0x01;
                }
            }

            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();
            syncRate++;
            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));

            InitCommand(buf, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();

            VerifyCommand(device, cmd);
            syncRate++;
            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));
            Thread.Sleep(20);

            // After a 20 ms pause, 0xF0 is sent and its reply read and discarded.
            InitCommand(buf, 0xF0);
            device.RequestAck();
            device.SetFeatureReport(buf);
            device.WaitAck();
            device.GetFeatureReport();

            syncRate++;
            Handler.Invoke(this, (int)((float)syncRate / maxRate * 1000));
            Logger.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}]ProcessCommandTask step 5");

            syncRate++;
            // Reports 1000 as complete, holds for one second, then sends 10000.
            Handler.Invoke(this, 1000);
            Thread.Sleep(1000);
            Handler.Invoke(this, 10000);
        }
    }
}
