/*
 * Holds one keyboard profile's settings and converts them to and from a 64-byte layout. Byte 0 is
 * the profile ID, byte 4 game mode, byte 8 four key-disable flag bits, and byte 12 brightness,
 * scaled between 0 to 100 and 0 to 255. CMDKBAlloyEliteIISetProfile sends ToBytes, and
 * CMDKBAlloyEliteIIGetProfile feeds LoadBuffer.
 */
using ValriRex.Common;
using ValriRex.Common.Devices;

namespace ValriRex.Devices.Keyboard
{
    public class ProfileAlloyEliteII
    {
        public enum ProfileMode
        {
            Onboard_1,
            Onboard_2,
            Onboard_3,
            CurrentProfile,
            AP
        }

        public ProfileMode Mode { get; set; }
        public byte ProfileID { get; set; }

        public bool GameMode { get; set; }
        public bool DisableAltTab { get; set; }
        public bool DisableAltF4 { get; set; }
        public bool DisableShiftTab { get; set; }
        public bool DisableCtrlEsc { get; set; }
        public byte Brightness { get; set; }

        /// <summary>
        /// Needs at least 13 bytes. IDs other than 0 to 2 leave Mode unchanged.
        /// </summary>
        public void LoadBuffer(byte[] buffer)
        {
            ProfileID = buffer[0];

            switch (ProfileID)
            {
                case 0:
                    Mode = ProfileMode.Onboard_1;
                    break;
                case 1:
                    Mode = ProfileMode.Onboard_2;
                    break;
                case 2:
                    Mode = ProfileMode.Onboard_3;
                    break;
            }

            GameMode = buffer[4] == 0x01;
            DisableAltTab = false;
            DisableAltF4 = false;
            DisableCtrlEsc = false;
            DisableShiftTab = false;
            if ((buffer[8] & 0x01) == 0x01)
            {
                DisableAltTab = true;
            }
            if ((buffer[8] & 0x02) == 0x02)
            {
                DisableAltF4 = true;
            }
            if ((buffer[8] & 0x04) == 0x04)
            {
                DisableShiftTab = true;
            }
            if ((buffer[8] & 0x08) == 0x08)
            {
                DisableCtrlEsc = true;
            }

            // Maps 0 to 255 onto 0 to 100 with truncation; for example, 255 gives 100 and 128
            // gives 50.
            Brightness = (byte)(buffer[12] * 100.0 / 255.0);
        }

        public byte[] ToBytes()
        {
            byte[] buffer = new byte[64];
            // Clamps the ID to at most 3 and writes the clamped value back to the property.
            if (ProfileID > 3) ProfileID = 3;
            buffer[0] = ProfileID;
            buffer[4] = (byte)(GameMode ? 1 : 0);

            byte profileMisc = 0;
            if (DisableAltTab)
            {
                profileMisc |= 0x01;
            }
            if (DisableAltF4)
            {
                profileMisc |= 0x02;
            }
            if (DisableShiftTab)
            {
                profileMisc |= 0x04;
            }
            if (DisableCtrlEsc)
            {
                profileMisc |= 0x08;
            }
            buffer[8] = profileMisc;

            // Truncates; for example, 50 gives 127. Read back, 127 gives 49, so a round trip can
            // lower brightness by one.
            buffer[12] = (byte)(Brightness * 255 / 100.0);
            
            return buffer;
        }

        /// <summary>
        /// Copies through a ToBytes/LoadBuffer round trip. Mode is therefore rebuilt from ProfileID
        /// rather than copied, and brightness passes through both scalings.
        /// </summary>
        public void Clone(ProfileAlloyEliteII profile)
        {
            LoadBuffer(profile.ToBytes());
        }
    }
}
