using ValriRex.Common;
using ValriRex.Effects.Keyboard;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// On-screen layouts and the key-table bytes of the Alloy keyboards that have no tables of
    /// their own (Origins, Origins Core, Elite II, Origins 60/65, MK-W100). A layout line lists key
    /// names; "Name:w" gives a width in quarter keys (default 4, one key) and "_w" a gap. Keys are
    /// drawn with a 31-pixel key pitch from (17, 65) like KeyboardAlloyElite's, Row is the line and
    /// Column the key's left edge in whole keys.
    /// </summary>
    internal static class KeyboardLayouts
    {
        const int Pitch = 31;
        const int Left = 17;
        const int Top = 65;

        static readonly string[] FullSize =
        {
            "Escape _4 F1 F2 F3 F4 _2 F5 F6 F7 F8 _2 F9 F10 F11 F12 _1 Print Scroll Pause",
            "Tilde Digit_1 Digit_2 Digit_3 Digit_4 Digit_5 Digit_6 Digit_7 Digit_8 Digit_9 Digit_0 Minus Plus Backspace:8 _1 Insert Home PageUp _1 NumLock Pad_Divide Pad_Multiply Pad_Minus",
            "Tab:6 Q W E R T Y U I O P BracketOpen BracketClose Backslash:6 _1 Delete End PageDown _1 Pad_7 Pad_8 Pad_9 Pad_Plus",
            "Caps:7 A S D F G H J K L Semicolon SingleQuote Enter:9 _14 Pad_4 Pad_5 Pad_6",
            "LShift:9 Z X C V B N M Comma Dot Slash RShift:11 _5 Up _5 Pad_1 Pad_2 Pad_3 Pad_Enter",
            "LCtrl:5 LWin:5 LAlt:5 Space:25 RAlt:5 RWin:5 App:5 RCtrl:5 _1 Left Down Right _1 Pad_0:8 Pad_Dot",
        };

        static readonly string[] Tenkeyless =
        {
            "Escape _4 F1 F2 F3 F4 _2 F5 F6 F7 F8 _2 F9 F10 F11 F12 _1 Print Scroll Pause",
            "Tilde Digit_1 Digit_2 Digit_3 Digit_4 Digit_5 Digit_6 Digit_7 Digit_8 Digit_9 Digit_0 Minus Plus Backspace:8 _1 Insert Home PageUp",
            "Tab:6 Q W E R T Y U I O P BracketOpen BracketClose Backslash:6 _1 Delete End PageDown",
            "Caps:7 A S D F G H J K L Semicolon SingleQuote Enter:9",
            "LShift:9 Z X C V B N M Comma Dot Slash RShift:11 _5 Up",
            "LCtrl:5 LWin:5 LAlt:5 Space:25 RAlt:5 Fn:5 App:5 RCtrl:5 _1 Left Down Right",
        };

        static readonly string[] SixtyFive =
        {
            "Escape Digit_1 Digit_2 Digit_3 Digit_4 Digit_5 Digit_6 Digit_7 Digit_8 Digit_9 Digit_0 Minus Plus Backspace:8 Delete",
            "Tab:6 Q W E R T Y U I O P BracketOpen BracketClose Backslash:6 PageUp",
            "Caps:7 A S D F G H J K L Semicolon SingleQuote Enter:9 PageDown",
            "LShift:9 Z X C V B N M Comma Dot Slash RShift:7 Up End",
            "LCtrl:5 LWin:5 LAlt:5 Space:25 RAlt Fn RCtrl Left Down Right",
        };

        static readonly string[] Sixty =
        {
            "Escape Digit_1 Digit_2 Digit_3 Digit_4 Digit_5 Digit_6 Digit_7 Digit_8 Digit_9 Digit_0 Minus Plus Backspace:8",
            "Tab:6 Q W E R T Y U I O P BracketOpen BracketClose Backslash:6",
            "Caps:7 A S D F G H J K L Semicolon SingleQuote Enter:9",
            "LShift:9 Z X C V B N M Comma Dot Slash RShift:11",
            "LCtrl:5 LWin:5 LAlt:5 Space:25 RAlt:5 Fn:5 App:5 RCtrl:5",
        };

        /// <summary>
        /// Full-size 104 keys (Origins, Elite II, MK-W100).
        /// </summary>
        public static List<KeyMap> CreateFullSize() { return Create(FullSize); }

        /// <summary>
        /// 87 keys without number pad (Origins Core).
        /// </summary>
        public static List<KeyMap> CreateTenkeyless() { return Create(Tenkeyless); }

        /// <summary>
        /// 68 keys (Origins 65).
        /// </summary>
        public static List<KeyMap> CreateSixtyFive() { return Create(SixtyFive); }

        /// <summary>
        /// 61 keys (Origins 60).
        /// </summary>
        public static List<KeyMap> CreateSixty() { return Create(Sixty); }

        static List<KeyMap> Create(string[] lines)
        {
            var keys = new List<KeyMap>();
            for (int row = 0; row < lines.Length; row++)
            {
                int x = 0;
                foreach (var item in lines[row].Split(' '))
                {
                    var parts = item.Split(':');
                    if (parts[0].StartsWith("_"))
                    {
                        x += int.Parse(parts[0].Substring(1));
                        continue;
                    }
                    int width = parts.Length > 1 ? int.Parse(parts[1]) : 4;
                    var code = (KeyCode)Enum.Parse(typeof(KeyCode), parts[0]);
                    keys.Add(new KeyMap(code, Left + x * Pitch / 4, Top + row * 32, width * Pitch / 4 - 8, 25, row, x / 4));
                    x += width;
                }
            }
            return keys;
        }

        /// <summary>
        /// Numbers the keys in list order: the LED index i goes into LEDMatrix as (i % 16, i / 16)
        /// and the key-table index into KeyMatrix as (i % 6, i / 6), the Y * 6 + X rule of the
        /// Origins 60/65 commands. Fn-layer keys (Fn_ codes) get the table indexes after the keys.
        /// </summary>
        public static List<KeyMap> NumberSequentially(List<KeyMap> keys)
        {
            var fnKeys = new List<KeyMap>();
            for (int i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                key.LEDMatrix.X = (byte)(i % 16);
                key.LEDMatrix.Y = (byte)(i / 16);
                key.KeyMatrix.X = (byte)(i % 6);
                key.KeyMatrix.Y = (byte)(i / 6);

                KeyCode fnCode;
                if (Enum.TryParse("Fn_" + key.Key, out fnCode))
                {
                    var fn = new KeyMap(fnCode, key.Position.X, key.Position.Y, key.Size.Width, key.Size.Height, key.Row, key.Column);
                    fnKeys.Add(fn);
                }
            }
            for (int i = 0; i < fnKeys.Count; i++)
            {
                int index = keys.Count + i;
                fnKeys[i].KeyMatrix.X = (byte)(index % 6);
                fnKeys[i].KeyMatrix.Y = (byte)(index / 6);
            }
            return fnKeys;
        }

        /// <summary>
        /// Gives each key its cell of the shared 144-slot LED map (KeyLEDMatrixTable, index Y * 8 +
        /// X) and of the key switch matrix (KeyMatrixTable, index X + Y * 10). A key missing from
        /// either table is dropped from the list, since it could be neither lit nor remapped.
        /// </summary>
        public static void NumberByMatrixTables(List<KeyMap> keys)
        {
            var leds = new KeyLEDMatrixTable();
            var matrix = new KeyMatrixTable();
            keys.RemoveAll(o => leds.GetKeyMatrix(o.Key) == null || matrix.GetKeyMatrix(o.Key) == null);
            foreach (var key in keys)
            {
                var led = leds.GetKeyMatrix(key.Key);
                var km = matrix.GetKeyMatrix(key.Key);
                key.LEDMatrix.X = led.X;
                key.LEDMatrix.Y = led.Y;
                key.KeyMatrix.X = km.X;
                key.KeyMatrix.Y = km.Y;
            }
        }

        /// <summary>
        /// One R, G, B triplet per LED index, taken from the key colours (live lighting) or from the
        /// lighting item at each key's Column and Row (a sync frame, frame not null).
        /// </summary>
        public static byte[][] ToColors(IList<KeyMap> keys, List<LightingItem> frame, int count, Func<KeyMap, int> ledIndex)
        {
            var rgb = new byte[count][];
            for (int i = 0; i < count; i++)
            {
                rgb[i] = new byte[3];
            }
            lock (keys)
            {
                foreach (var key in keys)
                {
                    int index = ledIndex(key);
                    if (index < 0 || index >= count)
                    {
                        continue;
                    }
                    var color = key.Color;
                    if (frame != null)
                    {
                        var item = frame.FirstOrDefault(o => o.X == key.Column && o.Y == key.Row);
                        if (item == null)
                        {
                            continue;
                        }
                        color = item.Color;
                    }
                    rgb[index][0] = color.R;
                    rgb[index][1] = color.G;
                    rgb[index][2] = color.B;
                }
            }
            return rgb;
        }

        /// <summary>
        /// The first reactive effect the onboard profile can hold (Explosion, Fade or Blaze), its
        /// speed scaled from MinInterval..MaxInterval onto 0..255, and its colour, as
        /// KeyboardAlloyFPS.FlushSyncFramesToDevice derives them. None when the preset has none.
        /// </summary>
        public static OnboardTriggerEffect GetTriggerEffect(List<KeyboardEffect> effects, out byte speed, out ColorItem color)
        {
            speed = 0;
            color = null;
            var effect = effects.FirstOrDefault(o => o.Type == KeyboardEffectType.TriggeredExplosion || o.Type == KeyboardEffectType.TriggeredFade || o.Type == KeyboardEffectType.TriggeredBlaze);
            if (effect == null)
            {
                return OnboardTriggerEffect.None;
            }

            float x = Math.Max(0, effect.Speed - effect.MinInterval);
            float y = effect.MaxInterval - effect.MinInterval;
            speed = (byte)Math.Min(0xFF, y > 0 ? x / y * 255 : 0);
            color = effect.Color;
            switch (effect.Type)
            {
                case KeyboardEffectType.TriggeredExplosion:
                    return OnboardTriggerEffect.Explosion;
                case KeyboardEffectType.TriggeredFade:
                    return OnboardTriggerEffect.Fade;
                default:
                    return OnboardTriggerEffect.SelviTecFlame;
            }
        }

        /// <summary>
        /// Builds the key table of the Origins protocol (count entries): each key's entry at its index
        /// (Fn-layer keys included), in the encoding CMDKBAlloyOrigins60GetOnboardProfile reads
        /// back. Keys keep their own code unless an assignment says otherwise. Macros referenced by
        /// assignments are collected into macros; an entry names the macro by its slot there.
        /// </summary>
        public static byte[][] BuildKeyTable(IList<KeyMap> keys, IEnumerable<KeyAssignment> assignments, List<Macro> presetMacros, List<Macro> macros, int count, int entrySize, Func<KeyMap, int> keyIndex)
        {
            var table = new byte[count][];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = new byte[entrySize];
            }

            List<KeyMap> keyList;
            lock (keys)
            {
                keyList = keys.ToList();
            }
            foreach (var key in keyList)
            {
                int index = keyIndex(key);
                if (index >= 0 && index < table.Length && (int)key.Key < 0x100)
                {
                    SetKeyCode(table[index], key.Key);
                }
            }

            foreach (var ka in assignments)
            {
                var key = keyList.FirstOrDefault(o => o.Key == ka.Key);
                if (key == null)
                {
                    continue;
                }
                int index = keyIndex(key);
                if (index < 0 || index >= table.Length)
                {
                    continue;
                }
                var entry = table[index];
                switch (ka.AssignmentType)
                {
                    case AssignmentType.KeyboardFunction:
                        if (ka.KeyboardFunction != KeyCode.Void)
                        {
                            Array.Clear(entry, 0, entry.Length);
                            SetKeyCode(entry, ka.KeyboardFunction);
                        }
                        break;
                    case AssignmentType.FNKey:
                        Array.Clear(entry, 0, entry.Length);
                        SetKeyCode(entry, KeyCode.Fn);
                        break;
                    case AssignmentType.MouseFunction:
                        SetMouse(entry, ka.MouseFunction);
                        break;
                    case AssignmentType.Multimedia:
                        SetMultimedia(entry, ka.Multimedia);
                        break;
                    case AssignmentType.WindowsShortcut:
                        SetShortcut(entry, ka.WindowsShortcut);
                        break;
                    case AssignmentType.Macro:
                        int slot = presetMacros.FindIndex(o => o.ID.Equals(ka.MacroID));
                        if (slot >= 0)
                        {
                            var macro = presetMacros[slot];
                            if (!macros.Contains(macro))
                            {
                                macros.Add(macro);
                            }
                            Array.Clear(entry, 0, entry.Length);
                            entry[0] = 0x06;
                            entry[1] = (byte)macros.IndexOf(macro);
                        }
                        break;
                    case AssignmentType.FunctionLock:
                        // The lock key carries its colour and 0x81 at byte 4, so it needs the
                        // 8-byte entries of the Origins 60/65.
                        if (entry.Length >= 8)
                        {
                            Array.Clear(entry, 0, entry.Length);
                            entry[0] = 0x07;
                            entry[1] = ka.FunctionLockColor.R;
                            entry[2] = ka.FunctionLockColor.G;
                            entry[3] = ka.FunctionLockColor.B;
                            entry[4] = 0x81;
                        }
                        break;
                    case AssignmentType.Open:
                    case AssignmentType.Disabled:
                        Array.Clear(entry, 0, entry.Length);
                        entry[0] = 0x05;
                        break;
                }
            }
            return table;
        }

        /// <summary>
        /// Type 0x02: modifier bits in byte 1 (LCtrl 0x01 to RWin 0x80), key code in byte 2, 0xA4
        /// for Fn.
        /// </summary>
        static void SetKeyCode(byte[] entry, KeyCode code)
        {
            entry[0] = 0x02;
            if (code >= KeyCode.LCtrl && code <= KeyCode.RWin)
            {
                entry[1] = (byte)(1 << (code - KeyCode.LCtrl));
            }
            else if (code == KeyCode.Fn)
            {
                entry[2] = 0xA4;
            }
            else
            {
                entry[2] = (byte)code;
            }
        }

        /// <summary>
        /// Type 0x01: section 1 with the button bit, or section 3 with 0x01 (down) or 0xFF (up) for
        /// the wheel. A double click has no code and leaves the key as it is.
        /// </summary>
        static void SetMouse(byte[] entry, MouseFunctionType function)
        {
            byte section = 1;
            byte action;
            switch (function)
            {
                case MouseFunctionType.Left: action = 0x01; break;
                case MouseFunctionType.Right: action = 0x02; break;
                case MouseFunctionType.Middle: action = 0x04; break;
                case MouseFunctionType.Previous: action = 0x08; break;
                case MouseFunctionType.Forward: action = 0x10; break;
                case MouseFunctionType.ScrollDown: section = 3; action = 0x01; break;
                case MouseFunctionType.ScrollUp: section = 3; action = 0xFF; break;
                default: return;
            }
            Array.Clear(entry, 0, entry.Length);
            entry[0] = 0x01;
            entry[1] = section;
            entry[2] = action;
        }

        /// <summary>
        /// Type 0x03 with the consumer usage in bytes 1-2. The microphone and mute-all actions are
        /// run by the app (SelviTecKeyboardDevice.OnKeyReceived), so those keys send nothing.
        /// </summary>
        static void SetMultimedia(byte[] entry, MultimediaType multimedia)
        {
            byte usage;
            switch (multimedia)
            {
                case MultimediaType.VolumeUp: usage = 0xE9; break;
                case MultimediaType.VolumeDown: usage = 0xEA; break;
                case MultimediaType.MuteVolume: usage = 0xE2; break;
                case MultimediaType.PlayPause: usage = 0xCD; break;
                case MultimediaType.NextTrack: usage = 0xB5; break;
                case MultimediaType.PreviousTrack: usage = 0xB6; break;
                case MultimediaType.Stop: usage = 0xB7; break;
                case MultimediaType.MicVolumeUp:
                case MultimediaType.MicVolumeDown:
                case MultimediaType.MuteMic:
                case MultimediaType.MuteAll:
                    Array.Clear(entry, 0, entry.Length);
                    entry[0] = 0x05;
                    return;
                default: return;
            }
            Array.Clear(entry, 0, entry.Length);
            entry[0] = 0x03;
            entry[1] = usage;
        }

        /// <summary>
        /// Type 0x02 with modifier bits and a key code: the pairs the onboard-profile reader maps
        /// back to shortcuts, and Alt+F4 for CloseApps.
        /// </summary>
        static void SetShortcut(byte[] entry, WindowsShortcutType shortcut)
        {
            byte modifier;
            KeyCode key;
            switch (shortcut)
            {
                case WindowsShortcutType.LaunchTaskManager: modifier = 0x03; key = KeyCode.Escape; break;
                case WindowsShortcutType.OpenSystemUtilitySettingMenu: modifier = 0x08; key = KeyCode.X; break;
                case WindowsShortcutType.ShowDesktop: modifier = 0x08; key = KeyCode.D; break;
                case WindowsShortcutType.CycleApps: modifier = 0x08; key = KeyCode.Tab; break;
                case WindowsShortcutType.SwitchApps: modifier = 0x04; key = KeyCode.Tab; break;
                case WindowsShortcutType.CloseApps: modifier = 0x04; key = KeyCode.F4; break;
                case WindowsShortcutType.Cut: modifier = 0x01; key = KeyCode.X; break;
                case WindowsShortcutType.Copy: modifier = 0x01; key = KeyCode.C; break;
                case WindowsShortcutType.Paste: modifier = 0x01; key = KeyCode.V; break;
                case WindowsShortcutType.Undo: modifier = 0x01; key = KeyCode.Z; break;
                default: return;
            }
            Array.Clear(entry, 0, entry.Length);
            entry[0] = 0x02;
            entry[1] = modifier;
            entry[2] = (byte)key;
        }
    }
}
