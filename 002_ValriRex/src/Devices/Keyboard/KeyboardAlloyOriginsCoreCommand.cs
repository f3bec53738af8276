/*
 * Models a profile and sends output-report commands for a keyboard whose board numbers profiles 1
 * to 3, while the code holds them as 0 to 2. Commands derive from CMDKBAlloyOriginsCoreBase. Its
 * InitCommand zeroes the buffer and puts the command at byte 1, with an optional profile clamped
 * to 1–3 at byte 2 and a subcommand at byte 3. Each Execute writes with SetOutputReport under its
 * command code, and most then read one input report for that code. BoardProfileID turns the
 * 0-based ProfileID into the board's number.
 */
using System;
using ValriRex.Common;
using ValriRex.Common.Devices;

namespace ValriRex.Devices.Keyboard
{
    #region ProfileAlloyOriginsCore

    /// <summary>
    /// Same 64-byte layout as ProfileAlloyOrigins, except that byte 0 holds the board's 1-based
    /// profile number.
    /// </summary>
    public class ProfileAlloyOriginsCore
    {
        public byte ProfileID { get; set; }

        public bool GameMode { get; set; }

        public bool DisableAltTab { get; set; }

        public bool DisableAltF4 { get; set; }

        public bool DisableShiftTab { get; set; }

        public bool DisableCtrlEsc { get; set; }

        public byte Brightness { get; set; }

        /// <summary>
        /// The decrement is byte arithmetic, so 0 wraps to 255 and is clamped to 2: stored 1 gives
        /// 0, 3 gives 2, and 0 or 5 give 2. Brightness uses the same truncating 0–255 to percent
        /// scale.
        /// </summary>
        public void LoadBuffer(byte[] buffer)
        {
            ProfileID = buffer[0x0];
            ProfileID--;
            if (ProfileID > 2)
            {
                ProfileID = 2;
            }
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

            Brightness = (byte)(buffer[12] * 100d / 255d);
        }

        /// <summary>
        /// Adds 1 and caps at 3: ProfileID 0 gives 1, 2 gives 3 and 5 gives 3, while 255 wraps to 0
        /// and stays 0.
        /// </summary>
        public byte[] ToBytes()
        {
            var p = new byte[64];
            p[0] = ProfileID;
            p[0]++;
            if (p[0] >= 4)
            {
                p[0] = 3;
            }
            p[4] = (byte)(GameMode ? 1 : 0);
            byte keyDisableFunc = 0;
            if (DisableAltTab) keyDisableFunc |= 1;
            if (DisableAltF4) keyDisableFunc |= 2;
            if (DisableShiftTab) keyDisableFunc |= 4;
            if (DisableCtrlEsc) keyDisableFunc |= 8;
            p[8] = keyDisableFunc;
            p[12] = (byte)(Brightness * 255 / 100d);

            return p;
        }

        /// <summary>
        /// Loads the other model's bytes, whose byte 0 is its 0-based ID, so that ID is decremented
        /// again: a source ProfileID of 1 becomes 0 here.
        /// </summary>
        public void Clone(ProfileAlloyOrigins profile)
        {
            LoadBuffer(profile.ToBytes());
        }
    }

    #endregion

    public abstract class CMDKBAlloyOriginsCoreBase : HXCommandBase
    {
        /// <summary>
        /// Every command of this family starts with Skip true and ProfileID 0, which BoardProfileID
        /// maps to board profile 1.
        /// </summary>
        public CMDKBAlloyOriginsCoreBase()
        {
            Skip = true;
            ProfileID = 0;
        }
        
        /// <summary>
        /// Byte 0 is cleared explicitly after the shared zeroing.
        /// </summary>
        protected void ZeroBuffer(byte[] buffer)
        {
            Common.Utils.ZeroBuffer(buffer);
            buffer[0] = 0;
        }

        /// <summary>
        /// Profile values are clamped, so 0 becomes 1 and 9 becomes 3.
        /// </summary>
        protected void InitCommand(byte[] buffer, byte cmd, byte profile, byte subCommand)
        {
            if (profile < 1)
            {
                profile = 1;
            }
            if (profile > 3)
            {
                profile = 3;
            } 
            ZeroBuffer(buffer);
            buffer[1] = cmd;
            buffer[2] = profile;
            buffer[3] = subCommand;
        }

        /// <summary>
        /// Leaves bytes 2 and 3 at zero, so these commands carry no profile number.
        /// </summary>
        protected void InitCommand(byte[] buffer, byte cmd)
        {
            ZeroBuffer(buffer);
            buffer[1] = cmd;
        }

        /// <summary>
        /// ProfileID+1 clamped to 1–3: 0 gives 1, 1 gives 2 and 5 gives 3, while 255 wraps to 0 and
        /// becomes 1.
        /// </summary>
        public byte BoardProfileID
        {
            get
            {
                var pid = (byte)(ProfileID + 1);
                if (pid < 1)
                {
                    pid = 1;
                }
                if (pid > 3)
                {
                    pid = 3;
                } 
                return pid;
            }
        }
    }

    public class CMDKBAlloyOriginsCoreGetDeviceInfo : CMDKBAlloyOriginsCoreBase
    {
        
        public byte Layout { get; set; }

        public byte CountryCode { get; set; }

        /// <summary>
        /// CountryCode starts at 9 and keeps that value when no reply arrives.
        /// </summary>
        public CMDKBAlloyOriginsCoreGetDeviceInfo()
        {
            ProfileID = 0;
            CountryCode = 9;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0x10;
            var buf = device.CreateBuffer();
            InitCommand(buf, cmd);

            device.SetOutputReport(cmd, buf);
            // A non-null reply supplies the country code from byte 57.
            buf = device.GetInputReport(cmd);
            if (buf != null)
            {
                CountryCode = buf[57];
            }
        }
    }

    public class CMDKBAlloyOriginsCoreSetEffectInfo: CMDKBAlloyOriginsCoreBase
    {
        public CMDKBAlloyOriginsCoreSetEffectInfo()
        {
            Effect = 8;
        }

        public byte Effect { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            const byte cmd = 0xa0;

            var buf = device.CreateBuffer();
            InitCommand(buf, cmd, BoardProfileID, 0x0);

            // Byte 4 is 0x17 and byte 5 the effect, which defaults to 8; the reply is read and
            // discarded.
            buf[4] = 0x17;
            buf[5] = Effect;
            device.SetOutputReport(cmd, buf);
            device.GetInputReport(cmd);
        }
    }

    /// <summary>
    /// cmd 0xa6
    /// </summary>
    public class CMDKBAlloyOriginsCoreSetPerKeyLightingStatus : CMDKBAlloyOriginsCoreBase
    {
        public bool Status { get; set; }

        public CMDKBAlloyOriginsCoreSetPerKeyLightingStatus(bool status)
        {
            Status = status;
        }

        public override void Execute(SelviTecDevice device)
        {
            const byte cmd = 0xa6;
            
            var buf = device.CreateBuffer();
            InitCommand(buf, cmd);

            // Byte 4 is 1, and byte 5 is 0x55 to enable or 0xAA to disable; no reply is read.
            buf[0x4] = 0x01;
            if (Status)
            {
                buf[0x5] = 0x55;
            }
            else
            {
                buf[0x5] = 0xaa;
            }
            device.SetOutputReport(cmd, buf);
        }
    }

    public class CMDKBAlloyOriginsCoreShowLighting: CMDKBAlloyOriginsCoreBase
    {
        /// <summary>
        /// A flat byte array sent in 60-byte slices. It must hold at least 360 bytes, since a
        /// shorter array makes a later slice's count negative and Array.Copy throws.
        /// </summary>
        private byte[] _colors;

        public CMDKBAlloyOriginsCoreShowLighting()
        {
        }

        public CMDKBAlloyOriginsCoreShowLighting(byte[] rgb)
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
            var s = 0;
            byte cmd = 0xa2;
            
            // Seven packets. Byte 2 is the packet index and byte 4 is 0x3C on packets 0–5 and 0x14
            // on packet 6. Up to 60 colour bytes start at offset 5, so a 380-byte array fills six
            // packets and sends 20 bytes in the last.
            for (var i = 0; i < 7; i++)
            {
                Common.Utils.ZeroBuffer(buf);
                buf[0x1] = cmd;
                buf[0x2] |= (byte)(i);
                if (i == 6)
                {
                    buf[0x4] = 0x14;
                }
                else
                {
                    buf[0x4] = 0x3c;
                }
                s = _colors.Length - (i * 60);
                if (s > 60)
                {
                    s = 60;
                }

                Array.Copy(_colors, i * 60, buf, 0x5, s);
                // Each packet waits for its input report before the next is built.
                device.SetOutputReport(cmd, buf);
                device.GetInputReport(cmd);
            }

            System.Threading.Thread.Sleep(10);
        }
    }

    public class CMDKBAlloyOriginsCoreSetGameModeInfo : CMDKBAlloyOriginsCoreBase
    {
        public CMDKBAlloyOriginsCoreSetGameModeInfo()
        {
        }

        /// <summary>
        /// AltTab
        /// </summary>
        public bool AltTab { get; set; }

        /// <summary>
        /// AltF4
        /// </summary>
        public bool AltF4 { get; set; }

        /// <summary>
        /// ShiftTAb
        /// </summary>
        public bool ShiftTab { get; set; }

        /// <summary>
        /// CtrlESc
        /// </summary>
        public bool CtrlEsc { get; set; }

        /// <summary>
        /// GameMode
        /// </summary>
        public bool GameMode { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            const byte cmd = 0x94;

            var buf = device.CreateBuffer();
            InitCommand(buf, cmd, BoardProfileID, 0x0);

            // Byte 4 is 5, followed by five flag bytes at 5–9, each 1 or 0: Alt+Tab, Alt+F4,
            // Shift+Tab, Ctrl+Esc, game mode.
            buf[0x4] = 0x05;
            buf[0x5] = (byte)(AltTab ? 1 : 0);
            buf[0x6] = (byte)(AltF4 ? 1 : 0);
            buf[0x7] = (byte)(ShiftTab ? 1 : 0);
            buf[0x8] = (byte)(CtrlEsc ? 1 : 0);
            buf[0x9] = (byte)(GameMode ? 1 : 0);
            device.SetOutputReport(cmd, buf);

            buf = device.GetInputReport(cmd);
        }
    }

    public class CMDKBAlloyOriginsCoreSetBrightness : CMDKBAlloyOriginsCoreBase
    {
        public CMDKBAlloyOriginsCoreSetBrightness()
        {
        }

        public byte Brightness { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            const byte cmd = 0xa7;
            
            var buf = device.CreateBuffer();
            InitCommand(buf, cmd);

            buf[0x4] = 0x01;
            // Converts the percentage to 0–255 with decimal math and truncation: 50 gives 127.5,
            // sent as 127, and 100 gives 255. A value above 100 exceeds 255, and the
            // decimal-to-byte cast throws OverflowException.
            var bright = (decimal)Brightness / 100.0m * 255.0m;
            buf[0x5] = (byte)(bright);
            device.SetOutputReport(cmd, buf);

            buf = device.GetInputReport(cmd);
        }
    }
}
