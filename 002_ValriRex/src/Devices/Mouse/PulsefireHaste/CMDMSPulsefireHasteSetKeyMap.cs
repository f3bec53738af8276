/*
 * Writes the mouse button assignments and the macros they need to the device. Execute copies the
 * preset's valid assignments and fills one slot table with four bytes per button. It gathers every
 * macro a slot points to into a CMDMSPulsefireHasteSetMacro command, whether the macro comes from
 * the preset or is built here for a Windows shortcut. It then sends the start command (0x51 in AP
 * mode, 0x21 otherwise), the slot table, an AA55 end marker and command 2 with the same marker,
 * and runs the macro command last. GetKeyCode turns a keyboard key into the 16-bit value a
 * keyboard slot stores.
 */
using ValriRex.Common;
using ValriRex.Model;
using ValriRex.Model.Mouse;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Devices.Mouse.PulsefireHaste
{
    public class CMDMSPulsefireHasteSetKeyMap : CMDMSPulsefireHasteBase
    {
        #region Properties

        /// <summary>
        /// Must be set before Execute, which reads its Assignments and Macros; the internal setter
        /// means only code in this assembly can assign it.
        /// </summary>
        public MousePreset Settings { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// Packs a key into the 16-bit value a keyboard slot stores. Keys in the two ranges below
        /// go in the high byte and the eight modifiers set one bit in the low byte. Any other key
        /// gives 0, which leaves the slot's value bytes zero.
        /// </summary>
        ushort GetKeyCode(KeyCode key)
        {
            ushort ret = 0;
            // Codes 4 to 101 are shifted into the high byte, e.g. code 4 becomes 0x0400 and code
            // 101 becomes 0x6500; the 0xFF mask changes nothing in this range.
            if((int)key >= 4 && (int)key <= 101)
            {
                ret = (ushort)((int)key & 0xFF);
                ret <<= 8;
                return ret;
            }
            // Codes 135 to 139 and 144 to 145 are packed the same way, e.g. 135 (0x87) becomes
            // 0x8700.
            if(((int)key >= 135 && (int)key <= 139) || ((int)key >= 144 && (int)key <= 145))
            {
                ret = (ushort)((int)key & 0xFF);
                ret <<= 8;
                return ret;
            }
            // For keys not caught above, each modifier maps to one bit: LCtrl 1, LShift 2, LAlt 4,
            // LWin 8, then the right-hand ones 16 to 128. A modifier value therefore stays in the
            // low byte and never equals a packed key, whose low byte is 0.
            switch (key)
            {
                case KeyCode.LCtrl:
                    ret = 1;
                    break;
                case KeyCode.LShift:
                    ret = 2;
                    break;
                case KeyCode.LAlt:
                    ret = 4;
                    break;
                case KeyCode.LWin:
                    ret = 8;
                    break;
                case KeyCode.RCtrl:
                    ret = 16;
                    break;
                case KeyCode.RShift:
                    ret = 32;
                    break;
                case KeyCode.RAlt:
                    ret = 64;
                    break;
                case KeyCode.RWin:
                    ret = 128;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Builds the whole slot table before sending anything, so the assignment loop does no
        /// device traffic. The send order is start command, slot table, end marker, command 2, then
        /// macros. If the start command is not acknowledged, the method returns and neither the
        /// slot table nor the macros are sent.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            //记录一下当前8个键
            byte[] map = device.CreateBuffer();
            // Same length as the device buffer; it keeps the finished slot table while map is
            // cleared and reused for the start command.
            byte[] map1 = new byte[map.Length];
            //要设置的宏
            CMDMSPulsefireHasteSetMacro cmd = new CMDMSPulsefireHasteSetMacro();
            // The macro command is created up front so each slot can take its macro's index from
            // cmd.Macros.Count; it uses the same AP mode as this command.
            cmd.IsApMode = IsApMode;

            // Cleared with Utils.ZeroBuffer, not the base ZeroBuffer, so byte 0 is not set to
            // 0x07; a button with no assignment keeps an all-zero slot.
            Utils.ZeroBuffer(map);

            // Offset of the current button's slot; each pass sets it from the button's base offset
            // and then adds 1.
            int startPos = 0;


            // Holds the macro the current slot needs. After the type switch it is non-null only
            // for macro and shortcut assignments, and it is reset to null once appended.
            Macro setMacro = null;

            List<KeyAssignment> keyInfo = new List<KeyAssignment>();

            // The assignments are copied into a new list, so removing invalid entries and adding
            // defaults below leave Settings.Assignments unchanged.
            keyInfo.AddRange(Settings.Assignments);
            // Keeps only assignments that Utils.IsValidKeyAssignment accepts against the preset's
            // macros; List.RemoveAll keeps the order of the rest.
            keyInfo.RemoveAll(o => !Utils.IsValidKeyAssignment(o, Settings.Macros));

            // Only mouse-function assignments count here, so a left button mapped to a keyboard
            // key leaves ka1 null.
            KeyAssignment ka1 = keyInfo.FirstOrDefault(o => o.Key == KeyCode.MouseButtonLeft && o.AssignmentType == AssignmentType.MouseFunction);
            KeyAssignment ka2 = keyInfo.FirstOrDefault(o => o.Key == KeyCode.MouseButtonRight && o.AssignmentType == AssignmentType.MouseFunction);

            // When exactly one of the two main buttons has a mouse function, the other is added:
            // e.g. if only left is assigned, right gets a left click. ka2 is then non-null and ka1
            // too, so the next check does nothing. With neither or both assigned, nothing is
            // added.
            if (ka1 != null && ka2 == null)
            {
                ka2 = new KeyAssignment() { AssignmentType = AssignmentType.MouseFunction, Key = KeyCode.MouseButtonRight, MouseFunction = MouseFunctionType.Left };
                keyInfo.Add(ka2);
            }

            if (ka2 != null && ka1 == null)
            {
                // The mirror case: when only right is assigned, left gets a right click.
                ka1 = new KeyAssignment() { AssignmentType = AssignmentType.MouseFunction, Key = KeyCode.MouseButtonLeft, MouseFunction = MouseFunctionType.Right };
                keyInfo.Add(ka1);
            }
            // Each assignment writes into its button's slot, and a second assignment for the same
            // button writes into the same slot. Defaults added above come after the preset's own
            // entries.
            foreach (var ka in keyInfo)
            {
                //左键
                if (ka.Key == KeyCode.MouseButtonLeft)
                {
                    // Base offsets step by 4 per button: left 0, right 4, middle 8, back 12,
                    // forward 16, DPI 20.
                    startPos = 0;
                }

                //右键
                if (ka.Key == KeyCode.MouseButtonRight)
                {
                    startPos = 4;
                }

                //中键
                if (ka.Key == KeyCode.MouseButtonMiddle)
                {
                    startPos = 8;
                }

                //Back
                if (ka.Key == KeyCode.MouseButtonBack)
                {
                    startPos = 12;
                }

                //Forward
                if (ka.Key == KeyCode.MouseButtonForward)
                {
                    startPos = 16;
                }

                //DPI
                if (ka.Key == KeyCode.MouseButtonDPI)
                {
                    startPos = 20;
                }

                // The slot starts one past the base, so left uses bytes 1 to 4 and DPI uses 21 to
                // 24. Within a slot, the first byte is the type, the next two are the value, and
                // the fourth is set to 1 only for macros. Types written are 0x01 mouse, 0x02
                // keyboard, 0x03 media, 0x05 for DPI or disabled, and 0x06 macro.
                startPos++;

                //填充数据
                switch (ka.AssignmentType)
                {
                    // Keyboard type 0x02; GetKeyCode's 16-bit value fills the two bytes after it,
                    // which for the left button are bytes 2 and 3.
                    case AssignmentType.KeyboardFunction:
                        {
                            map[startPos] = 0x02;
                            Utils.ConvertShort2Bytes(GetKeyCode(ka.KeyboardFunction), map, startPos + 1);
                        }
                        break;
                    case AssignmentType.MouseFunction:
                        {
                            // Mouse type 0x01. The next byte picks a group: 0x01 for buttons, with
                            // a bit in the byte after it (left 0x01, right 0x02, middle 0x04,
                            // previous 0x08, forward 0x10). 0x03 is for scrolling, with 0x01 up
                            // and 0xFF down. 0x02 is for double click, which leaves the last value
                            // byte 0. Functions not listed keep only the type byte.
                            map[startPos] = 0x01;
                            switch (ka.MouseFunction)
                            {
                                case MouseFunctionType.Left:
                                    {
                                        map[startPos + 1] = 0x01;
                                        map[startPos + 2] = 0x01;
                                    }
                                    break;
                                case MouseFunctionType.Right:
                                    {
                                        map[startPos + 1] = 0x01;
                                        map[startPos + 2] = 0x02;
                                    }
                                    break;
                                case MouseFunctionType.Middle:
                                    {
                                        map[startPos + 1] = 0x01;
                                        map[startPos + 2] = 0x04;
                                    }
                                    break;
                                case MouseFunctionType.Previous:
                                    {
                                        map[startPos + 1] = 0x01;
                                        map[startPos + 2] = 0x08;
                                    }
                                    break;
                                case MouseFunctionType.Forward:
                                    {
                                        map[startPos + 1] = 0x01;
                                        map[startPos + 2] = 0x10;
                                    }
                                    break;
                                case MouseFunctionType.DPI:
                                    {
                                        // The DPI functions overwrite the 0x01 type with 0x05 and
                                        // put their code in the next byte: 0x55 here, 0x53 to
                                        // increase, 0x54 to decrease.
                                        map[startPos] = 0x05;
                                        map[startPos + 1] = 0x55;
                                    }
                                    break;

                                case MouseFunctionType.ScrollUp:
                                    {
                                        map[startPos + 1] = 0x03;
                                        map[startPos + 2] = 0x01;
                                    }
                                    break;
                                case MouseFunctionType.ScrollDown:
                                    {
                                        map[startPos + 1] = 0x03;
                                        map[startPos + 2] = 0xFF;
                                    }
                                    break;
                                case MouseFunctionType.DoubleClick:
                                    {
                                        map[startPos + 1] = 0x02;
                                    }
                                    break;
                                case MouseFunctionType.DPIIncrease:
                                    {
                                        map[startPos] = 0x05;
                                        map[startPos + 1] = 0x53;
                                    }
                                    break;
                                case MouseFunctionType.DPIDecrease:
                                    {
                                        map[startPos] = 0x05;
                                        map[startPos + 1] = 0x54;
                                    }
                                    break;
                            }

                        }
                        break;
                    case AssignmentType.Multimedia:
                        {
                            // Media type 0x03, followed by a 16-bit code for each listed media
                            // key. The four mic and mute-all entries get no code; they are written
                            // as type 0x05 with 0x03, the same pair used for Open and Disabled
                            // below. Unlisted media values keep only the type byte.
                            map[startPos] = 0x03;
                            switch (ka.Multimedia)
                            {
                                case MultimediaType.VolumeUp:
                                    {
                                        Utils.ConvertShort2Bytes(0x00e9, map, startPos + 1);
                                    }
                                    break;
                                case MultimediaType.VolumeDown:
                                    {
                                        Utils.ConvertShort2Bytes(0x00ea, map, startPos + 1);
                                    }
                                    break;
                                case MultimediaType.MuteVolume:
                                    {
                                        Utils.ConvertShort2Bytes(0x00e2, map, startPos + 1);
                                    }
                                    break;
                                case MultimediaType.MicVolumeUp:
                                case MultimediaType.MicVolumeDown:
                                case MultimediaType.MuteMic:
                                case MultimediaType.MuteAll:
                                    {
                                        map[startPos] = 0x05;
                                        map[startPos + 1] = 0x03;
                                    }
                                    break;
                                case MultimediaType.PlayPause:
                                    {
                                        Utils.ConvertShort2Bytes(0x00cd, map, startPos + 1);
                                    }
                                    break;
                                case MultimediaType.NextTrack:
                                    {
                                        Utils.ConvertShort2Bytes(0x00b5, map, startPos + 1);
                                    }
                                    break;
                                case MultimediaType.PreviousTrack:
                                    {
                                        Utils.ConvertShort2Bytes(0x00b6, map, startPos + 1);
                                    }
                                    break;
                                case MultimediaType.Stop:
                                    {
                                        Utils.ConvertShort2Bytes(0x00b7, map, startPos + 1);
                                    }
                                    break;
                            }

                        }
                        break;
                    // Macro type 0x06. The macro is looked up by ID in the preset, and its play
                    // mode goes in the second value byte: once leaves it 0, repeat sets 2 and
                    // hold-repeat sets 3. The first value byte, the macro's index, and the fourth
                    // slot byte are written after the switch.
                    case AssignmentType.Macro:
                        {
                            //带宏的

                            map[startPos] = 0x06;
                            //查找该宏
                            setMacro = Settings.Macros.First(o => o.ID == ka.MacroID);

                            if (setMacro == null)
                            {
                                map[startPos] = 0x00;
                            }
                            else
                            {
                                switch (setMacro.PlayMode)
                                {
                                    case MacroPlayMode.Once:
                                        {
                                            //什么也不做
                                        }
                                        break;
                                    case MacroPlayMode.Repeat:
                                        {
                                            map[startPos + 2] = 0x02;
                                        }
                                        break;
                                    case MacroPlayMode.HoldRepeat:
                                        {
                                            map[startPos + 2] = 0x03;
                                        }
                                        break;
                                }
                            }

                        }
                        break;
                    // A Windows shortcut is also sent as a macro slot of type 0x06, using a macro
                    // built here from 50 ms keyboard steps. It presses the modifier with
                    // SYSKEYDOWN, presses and releases the key with DOWN and UP, then lifts the
                    // modifier with SYSKEYUP; e.g. Copy is LCtrl down, C down, C up, LCtrl up. Its
                    // play mode byte stays 0. A shortcut not listed gets an empty macro, which is
                    // still appended.
                    case AssignmentType.WindowsShortcut:
                        {
                            map[startPos] = 0x06;
                            setMacro = new Macro();
                            switch (ka.WindowsShortcut)
                            {
                                // Two modifiers are held, LCtrl then LShift, and released in
                                // reverse order after Escape.
                                case WindowsShortcutType.LaunchTaskManager:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LCtrl, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LShift, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.Escape, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.Escape, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LShift, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LCtrl, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.OpenSystemUtilitySettingMenu:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LWin, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.X, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.X, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LWin, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.ShowDesktop:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LWin, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.D, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.D, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LWin, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.CycleApps:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LWin, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.Tab, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.Tab, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LWin, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.SwitchApps:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LAlt, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.Tab, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.Tab, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LAlt, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.CloseApps:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LAlt, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.F4, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.F4, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LAlt, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.Cut:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LCtrl, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.X, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.X, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LCtrl, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.Copy:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LCtrl, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.C, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.C, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LCtrl, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.Paste:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LCtrl, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.V, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.V, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LCtrl, Time = 50 });
                                    }
                                    break;
                                case WindowsShortcutType.Undo:
                                    {
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYDOWN, Key = KeyCode.LCtrl, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.DOWN, Key = KeyCode.Z, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.UP, Key = KeyCode.Z, Time = 50 });
                                        setMacro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = (int)MacroKeyboardAction.SYSKEYUP, Key = KeyCode.LCtrl, Time = 50 });
                                    }
                                    break;
                            }

                        }
                        break;
                    // Open and Disabled both write type 0x05 with 0x03, the same bytes as the mic
                    // entries above.
                    case AssignmentType.Open:
                    case AssignmentType.Disabled:
                        {
                            map[startPos] = 0x05;
                            map[startPos + 1] = 0x03;
                        }
                        break;

                }

                // Appends the slot's macro to cmd. The first value byte gets cmd.Macros.Count
                // before the add, so the first macro is index 0, the second 1 and so on, and the
                // fourth slot byte is set to 1. Shortcut macros and preset macros share this one
                // numbering, in assignment order.
                if (setMacro != null)
                {
                    map[startPos + 1] = (byte)cmd.Macros.Count;
                    map[startPos + 3] = 0x01;
                    cmd.Macros.Add(setMacro);
                    // Reset so a later non-macro assignment does not append this macro again.
                    setMacro = null;
                }

            }





            //backup
            System.Array.Copy(map, map1, map.Length);

            //发送键位
            ZeroBuffer(map);
            // The finished table was saved to map1 and map was cleared with the base ZeroBuffer.
            // This report therefore starts 0x07, 0x04, then the start code chosen by IsApMode,
            // with byte 9 set to 1 as in the other requests of this command family.
            map[1] = 0x04;
            map[2] = (byte)(IsApMode ? 0x51 :  0x21);
            map[9] = 1;

            //重置等待
            device.RequestAck();
            device.SetFeatureReport(map);
            device.WaitAck();
            // Without an echo of the start code and byte 4 set to 1, the method returns here; the
            // slot table, end marker, command 2 and macros are not sent.
            if(!VerifyCommandAsyc(device, map[2]))
            {
                return;
            }

            //发送数据
            System.Array.Copy(map1, map, map.Length);
            // The slot table, restored from map1, goes out as its own report. Its acknowledgement
            // is only waited on, not checked, so the end marker follows either way.
            device.RequestAck();
            device.SetFeatureReport(map);
            device.WaitAck();

            //发送结束命令 AA55
            ZeroBuffer(map);
            // The end marker takes the last two bytes of a report that is otherwise zero, apart
            // from the 0x07 ZeroBuffer puts in byte 0.
            map[map.Length - 2] = 0xAA;
            map[map.Length - 1] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(map);
            device.WaitAck();


            //发数据命令2福
            InitCommand(map, 2);
            // Command 2 ends with the same AA55. The marker is written after InitCommand because
            // InitCommand clears the whole buffer.
            map[map.Length - 2] = 0xAA;
            map[map.Length - 1] = 0x55;
            device.RequestAck();
            device.SetFeatureReport(map);
            device.WaitAck();
            // The result is ignored, so the macro command runs next whether or not command 2 was
            // acknowledged, even when cmd.Macros is empty.
            VerifyCommandAsyc(device, 0x02);

            //发送宏
            cmd.Execute(device);
        }
        #endregion
    }
}
