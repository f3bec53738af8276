using ValriRex.Common;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// One Alloy Elite profile as a 96-byte image: bytes 0-6 the game-mode, key-lock, intensity
    /// and LED-mode bytes, then 8 slots each of normal mode, normal speed, sleep mode, sleep speed
    /// and sleep LED mode (bytes 8-47), then 8 normal and 8 sleep colours as R, G, B (48-95).
    /// </summary>
    public class ProfileAlloyElite
    {
        /// <summary>
        /// The image is ColorStart + 6 * Slots = 48 + 48 = 96 bytes: five 8-byte mode arrays from
        /// byte 8, then 16 colours of 3 bytes.
        /// </summary>
        const int Slots = 8;
        const int ModeStart = 8;
        const int ColorStart = ModeStart + 5 * Slots;

        public byte GameMode { get; set; }
        public byte DisableAltTab { get; set; }
        public byte DisableAltF4 { get; set; }
        public byte DisableShiftTab { get; set; }
        public byte DisableCtrlEsc { get; set; }
        public byte LEDIntensity { get; set; }
        public byte LEDMode { get; set; }

        public byte[] NormalMode { get; private set; }
        public byte[] NormalSpeed { get; private set; }
        public byte[] SleepMode { get; private set; }
        public byte[] SleepSpeed { get; private set; }
        public byte[] SleepLedMode { get; private set; }
        public Color[] NormalColors { get; private set; }
        public Color[] SleepColors { get; private set; }

        public ProfileAlloyElite()
        {
            NormalMode = new byte[Slots];
            NormalSpeed = new byte[Slots];
            SleepMode = new byte[Slots];
            SleepSpeed = new byte[Slots];
            SleepLedMode = new byte[Slots];
            NormalColors = new Color[Slots];
            SleepColors = new Color[Slots];
            for (int i = 0; i < Slots; i++)
            {
                // Colour slots start black rather than unset.
                NormalColors[i] = Color.FromRGB(0, 0, 0);
                SleepColors[i] = Color.FromRGB(0, 0, 0);
            }
        }

        /// <summary>
        /// Reads the image ToBytes writes. A shorter buffer leaves the missing fields as they were.
        /// </summary>
        public void LoadBuffer(byte[] buffer)
        {
            // A buffer under 96 bytes is ignored entirely and every field keeps its value.
            if (buffer.Length < ColorStart + 6 * Slots)
            {
                return;
            }

            GameMode = buffer[0];
            DisableAltTab = buffer[1];
            DisableAltF4 = buffer[2];
            DisableShiftTab = buffer[3];
            DisableCtrlEsc = buffer[4];
            LEDIntensity = buffer[5];
            LEDMode = buffer[6];

            // Byte 7 is skipped here and left zero by ToBytes.
            byte[][] modes = { NormalMode, NormalSpeed, SleepMode, SleepSpeed, SleepLedMode };
            for (int m = 0; m < modes.Length; m++)
            {
                // Mode array m occupies bytes 8 + m * 8 to 15 + m * 8; SleepLedMode, m = 4, is
                // bytes 40 to 47.
                System.Array.Copy(buffer, ModeStart + m * Slots, modes[m], 0, Slots);
            }

            for (int i = 0; i < Slots; i++)
            {
                int n = ColorStart + i * 3;
                // For slot 2 the normal colour is at bytes 54 to 56 and the sleep colour at 48 +
                // (8 + 2) * 3 = 78 to 80.
                int s = ColorStart + (Slots + i) * 3;
                NormalColors[i] = Color.FromRGB(buffer[n], buffer[n + 1], buffer[n + 2]);
                SleepColors[i] = Color.FromRGB(buffer[s], buffer[s + 1], buffer[s + 2]);
            }
        }

        public byte[] ToBytes()
        {
            byte[] buffer = new byte[ColorStart + 6 * Slots];
            buffer[0] = GameMode;
            buffer[1] = DisableAltTab;
            buffer[2] = DisableAltF4;
            buffer[3] = DisableShiftTab;
            buffer[4] = DisableCtrlEsc;
            buffer[5] = LEDIntensity;
            buffer[6] = LEDMode;

            byte[][] modes = { NormalMode, NormalSpeed, SleepMode, SleepSpeed, SleepLedMode };
            for (int m = 0; m < modes.Length; m++)
            {
                // Each array must hold at least 8 entries. The setters are private, so only the
                // arrays made in the constructor are copied.
                System.Array.Copy(modes[m], 0, buffer, ModeStart + m * Slots, Slots);
            }

            for (int i = 0; i < Slots; i++)
            {
                int n = ColorStart + i * 3;
                int s = ColorStart + (Slots + i) * 3;
                buffer[n] = NormalColors[i].R;
                buffer[n + 1] = NormalColors[i].G;
                buffer[n + 2] = NormalColors[i].B;
                buffer[s] = SleepColors[i].R;
                buffer[s + 1] = SleepColors[i].G;
                buffer[s + 2] = SleepColors[i].B;
            }
            return buffer;
        }
    }
}
