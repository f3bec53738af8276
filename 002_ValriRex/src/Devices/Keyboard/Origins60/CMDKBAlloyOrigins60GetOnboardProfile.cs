/*
 * Rebuilds a Preset from the settings stored in one onboard profile of the keyboard. Execute first
 * reads the profile's two lighting reports and turns each into a keyboard effect. Only when either
 * report's type is 0x08 does it go on to read the profile flags, the key assignment table and, if
 * any assignment is a macro, the macro store. Macro assignments are first stored with the macro's
 * slot number in byte 0 of a placeholder Guid, and GetMacros swaps in the real macro IDs after
 * parsing, so GetKeyAssignments must run before GetMacros. The finished Preset goes to Handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Effects;
using ValriRex.Effects.Keyboard;
using ValriRex.Model;
using ValriRex.Model.Keyboard;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60GetOnboardProfile : CMDKBAlloyOrigins60Base
    {
        /// <summary>
        /// Collects effects, assignments, macros and flags. It is created once per command object,
        /// so a second Execute appends to the same Assignments and Macros lists; Effects is cleared
        /// by GetLightEffect.
        /// </summary>
        public Preset Preset { get; private set; }

        private byte lightingIdx;
        /// <summary>
        /// Effect type byte of the first lighting report, set only by GetLightingTypeIdx.
        /// </summary>
        public byte LightingIdx
        {
            get
            {
                return lightingIdx;
            }
        }
        /// <summary>
        /// Effect type bytes of both lighting reports, filled by GetLightEffect and checked by
        /// Execute for 0x08.
        /// </summary>
        private byte[] lightingIdxs = new byte[2];

        public CMDKBAlloyOrigins60GetOnboardProfile() : base()
        {
            Preset = new Preset();
            // Always reset LED map if we're loading onboard profile, so profile loads faster
            // That way, the only time we load LED map is from loading from flash
            ResetLighting = true;
        }

        /// <summary>
        /// Runs the GetProfile command for the same profile and copies its shortcut-blocking flags;
        /// DisableWinKey is taken from the profile's GameMode flag.
        /// </summary>
        private void GetProfile(SelviTecDevice device)
        {
            CMDKBAlloyOrigins60GetProfile cmd = new CMDKBAlloyOrigins60GetProfile();
            cmd.ProfileID = ProfileID;
            cmd.Execute(device);

            KeyboardPreset keyboard = Preset.Keyboard;
            keyboard.DisableAltF4 = cmd.Profile.DisableAltF4;
            keyboard.DisableAltTab = cmd.Profile.DisableAltTab;
            keyboard.DisableCtrlEsc = cmd.Profile.DisableCtrlEsc;
            keyboard.DisableShiftTab = cmd.Profile.DisableShiftTab;
            keyboard.DisableWinKey = cmd.Profile.GameMode;
        }

        /// <summary>
        /// Maps a table slot to a key by its matrix position Y*6+X, so X=2, Y=3 gives slot 20. It
        /// searches Keys first and FnKeys second, and an unmatched slot gives KeyCode.Void.
        /// </summary>
        private KeyCode GetKeyCode(SelviTecDevice device, int index)
        {
            KeyMap key = device.Keys.FirstOrDefault(o => (o.KeyMatrix.Y * 6 + o.KeyMatrix.X == index));
            if (key == null)
            {
                key = device.FnKeys.FirstOrDefault(o => (o.KeyMatrix.Y * 6 + o.KeyMatrix.X == index));
            }

            if (key != null)
            {
                return key.Key;
            }

            return KeyCode.Void;
        }

        /// <summary>
        /// Section 1 carries a mouse button bit: 0x01 left, 0x02 right, 0x04 middle, 0x08 Previous,
        /// 0x10 Forward. Section 3 carries a scroll step: 0x01 down, 0xFF up. Action 0x03 and any
        /// other code return null, so the slot gets no assignment.
        /// </summary>
        private KeyAssignment GetMouseAssignment(KeyCode key, byte section, byte action)
        {
            switch (section)
            {
                case 1:
                    switch (action)
                    {
                        case 0x03:
                            return null;
                        case 0x01:
                            return new KeyAssignment { Key = key, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.Left };
                        case 0x02:
                            return new KeyAssignment { Key = key, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.Right };
                        case 0x04:
                            return new KeyAssignment { Key = key, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.Middle };
                        case 0x08:
                            return new KeyAssignment { Key = key, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.Previous };
                        case 0x10:
                            return new KeyAssignment { Key = key, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.Forward };
                    }
                    break;
                case 3:
                    switch (action)
                    {
                        case 0x01:
                            return new KeyAssignment { Key = key, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.ScrollDown };
                        case 0xFF:
                            return new KeyAssignment { Key = key, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.ScrollUp };
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Decodes a modifier bit mask plus a key code. When both are set, only the listed pairs
        /// are recognised; for example, modifier 0x03 (0x01 LCtrl plus 0x02 LShift) with key 0x29
        /// means Task Manager. A modifier alone must be a single bit, since combinations such as
        /// 0x05 match no case. A key alone is the FN key for 0xA4 and is otherwise cast straight to
        /// KeyCode. Everything else returns null.
        /// </summary>
        private KeyAssignment GetKeyboardAssignment(KeyCode key, byte modifier, byte keycode)
        {
            if (modifier > 0 && keycode > 0)
            {
                if (modifier == 0x03 && keycode == 0x29)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.LaunchTaskManager };
                }
                else if (modifier == 0x08 && keycode == 0x1B)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.OpenSystemUtilitySettingMenu };
                }
                else if (modifier == 0x08 && keycode == 0x07)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.ShowDesktop };
                }
                else if (modifier == 0x08 && keycode == 0x2B)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.CycleApps };
                }
                else if (modifier == 0x04 && keycode == 0x2B)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.SwitchApps };
                }
                else if (modifier == 0x01 && keycode == 0x1B)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.Cut };
                }
                else if (modifier == 0x01 && keycode == 0x06)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.Copy };
                }
                else if (modifier == 0x01 && keycode == 0x19)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.Paste };
                }
                else if (modifier == 0x01 && keycode == 0x1D)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.WindowsShortcut, WindowsShortcut = WindowsShortcutType.Undo };
                }
            }
            else if (modifier > 0)
            {
                switch (modifier)
                {
                    case 0x01:
                        return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = KeyCode.LCtrl };
                    case 0x02:
                        return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = KeyCode.LShift };
                    case 0x04:
                        return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = KeyCode.LAlt };
                    case 0x08:
                        return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = KeyCode.LWin };
                    case 0x10:
                        return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = KeyCode.RCtrl };
                    case 0x20:
                        return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = KeyCode.RShift };
                    case 0x40:
                        return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = KeyCode.RAlt };
                    case 0x80:
                        return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = KeyCode.RWin };
                }
            }
            else if (keycode > 0)
            {
                if (keycode == 0xA4)
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.FNKey };
                }
                else
                {
                    return new KeyAssignment { Key = key, AssignmentType = AssignmentType.KeyboardFunction, KeyboardFunction = (KeyCode)keycode };
                }
            }            

            return null;
        }

        /// <summary>
        /// Matches a 16-bit code split into low and high bytes. Only the seven listed codes, all
        /// with a zero high byte, map to media functions; any other code gives null.
        /// </summary>
        private KeyAssignment GetMultimediaAssignment(KeyCode key, byte low, byte high)
        {
            if (low == 0xE9 && high == 0x00)
            {
                return new KeyAssignment { Key = key, AssignmentType = AssignmentType.Multimedia, Multimedia = MultimediaType.VolumeUp };
            }
            else if (low == 0xEA && high == 0x00)
            {
                return new KeyAssignment { Key = key, AssignmentType = AssignmentType.Multimedia, Multimedia = MultimediaType.VolumeDown };
            }
            else if (low == 0xE2 && high == 0x00)
            {
                return new KeyAssignment { Key = key, AssignmentType = AssignmentType.Multimedia, Multimedia = MultimediaType.MuteVolume };
            }
            else if (low == 0xCD && high == 0x00)
            {
                return new KeyAssignment { Key = key, AssignmentType = AssignmentType.Multimedia, Multimedia = MultimediaType.PlayPause };
            }
            else if (low == 0xB5 && high == 0x00)
            {
                return new KeyAssignment { Key = key, AssignmentType = AssignmentType.Multimedia, Multimedia = MultimediaType.NextTrack };
            }
            else if (low == 0xB6 && high == 0x00)
            {
                return new KeyAssignment { Key = key, AssignmentType = AssignmentType.Multimedia, Multimedia = MultimediaType.PreviousTrack };
            }
            else if (low == 0xB7 && high == 0x00)
            {
                return new KeyAssignment { Key = key, AssignmentType = AssignmentType.Multimedia, Multimedia = MultimediaType.Stop };
            }
            return null;
        }

        private void GetKeyAssignments(SelviTecDevice device)
        {
            // Uses the same per-profile table as the function-lock lookup: command 0x20 +
            // ProfileID*16, returning 19 reports of 8 eight-byte entries.
            byte cmd = (byte)(0x20 + ProfileID * 16);
            byte count = 0x13;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = count;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            byte type = 0x00;
            byte[] tmp;
            byte[] b = null;
            for (int i = 0; i < count; i++)
            {
                ZeroBuffer(buffer);
                b = device.GetFeatureReport();

                if (b != null)
                {
                    for (int k = 0; k < 8; k++)
                    {
                        // In each entry, byte 0 is the assignment type and bytes 1 to 3 are its
                        // parameters; slot i*8+k is resolved to a key before decoding.
                        type = b[1 + k * 8];

                        KeyAssignment assignment = null;

                        KeyCode key = GetKeyCode(device, i * 8 + k);

                        switch (type)
                        {
                            case 0x01:
                                assignment = GetMouseAssignment(key, b[1 + k * 8 + 1], b[1 + k * 8 + 2]);
                                break;
                            case 0x02:
                                assignment = GetKeyboardAssignment(key, b[1 + k * 8 + 1], b[1 + k * 8 + 2]);
                                break;
                            case 0x03:
                                assignment = GetMultimediaAssignment(key, b[1 + k * 8 + 1], b[1 + k * 8 + 2]);
                                break;
                            case 0x05:
                                assignment = new KeyAssignment { Key = key, AssignmentType = AssignmentType.Disabled };
                                break;
                            case 0x06:
                                // Only the macro slot number is known at this point. It is parked
                                // in byte 0 of a Guid built from a fresh 16-byte array, and
                                // GetMacros later replaces it with the parsed macro's ID.
                                tmp = new byte[16];
                                tmp[0] = b[1 + k * 8 + 1];
                                assignment = new KeyAssignment { Key = key, AssignmentType = AssignmentType.Macro, MacroID = new Guid(tmp) };
                                break;
                            case 0x07:
                                // Function-lock slots take their colour from entry bytes 1 to 3.
                                assignment = new KeyAssignment
                                {
                                    Key = key,
                                    AssignmentType = AssignmentType.FunctionLock,
                                    FunctionLockColor = Color.FromRGB(b[1 + k * 8 + 1], b[1 + k * 8 + 2], b[1 + k * 8 + 3])
                                };
                                break;
                        }

                        // Slots of unhandled types, or whose decoder returned null, add nothing to
                        // the preset.
                        if (assignment != null)
                        {
                            Preset.Keyboard.Assignments.Add(assignment);
                        }
                    }
                }
            }
        }

        private void GetMacros(SelviTecDevice device)
        {
            // The read has two phases: first a fixed 7 reports holding the directory of macro
            // offsets, then the whole store, sized from the last offset.
            byte cmd = (byte)(0x24 + ProfileID * 16);
            int count = 0x07;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            // The report count is written as a 16-bit value at byte 9, unlike the single-byte
            // counts of the other requests.
            Utils.ConvertShort2Bytes(count, buffer, 9);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            byte[] b = null;
            // Reassembly buffer; report i contributes its 64 bytes after byte 0 at offset i*64.
            byte[] allData = new byte[13200];
            List<int> offsetList = new List<int>();
            int size = 0;

            for (int i = 0; i < count; i++)
            {
                System.Threading.Thread.Sleep(5);
                b = device.GetFeatureReport();

                size = 0;
                // Each directory report holds up to 16 four-byte offsets starting at byte 1. A
                // zero or negative value ends that report's list, and the offsets are kept in
                // reading order.
                for (int k = 0; k < 16; k++)
                {
                    size = Utils.BytesToInt(b, 1 + k * 4);
                    if (size <= 0)
                    {
                        break;
                    }

                    offsetList.Add(size);
                }

                Array.Copy(b, 1, allData, i * 64, 64);
            }

            // With no offsets there is no macro to parse, so the second read is skipped.
            if (offsetList.Count == 0)
            {
                return;
            }

            // macro data size
            int dataSize = offsetList.Last() + 8 * 17 * 3;
            // Rounds the store size up to whole 64-byte reports. For example, a last offset of
            // 1024 gives 1024 + 408 = 1432 bytes, which is 22 full reports plus 24 bytes, so 23
            // reports.
            count = dataSize / 64;
            if (dataSize % 64 > 0)
            {
                count++;
            }

            Utils.ZeroBuffer(buffer);
            InitCommand(buffer, cmd);
            Utils.ConvertShort2Bytes(count, buffer, 9);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            // These copies again start at offset 0, so the directory data read earlier into
            // allData is overwritten by this read's first reports.
            for (int i = 0; i < count; i++)
            {
                System.Threading.Thread.Sleep(5);
                b = device.GetFeatureReport();
                Array.Copy(b, 1, allData, i * 64, 64);
            }

            foreach (int o in offsetList)
            {
                // Each macro starts at its offset with a 16-bit item count. Its items follow 8
                // bytes later, 4 bytes each: a 16-bit time, an action code and a flags byte.
                short length = Utils.BytesToShort(allData, o);

                Macro macro = new Macro();

                byte data = 0x00;
                byte press = 0x00;
                int index = 0;

                for (int i = 0; i < length; i++)
                {
                    MacroItem macroItem = new MacroItem();

                    index = o + 8 + i * 4;

                    macroItem.Time = Utils.BytesToUShort(allData, index);

                    // In the flags byte, bits 0x70 choose the item kind (0x10 button, 0x20 wheel,
                    // 0x30 key) and bit 0x80 means press. Items of any other kind are still added,
                    // with only Time set.
                    data = (byte)(allData[index + 3] & 0x70);
                    press = (byte)(allData[index + 3] & 0x80);

                    switch (data)
                    {
                        case 0x10:
                            macroItem.Type = MacroType.Mouse;

                            switch (allData[index + 2])
                            {
                                case 0x03:
                                    break;
                                case 0x01:
                                    // Left
                                    macroItem.Action = (press > 0) ? (int)MacroMouseButton.LeftDown : (int)MacroMouseButton.LeftUp;
                                    break;
                                case 0x02:
                                    // Right
                                    macroItem.Action = (press > 0) ? (int)MacroMouseButton.RightDown : (int)MacroMouseButton.RightUp;
                                    break;
                                case 0x04:
                                    // Middle
                                    macroItem.Action = (press > 0) ? (int)MacroMouseButton.MiddleDown : (int)MacroMouseButton.MiddleUp;
                                    break;
                                case 0x08:
                                    // XButton1
                                    macroItem.Action = (press > 0) ? (int)MacroMouseButton.OtherDown : (int)MacroMouseButton.OtherUp;
                                    // Both extra buttons share OtherDown and OtherUp, so a flag in
                                    // Data tells them apart: 0x10000 here and 0x20000 for the next
                                    // case.
                                    macroItem.Data |= 0x10000;

                                    break;
                                case 0x10:
                                    // XButton2
                                    macroItem.Action = (press > 0) ? (int)MacroMouseButton.OtherDown : (int)MacroMouseButton.OtherUp;
                                    macroItem.Data |= 0x20000;
                                    break;
                            }
                            break;
                        case 0x20:
                            macroItem.Type = MacroType.Mouse;
                            macroItem.Action = (int)MacroMouseButton.Wheel;

                            switch (allData[index + 2])
                            {
                                case 0x01:
                                    // To back
                                    macroItem.Data = 0x780000;
                                    break;
                                case 0xFF:
                                    // To Forward
                                    macroItem.Data = 0xFF880000;
                                    break;
                            }
                            break;
                        case 0x30:
                            macroItem.Type = MacroType.Keyboard;
                            macroItem.Key = (KeyCode)allData[index + 2];

                            if (press > 0)
                            {
                                // Pressing either Alt key is recorded as a system key-down;
                                // releases are always a plain KeyUp.
                                if (macroItem.Key == KeyCode.LAlt || (macroItem.Key == KeyCode.RAlt))
                                {
                                    macroItem.Action = (int)MacroKeyType.SysKeyDown;
                                }
                                else
                                {
                                    macroItem.Action = (int)MacroKeyType.KeyDown;
                                }
                            }
                            else
                            {
                                macroItem.Action = (int)MacroKeyType.KeyUp;
                            }
                            break;
                    }

                    macro.Items.Add(macroItem);
                }

                // Macros are appended in offset order, so the n-th offset becomes macro number n
                // as referenced by assignments.
                Preset.Keyboard.Macros.Add(macro);
            }

            byte id;
            foreach(KeyAssignment assignment in Preset.Keyboard.Assignments)
            {
                if (assignment.AssignmentType == AssignmentType.Macro)
                {
                    // Recovers the slot number parked by GetKeyAssignments; slot 2, for example,
                    // takes the ID of the third parsed macro. An out-of-range number leaves the
                    // placeholder Guid in place.
                    id = assignment.MacroID.ToByteArray()[0];
                    if (id < Preset.Keyboard.Macros.Count)
                    {
                        assignment.MacroID = Preset.Keyboard.Macros[id].ID;
                    }
                }
            }
        }

        /// <summary>
        /// The colour comes from bytes 2 to 4 of the lighting report, right after the type byte.
        /// The effect is built without a key list.
        /// </summary>
        private void GenerateSolidEffect(byte[] buffer)
        {
            KeyboardSolidEffect effect = new KeyboardSolidEffect((IReadOnlyList<KeyMap>)null);
            effect.Color.SetSolidColor(Color.FromRGB(buffer[2], buffer[3], buffer[4]));

            Preset.Keyboard.Effects.Add(effect);
        }

        private void GenerateBreathEffect(byte[] buffer)
        {
        }

        /// <summary>
        /// Only the effect type is used; no parameters are read from the report.
        /// </summary>
        private void GenerateWaveEffect(byte[] buffer)
        {
            KeyboardWaveEffect effect = new KeyboardWaveEffect((IReadOnlyList<KeyMap>)null);
            Preset.Keyboard.Effects.Add(effect);
        }

        private void GenerateSelviTecFlameEffect(byte[] buffer)
        {
            KeyboardBlazeEffect effect = new KeyboardBlazeEffect((IReadOnlyList<KeyMap>)null);
            effect.Color.SetSolidColor(Color.FromRGB(buffer[2], buffer[3], buffer[4]));
            // Byte 58 set to 1 makes the flame colour random.
            effect.Color.IsRandom = (buffer[58] == 1);

            Preset.Keyboard.Effects.Add(effect);
        }

        private void GenerateConfettiEffect(byte[] buffer)
        {
            // Like the wave effect, this takes no parameters from the report.
            KeyboardConfettiEffect effect = new KeyboardConfettiEffect((IReadOnlyList<KeyMap>)null);

            Preset.Keyboard.Effects.Add(effect);
        }

        private void GetLightEffect(SelviTecDevice device)
        {
            Preset.Keyboard.Effects.Clear();

            // Command 0x22 + ProfileID*16 returns two reports, one per lighting slot, each with
            // its effect type in byte 1.
            byte cmd = (byte)(0x22 + ProfileID * 16);
            byte count = 0x02;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = count;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            // Both reports are read before any is decoded, because the playback case sends a new
            // command to the device before the second report would otherwise have been fetched.
            byte[][] reports = new byte[2][];
            for (int i = 0; i < 2; i++)
            {
                reports[i] = device.GetFeatureReport();
            }

            for (int i = 0; i < 2; i++)
            {
                byte[] b = reports[i];

                lightingIdxs[i] = b[1];

                // Types without a case here add no effect but are still recorded in lightingIdxs.
                switch (b[1])
                {
                    case 0x01:
                        // Solid
                        GenerateSolidEffect(b);
                        break;
                    case 0x02:
                        // Breath
                        GenerateBreathEffect(b);
                        break;
                    case 0x03:
                        // Wave
                        GenerateWaveEffect(b);
                        break;
                    case 0x06:
                        // SelviTec Exclusive Flame
                        GenerateSelviTecFlameEffect(b);
                        break;
                    case 0x08:
                        // Playback
                        GeneratePlaybackEffect(device, b[60], b[62]);
                        break;
                    case 0x09:
                        // Confetti
                        GenerateConfettiEffect(b);
                        break;
                }
            }
        }

        private void GeneratePlaybackEffect(SelviTecDevice device, int frameInterval, int frameCount)
        {
            // Command 0x52 + ProfileID*16 asks for frameCount*5 reports, so 10 frames give 50.
            // Each frame is five reports of 16 four-byte entries.
            byte cmd = (byte)(0x52 + ProfileID * 16);
            int count = frameCount * 0x05;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            Utils.ConvertShort2Bytes(count, buffer, 9);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            KeyboardPlaybackEffect effect = new KeyboardPlaybackEffect((IReadOnlyList<KeyMap>)null);
            effect.FrameInterval = frameInterval;

            byte[] b = null;
            List<LightingItem> frame;
            for (int i = 0; i < frameCount; i++)
            {
                frame = new List<LightingItem>();

                for (int j = 0; j < 5; j++)
                {
                    // Sleep a bit is necessary, or we'll get wrong data
                    System.Threading.Thread.Sleep(5);
                    b = device.GetFeatureReport();

                    for (int k = 0; k < 16; k++)
                    {
                        // Entry j*16+k stands for matrix slot Y*6+X, so five reports cover slots 0
                        // to 79. Only Keys is searched, and unmatched slots add no item.
                        KeyMap key = device.Keys.FirstOrDefault(o => (o.KeyMatrix.Y * 6 + o.KeyMatrix.X == j * 16 + k));
                        if (key != null)
                        {
                            LightingItem item = new LightingItem();
                            item.Y = key.Row;
                            item.X= key.Column;
                            // Each entry's colour is in its bytes 1 to 3, which are report bytes
                            // k*4+2 to k*4+4.
                            item.Color = Color.FromRGB(b[k * 4 + 2], b[k * 4 + 3], b[k * 4 + 4]);
                            frame.Add(item);
                        }
                    }
                }

                effect.Frames.Add(frame);
            }

            Preset.Keyboard.Effects.Add(effect);
        }

        public override void Execute(SelviTecDevice device)
        {
            // Get the lighting index to ensure all current lighting effect data
            GetLightEffect(device);

            // Key assignments and macros are fetched only when either lighting slot holds type
            // 0x08; otherwise the Preset carries only effects.
            bool containsMacro = false;

            for (int i = 0; i < lightingIdxs.Length; i++)
            {
                if (lightingIdxs[i] == 0x08)
                {
                    containsMacro = true;
                    break;
                }
            }

            if (containsMacro)
            {
                GetProfile(device);
                GetKeyAssignments(device);

                // Macros are loaded only when the Matches check finds a Macro assignment, since
                // only those carry slot numbers for GetMacros to resolve.
                if (Preset.Keyboard.Assignments.Matches(o => o.AssignmentType == AssignmentType.Macro))
                {
                    GetMacros(device);
                }
            }

            // Handler still receives the Preset when a sub-read stopped early at a failed
            // verification, since each sub-read just returns.
            if (Handler != null)
            {
                Handler(this, Preset);
            }
        }

        /// <summary>
        /// Sends the same two-report lighting request but reads only the first report, storing its
        /// effect type in LightingIdx without building any effects.
        /// </summary>
        public void GetLightingTypeIdx(SelviTecDevice device)
        {
            byte cmd = (byte)(0x22 + ProfileID * 16);
            byte count = 0x02;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = count;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                return;
            }

            byte[] b = device.GetFeatureReport();

            lightingIdx = b[1];
        }
    }
}
