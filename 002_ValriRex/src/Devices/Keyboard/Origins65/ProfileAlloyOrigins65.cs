/*
 * Maps profile settings to and from a fixed 64-byte block. Byte 0 holds the profile ID, byte 4
 * game mode, byte 8 the key-combination flags and byte 12 brightness. Bytes 13–15 hold the
 * function-lock count, sequence and key, and bytes 16–18 the function-lock colour; all other bytes
 * are zero on output. LoadBuffer and ToBytes are inverses over these fields, and Clone copies by
 * round-tripping through the bytes.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class ProfileAlloyOrigins65
    {
        public byte ProfileID { get; set; }
        public bool GameMode { get; set; }
        public bool DisableAltTab { get; set; }
        public bool DisableAltF4 { get; set; }
        public bool DisableShiftTab { get; set; }
        public bool DisableCtrlEsc { get; set; }
        public byte Brightness { get; set; }
        public byte FunctionLockCount { get; set; }
        public byte FunctionLockKeySequence { get; set; }
        public byte FunctionLockKey { get; set; }
        public Color FunctionLockColor { get; set; }

        public void LoadBuffer(byte[] buffer)
        {
            ProfileID = buffer[0];
            // Only exactly 0x01 counts as game mode on.
            GameMode = buffer[4] == 0x01;
            DisableAltTab = false;
            DisableAltF4 = false;
            DisableCtrlEsc = false;
            DisableShiftTab = false;
            // Each flag is one bit, so 0x05 disables Alt+Tab and Shift+Tab.
            if ((buffer[8] & 0x01) == 0x01) DisableAltTab = true;
            if ((buffer[8] & 0x02) == 0x02) DisableAltF4 = true;
            if ((buffer[8] & 0x04) == 0x04) DisableShiftTab = true;
            if ((buffer[8] & 0x08) == 0x08) DisableCtrlEsc = true;
            Brightness = buffer[12];
            FunctionLockCount = buffer[13];
            FunctionLockKeySequence = buffer[14];
            FunctionLockKey = buffer[15];
            FunctionLockColor = Color.FromRGB(buffer[16], buffer[17], buffer[18]);
        }

        public byte[] ToBytes()
        {
            var buffer = new byte[64];
            // Clamping writes back to the property, so an ID above 3 becomes 3 on this object as
            // well, including on the source passed to Clone.
            if (ProfileID > 3) ProfileID = 3;
            buffer[0] = ProfileID;
            buffer[4] = GameMode ? (byte)1 : (byte)0;
            byte b = 0x00;
            if (DisableAltTab) b |= 0x01;
            if (DisableAltF4) b |= 0x02;
            if (DisableShiftTab) b |= 0x04;
            if (DisableCtrlEsc) b |= 0x08;
            buffer[8] = b;
            buffer[12] = Brightness;
            buffer[13] = FunctionLockCount;
            buffer[14] = FunctionLockKeySequence;
            buffer[15] = FunctionLockKey;
            buffer[16] = FunctionLockColor.R;
            buffer[17] = FunctionLockColor.G;
            buffer[18] = FunctionLockColor.B;
            return buffer;
        }

        public void Clone(ProfileAlloyOrigins65 profile)
        {
            LoadBuffer(profile.ToBytes());
        }
    }
}
