/*
 * Holds one Origins 60 profile and converts it to and from a 64-byte layout. ProfileID is at 0,
 * game mode at 4 and a flag byte of disabled shortcuts at 8. Brightness is at 12, and the
 * function-lock switch, key and RGB color are at 16, 17 and 20–22. LoadBuffer and ToBytes share
 * these offsets.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class ProfileAlloyOrigins60
    {
        public byte ProfileID { get; set; }

        public bool GameMode { get; set; }

        public bool DisableAltTab { get; set; }
        public bool DisableAltF4 { get; set; }

        public bool DisableShiftTab { get; set; }
        public bool DisableCtrlEsc { get; set; }

        /// <summary>
        /// A percentage from 0 to 100 here; the stored byte scales it to 0–255.
        /// </summary>
        public byte Brightness { get; set; }

        public bool FunctionLockSwitch { get; set; }
        public byte FunctionLockKey { get; set; }
        public Common.Color FunctionLockColor { get; set; }
        
        public void LoadBuffer(byte[] buffer)
        {
            this.ProfileID = buffer[0];

            // Only exactly 0x01 counts as on; any other value reads as off. The function-lock
            // switch at byte 16 works the same way.
            this.GameMode = (buffer[4] == 0x01);


            this.DisableAltTab = false;
            this.DisableAltF4 = false;
            this.DisableCtrlEsc = false;
            this.DisableShiftTab = false;

            // Bit 0x01 is Alt+Tab, 0x02 Alt+F4, 0x04 Shift+Tab and 0x08 Ctrl+Esc; ToBytes sets the
            // same bits.
            if ((buffer[8] & 0x01) == 0x01)
                this.DisableAltTab = true;

            if ((buffer[8] & 0x02) == 0x02)
                this.DisableAltF4 = true;

            if ((buffer[8] & 0x04) == 0x04)
                this.DisableShiftTab = true;

            if ((buffer[8] & 0x08) == 0x08)
                this.DisableCtrlEsc = true;


            // Truncates: a stored 127 gives 127*100/255 = 49.8, so 49.
            this.Brightness = (byte)((double)buffer[12] * 100 / 255.00);

            this.FunctionLockSwitch = (buffer[16] == 0x01);
            this.FunctionLockKey = buffer[17];
            this.FunctionLockColor = ValriRex.Common.Color.FromRGB(buffer[20], buffer[21], buffer[22]);

        }

        public byte[] ToBytes()
        {
            byte[] buffer = new byte[64];

            // Clamps the property itself, so calling ToBytes can change this object's ProfileID.
            if (ProfileID > 3)
                ProfileID = 3;

            buffer[0] = this.ProfileID; // Profile ID

            buffer[4] = (this.GameMode ? (byte)0x01 : (byte)0x00);


            byte disableKeys = 0x00;

            if (this.DisableAltTab)
                disableKeys = (byte)(disableKeys | 0x01);

            if (this.DisableAltF4)
                disableKeys = (byte)(disableKeys | 0x02);

            if (this.DisableShiftTab)
                disableKeys = (byte)(disableKeys | 0x04);

            if (this.DisableCtrlEsc)
                disableKeys = (byte)(disableKeys| 0x08);

            buffer[8] = disableKeys;

            // The function-lock switch, key and color go where LoadBuffer reads them. Without a
            // lock key no color is set, and its bytes stay zero.
            buffer[16] = (this.FunctionLockSwitch ? (byte)0x01 : (byte)0x00);
            buffer[17] = this.FunctionLockKey;
            if (this.FunctionLockColor != null)
            {
                buffer[20] = this.FunctionLockColor.R;
                buffer[21] = this.FunctionLockColor.G;
                buffer[22] = this.FunctionLockColor.B;
            }

            // Truncates: 50 gives 50*255/100 = 127.5, stored as 127, which LoadBuffer reads back
            // as 49.
            buffer[12] = (byte)((double)this.Brightness * 255.00 / 100);

            return buffer;
        }

        /// <summary>
        /// Copies only what ToBytes writes. A profile without a function-lock color gets 0,0,0,
        /// and the copy's brightness may be one lower.
        /// </summary>
        public void Clone(ProfileAlloyOrigins60 profile)
        {
            this.LoadBuffer(profile.ToBytes());
        }
    }
}
