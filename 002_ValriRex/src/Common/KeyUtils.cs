using System.Collections.Generic;

namespace ValriRex.Common
{
    /// <summary>
    /// Display names of keys for macro and assignment texts.
    /// </summary>
    public static class KeyUtils
    {
        private static readonly Dictionary<KeyCode, string> names = new Dictionary<KeyCode, string>
        {
            [KeyCode.Minus] = "-",
            [KeyCode.Plus] = "=",
            [KeyCode.BracketOpen] = "[",
            [KeyCode.BracketClose] = "]",
            [KeyCode.Backslash] = "\\",
            [KeyCode.Semicolon] = ";",
            [KeyCode.SingleQuote] = "'",
            [KeyCode.Tilde] = "`",
            [KeyCode.Comma] = ",",
            [KeyCode.Dot] = ".",
            [KeyCode.Slash] = "/",
            [KeyCode.Escape] = "Esc",
            [KeyCode.Caps] = "Caps Lock",
            [KeyCode.Scroll] = "Scroll Lock",
            [KeyCode.Print] = "Print Screen",
            [KeyCode.PageUp] = "Page Up",
            [KeyCode.PageDown] = "Page Down",
            [KeyCode.NumLock] = "Num Lock",
            [KeyCode.Pad_Divide] = "Num /",
            [KeyCode.Pad_Multiply] = "Num *",
            [KeyCode.Pad_Minus] = "Num -",
            [KeyCode.Pad_Plus] = "Num +",
            [KeyCode.Pad_Enter] = "Num Enter",
            [KeyCode.Pad_Dot] = "Num .",
            [KeyCode.Pad_Equal] = "Num =",
            [KeyCode.LCtrl] = "Left Ctrl",
            [KeyCode.LShift] = "Left Shift",
            [KeyCode.LAlt] = "Left Alt",
            [KeyCode.LWin] = "Left Win",
            [KeyCode.RCtrl] = "Right Ctrl",
            [KeyCode.RShift] = "Right Shift",
            [KeyCode.RAlt] = "Right Alt",
            [KeyCode.RWin] = "Right Win",
        };

        /// <summary>
        /// The key's symbol or name: "Digit_1" reads "1", "Pad_1" reads "Num 1", other names keep
        /// their enum text with underscores as spaces.
        /// </summary>
        public static string GetBindName(KeyCode key)
        {
            string name;
            if (names.TryGetValue(key, out name))
            {
                return name;
            }
            name = key.ToString();
            if (name.StartsWith("Digit_"))
            {
                return name.Substring("Digit_".Length);
            }
            if (name.StartsWith("Pad_"))
            {
                return "Num " + name.Substring("Pad_".Length);
            }
            return name.Replace('_', ' ');
        }
    }
}
