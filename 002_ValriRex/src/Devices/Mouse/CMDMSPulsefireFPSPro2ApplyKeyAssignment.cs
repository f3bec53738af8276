/*
 * Writes the six button mappings of the preset in Setting to the device and, for buttons bound to
 * a macro or to scrolling, uploads that macro's steps. Execute walks buttons 0 to 5 in order. For
 * each one, FillDefaultButton writes the button's default into a 0xD4 report and finds its
 * assignment. FillButtonAssignment then overwrites that default, and VerifyLeftRightButtons
 * adjusts the two primary buttons. Macro steps are grouped by SortMacros, encoded as 10-byte
 * entries through FillMacroKeyboard, FillModifier and FillMacroMouse, sent six per 0xD6 report,
 * and closed by a 0xD5 report with the entry count and play mode. Every report is followed by a
 * sleep, and a button's macro upload finishes before the next button's 0xD4 report is built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ValriRex.Common;
using ValriRex.Macros;
using ValriRex.Model;
using ValriRex.Model.Mouse;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Setting must be assigned before Execute runs; when it is null, Execute returns without
    /// sending anything.
    /// </summary>
    public class CMDMSPulsefireFPSPro2ApplyKeyAssignment : CMDMSPulsefireFPSPro2Base
    {
        public MousePreset Setting { get; set; }

        public CMDMSPulsefireFPSPro2ApplyKeyAssignment()
        {
            ResetLighting = true;
        }

        /// <summary>
        /// Splits a macro into runs of consecutive steps, each run becoming one MacroRenderItem,
        /// and returns the runs in order. Each step is the value returned by Clone, and the Time
        /// shift is written to that value.
        /// </summary>
        private List<MacroRenderItem> SortMacros(Macro macro)
        {
            var result = new List<MacroRenderItem>();
            MacroRenderItem mri = null;

            for (var i = 0; i < macro.Items.Count; i++)
            {
                var m = macro.Items[i].Clone();
                // Each step takes the Time of the step after it, and the last step keeps its own;
                // times 0, 30, 50 become 30, 50, 50.
                if (i < macro.Items.Count - 1)
                {
                    m.Time = macro.Items[i + 1].Time;
                }

                if (m.Type == MacroType.Mouse)
                {
                    // A group is opened by the first mouse step after the previous group closed,
                    // so its Type comes from that first step only.
                    if (mri == null)
                    {
                        mri = new MacroRenderItem
                        {
                            Type = MacroRenderType.Mouse
                        };
                        mri.Action = MacroActionType.None;
                        result.Add(mri);
                    }

                    // Once a group is open, mouse and keyboard steps both join it, whatever the
                    // group's Type.
                    mri.Macros.Add(m);

                    // mri.Mouse is overwritten by every recognised mouse step, so the last such
                    // step in the group decides it.
                    if (m.Action == 0x0201 || m.Action == 0x0202)
                    {
                        mri.Mouse = MacroMouseType.Left;
                    }

                    if (m.Action == 0x0204 || m.Action == 0x0205)
                    {
                        mri.Mouse = MacroMouseType.Right;
                    }

                    if (m.Action == 0x0207 || m.Action == 0x0208)
                    {
                        mri.Mouse = MacroMouseType.Wheel;
                    }

                    if (m.Action == 0x020B || m.Action == 0x020C)
                    {
                        if ((m.Data & 0x10000) == 0x10000)
                        {
                            mri.Mouse = MacroMouseType.Button4;
                        }

                        // When Data has both 0x10000 and 0x20000 set, this later test wins and the
                        // group reads Button5.
                        if ((m.Data & 0x20000) == 0x20000)
                        {
                            mri.Mouse = MacroMouseType.Button5;
                        }
                    }

                    if (m.Action == 0x020A)
                    {
                        // The upper 16 bits of Data are read as a signed short: 0x10000 gives 1
                        // and ScrollUp, 0xFFFF0000 gives -1 and ScrollDown, and 0 also counts as
                        // ScrollDown.
                        if ((short)(m.Data >> 16 & 0xFFFF) > 0)
                        {
                            mri.Mouse = MacroMouseType.ScrollUp;
                        }
                        else
                        {
                            mri.Mouse = MacroMouseType.ScrollDown;
                        }
                    }
                }

                if (m.Type == MacroType.Keyboard)
                {
                    if (mri == null)
                    {
                        // A keyboard-led group takes its Text from the key of its first step only.
                        mri = new MacroRenderItem
                        {
                            Type = MacroRenderType.Keyboard,
                            Text = KeyUtils.GetBindName(m.Key)
                        };
                        result.Add(mri);
                    }

                    mri.Macros.Add(m);
                }

                // Steps of any other MacroType join no group but still reach this test; once a
                // group reports IsClosed it is released, so the next mouse or keyboard step opens
                // a new one.
                if (mri != null && mri.IsClosed)
                {
                    mri = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps button index i to its physical KeyCode, returns that button's assignment from
        /// Setting or null when there is none, and writes the button's default function into buffer
        /// bytes 5 and 6. Execute has already set bytes 3 and 4 to 0x01 and 0x02. An index outside
        /// 0 to 5 changes nothing and returns null.
        /// </summary>
        private KeyAssignment FillDefaultButton(int i, byte[] buffer)
        {
            KeyAssignment ass = null;
            switch (i)
            {
                case 0x0000:
                    // If several assignments name the same key, only the first one in
                    // Setting.Assignments is used.
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonLeft);
                    buffer[5] = 0x01;
                    buffer[6] = 0x01;
                    break;
                case 0x0001:
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonRight);
                    buffer[5] = 0x01;
                    buffer[6] = 0x02;
                    break;
                case 0x0002:
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonMiddle);
                    buffer[5] = 0x01;
                    buffer[6] = 0x03;
                    break;
                case 0x0003:
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonBack);
                    buffer[5] = 0x01;
                    buffer[6] = 0x04;
                    break;
                case 0x0004:
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonForward);
                    buffer[5] = 0x01;
                    buffer[6] = 0x05;
                    break;
                case 0x0005:
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonDPI);
                    // Index 5 changes byte 3 from the 0x01 set by Execute to 0x07 and leaves byte
                    // 6 at the zero left by ZeroBuffer.
                    buffer[3] = 0x07;
                    buffer[5] = 0x08;
                    break;
            }

            return ass;
        }

        /// <summary>
        /// Replaces the default in buffer bytes 3, 5 and 6 with a category code in byte 3 and a
        /// function code in byte 6. Returns a new macro only for ScrollUp and ScrollDown, otherwise
        /// null. ass must not be null, and an AssignmentType not handled here leaves the default
        /// from FillDefaultButton in place.
        /// </summary>
        private Macro FillButtonAssignment(int i, KeyAssignment ass, byte[] buffer)
        {
            Macro macro = null;
            switch (ass.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    buffer[3] = 0x02;
                    buffer[5] = 0x00;
                    // The KeyboardFunction value is cast straight to one byte.
                    buffer[6] = (byte)ass.KeyboardFunction;
                    break;
                case AssignmentType.MouseFunction:
                    buffer[3] = 0x01;
                    buffer[5] = 0x00;
                    // A MouseFunction not listed below keeps byte 6 from the default, while bytes
                    // 3 and 5 become 0x01 and 0x00.
                    switch (ass.MouseFunction)
                    {
                        case MouseFunctionType.Left:
                            buffer[6] = 0x01;
                            break;
                        case MouseFunctionType.Right:
                            buffer[6] = 0x02;
                            break;
                        case MouseFunctionType.Middle:
                            buffer[6] = 0x03;
                            break;
                        case MouseFunctionType.Previous:
                            buffer[6] = 0x04;
                            break;
                        case MouseFunctionType.Forward:
                            buffer[6] = 0x05;
                            break;
                        case MouseFunctionType.DPI:
                            buffer[3] = 0x07;
                            buffer[5] = 0x07;
                            buffer[6] = 0x08;
                            break;
                        case MouseFunctionType.ScrollUp:
                        case MouseFunctionType.ScrollDown:
                            // Scrolling is sent with the same layout as AssignmentType.Macro,
                            // category 0x04 and the button index in byte 5. The one-step macro
                            // built here is what Execute then uploads for this button.
                            buffer[3] = 0x04;
                            buffer[5] = (byte)(i);
                            buffer[6] = 0x00;
                            macro = new Macro();
                            // Data carries the wheel direction in its upper 16 bits, which
                            // SortMacros and FillMacroMouse read back as -1 for ScrollDown and +1
                            // for ScrollUp.
                            if (ass.MouseFunction == MouseFunctionType.ScrollDown)
                            {
                                macro.Items.Add(new MacroItem
                                {
                                    Type = MacroType.Mouse,
                                    Action = 0x020A,
                                    Data = 0xFFFF0000
                                });
                            }
                            else
                            {
                                macro.Items.Add(new MacroItem
                                {
                                    Type = MacroType.Mouse,
                                    Action = 0x020A,
                                    Data = 0x10000
                                });
                            }
                            break;
                    }

                    break;
                case AssignmentType.Multimedia:
                    buffer[3] = 0x03;
                    buffer[5] = 0x00;
                    switch (ass.Multimedia)
                    {
                        case MultimediaType.VolumeUp:
                            buffer[6] = 0xE9;
                            break;
                        case MultimediaType.VolumeDown:
                            buffer[6] = 0xEA;
                            break;
                        case MultimediaType.MuteVolume:
                            buffer[6] = 0xE2;
                            break;
                        case MultimediaType.PlayPause:
                            buffer[6] = 0xCD;
                            break;
                        case MultimediaType.NextTrack:
                            buffer[6] = 0xB5;
                            break;
                        case MultimediaType.PreviousTrack:
                            buffer[6] = 0xB6;
                            break;
                        case MultimediaType.Stop:
                            buffer[6] = 0xB7;
                            break;
                        // A multimedia value not listed clears bytes 3 and 5 but leaves byte 6
                        // from the default.
                        default:
                            buffer[3] = 0x00;
                            buffer[5] = 0x00;
                            break;
                    }
                    break;
                case AssignmentType.Macro:
                    buffer[3] = 0x04;
                    // The button index in byte 5 matches byte 2 of the 0xD6 and 0xD5 reports that
                    // Execute sends with this macro's steps.
                    buffer[5] = (byte)(i);
                    buffer[6] = 0x00;
                    break;
                case AssignmentType.WindowsShortcut:
                    buffer[3] = 0x05;
                    buffer[5] = 0x00;
                    switch (ass.WindowsShortcut)
                    {
                        case WindowsShortcutType.LaunchTaskManager:
                            buffer[6] = 0x08;
                            break;
                        case WindowsShortcutType.OpenSystemUtilitySettingMenu:
                            buffer[6] = 0x09;
                            break;
                        case WindowsShortcutType.ShowDesktop:
                            buffer[6] = 0x03;
                            break;
                        case WindowsShortcutType.CycleApps:
                            buffer[6] = 0x01;
                            break;
                        case WindowsShortcutType.SwitchApps:
                            buffer[6] = 0x02;
                            break;
                        case WindowsShortcutType.Cut:
                            buffer[6] = 0x04;
                            break;
                        case WindowsShortcutType.Copy:
                            buffer[6] = 0x05;
                            break;
                        case WindowsShortcutType.Paste:
                            buffer[6] = 0x06;
                            break;
                        case WindowsShortcutType.Undo:
                            buffer[6] = 0x07;
                            break;
                        // A shortcut value not listed clears bytes 3 and 5 but leaves byte 6 from
                        // the default.
                        default:
                            buffer[3] = 0x00;
                            buffer[5] = 0x00;
                            break;
                    }

                    break;
                // Open and Disabled both clear bytes 3 and 5 and leave byte 6 from the default.
                case AssignmentType.Open:
                    buffer[3] = 0x00;
                    buffer[5] = 0x00;
                    break;
                case AssignmentType.Disabled:
                    buffer[3] = 0x00;
                    buffer[5] = 0x00;
                    break;
            }

            return macro;
        }

        /// <summary>
        /// Runs only for buttons 0 and 1. It finds the other primary button's assignment when that
        /// assignment is a MouseFunction. Either assignment that fails Utils.IsValidKeyAssignment
        /// is dropped, and the returned ass is then null, which stops Execute from uploading a
        /// macro for this button.
        /// </summary>
        private KeyAssignment VerifyLeftRightButtons(int i, byte[] buffer, KeyAssignment ass)
        {
            var leftRight = Setting.Assignments
                .FirstOrDefault(o => o.AssignmentType == AssignmentType.MouseFunction
                                     && ((i == 0x00 && o.Key == KeyCode.MouseButtonRight) ||
                                         (i == 0x01 && o.Key == KeyCode.MouseButtonLeft)));

            if (!Utils.IsValidKeyAssignment(leftRight, Setting.Macros))
            {
                leftRight = null;
            }

            if (!Utils.IsValidKeyAssignment(ass, Setting.Macros))
            {
                ass = null;
            }

            // Byte 3 becomes 0x01 for both primary buttons, whatever FillButtonAssignment wrote
            // there.
            buffer[3] = 0x01;
            // Bytes 5 and 6 are rewritten from the other button's function when this button has no
            // valid assignment, and for button 0 also when both have one; otherwise they keep
            // their earlier values. Example: button 0 has no valid assignment and the Right button
            // is set to MouseFunction Right, giving 0x01, 0x01; set to any other function, it
            // gives 0x02, 0x02.
            if (ass != null || leftRight != null)
            {
                if (leftRight != null && ass != null)
                {
                    if (i == 0x00)
                    {
                        if (leftRight.MouseFunction == MouseFunctionType.Right)
                        {
                            buffer[5] = 0x01;
                            buffer[6] = 0x01;
                        }
                        else
                        {
                            buffer[5] = 0x02;
                            buffer[6] = 0x02;
                        }
                    }
                }
                else
                {
                    if (ass == null)
                    {
                        if (leftRight.MouseFunction == MouseFunctionType.Right)
                        {
                            buffer[5] = 0x01;
                            buffer[6] = 0x01;
                        }
                        else
                        {
                            buffer[5] = 0x02;
                            buffer[6] = 0x02;
                        }
                    }
                }
            }

            return ass;
        }

        /// <summary>
        /// ORs one bit per held modifier into action_data[1], from left Ctrl 0x01 to right Win
        /// 0x80, so LCtrl plus RShift gives 0x21. Bits are only ever set here, so the byte keeps
        /// the bits of released modifiers until the caller clears it.
        /// </summary>
        private void FillModifier(List<KeyCode> modifiers, byte[] action_data)
        {
            foreach (var m in modifiers)
            {
                switch (m)
                {
                    case KeyCode.LCtrl:
                        action_data[1] |= 0x01;
                        break;
                    case KeyCode.LShift:
                        action_data[1] |= 0x02;
                        break;
                    case KeyCode.LAlt:
                        action_data[1] |= 0x04;
                        break;
                    case KeyCode.LWin:
                        action_data[1] |= 0x08;
                        break;
                    case KeyCode.RCtrl:
                        action_data[1] |= 0x10;
                        break;
                    case KeyCode.RShift:
                        action_data[1] |= 0x20;
                        break;
                    case KeyCode.RAlt:
                        action_data[1] |= 0x40;
                        break;
                    case KeyCode.RWin:
                        action_data[1] |= 0x80;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one 10-byte mouse entry at offset: tag 0x25, button bits in the next byte, scroll
        /// direction after that, and the group's last step Time at offset+3. Only the group's first
        /// step decides the buttons and scroll. The bits are ORed in, so the bytes must already be
        /// zero.
        /// </summary>
        private void FillMacroMouse(MacroRenderItem mi, int offset, byte[] buffer)
        {
            buffer[offset] = 0x25;
            var m = mi.Macros[0];

            // Left sets 0x01, Right 0x02, Wheel 0x04, Button4 0x08 and Button5 0x10; the last two
            // can both be set from one Data value.
            if (m.Action == 0x0201 || m.Action == 0x0202)
            {
                buffer[offset + 1] |= 0x01;
            }

            if (m.Action == 0x0204 || m.Action == 0x0205)
            {
                buffer[offset + 1] |= 0x02;
            }

            if (m.Action == 0x0207 || m.Action == 0x0208)
            {
                buffer[offset + 1] |= 0x04;
            }

            if (m.Action == 0x020B || m.Action == 0x020C)
            {
                if ((m.Data & 0x10000) == 0x10000)
                {
                    buffer[offset + 1] |= 0x08;
                }

                if ((m.Data & 0x20000) == 0x20000)
                {
                    buffer[offset + 1] |= 0x10;
                }
            }

            if (m.Action == 0x020A)
            {
                // +1 in the upper half of Data writes 0x01; any other value writes 0xFF.
                if ((short)(m.Data >> 16 & 0xFFFF) > 0)
                {
                    buffer[offset + 2] = 0x01;
                }
                else
                {
                    buffer[offset + 2] = 0xFF;
                }
            }

            // The cast keeps only the low 16 bits of Time, so 70000 is written as 4464.
            Utils.ConvertShort2Bytes((short)mi.Macros[mi.Macros.Count - 1].Time, buffer, offset + 3);
        }

        /// <summary>
        /// Applies one key step to the running sets of held modifiers and keys, then writes the
        /// resulting state into action_data: modifier bits in byte 1 and up to five key codes in
        /// bytes 2 to 6. Returns true when the step leaves nothing held, which Execute uses to
        /// decide whether a release gets its own entry.
        /// </summary>
        private bool FillMacroKeyboard(MacroItem m, List<KeyCode> modifiers, List<KeyCode> keys, byte[] action_data)
        {
            // Key codes 0xE0 to 0xE7 are tracked as modifiers and all others as ordinary keys. A
            // repeated press of a held key adds nothing, and releasing a key that is not held
            // removes nothing.
            if ((int)m.Key >= 0xE0 && (int)m.Key <= 0xE7)
            {
                if (m.IsPressed)
                {
                    if (!modifiers.Contains(m.Key))
                    {
                        modifiers.Add(m.Key);
                    }
                }
                else
                {
                    if (modifiers.Contains(m.Key))
                    {
                        modifiers.Remove(m.Key);
                    }
                }
            }
            else
            {
                if (m.IsPressed)
                {
                    // At most five ordinary keys are held at once; a sixth press is ignored, so
                    // its later release finds nothing to remove.
                    if (!keys.Contains(m.Key) && keys.Count < 5)
                    {
                        keys.Add(m.Key);
                    }
                }
                else
                {
                    if (keys.Contains(m.Key))
                    {
                        keys.Remove(m.Key);
                    }
                }
            }
            FillModifier(modifiers, action_data);
            // Unused key slots are zeroed each time, so a released key drops out of the entry even
            // though the modifier byte is only ORed.
            for (var j = 0; j < 5; j++)
            {
                action_data[2 + j] = 0x00;
                if (j < keys.Count)
                {
                    action_data[2 + j] = (byte)keys[j];
                }
            }

            // A zero Time becomes 10 on the step itself, and Execute writes that value into the
            // entry afterwards.
            if (m.Time == 0x00)
            {
                m.Time = 10;
            }

            return modifiers.Count == 0 && keys.Count == 0;
        }

        /// <summary>
        /// Sends one 0xD4 mapping report for each button index 0 to 5. When the button is bound to
        /// a macro or a scroll function, it also uploads the macro steps for that index before
        /// moving to the next button.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            if (Setting == null)
            {
                return;
            }

            // b is the 65-byte output report with byte 0 left at zero, and macro_buffer holds one
            // 10-byte keyboard entry while it is built. The counters are reset before each macro
            // upload.
            var b = new byte[65];
            var macro_buffer = new byte[10];
            var offset = 3;
            var index = 0;
            var items_per = 0;
            var items_count = 0;
            Macro m = null;

            for (var i = 0; i < 6; i++)
            {
                Utils.ZeroBuffer(b);
                // Each mapping report starts with 0xD4 and the button index, with 0x01 in byte 3
                // and 0x02 in byte 4 as defaults that the helpers may overwrite.
                b[1] = 0xD4;
                b[2] = (byte)i;
                b[3] = 0x01;
                b[4] = 0x02;

                var ass = FillDefaultButton(i, b);

                // m holds only this button's one-step scroll macro from FillButtonAssignment.
                m = null;

                if (ass != null && Utils.IsValidKeyAssignment(ass, Setting.Macros))
                {
                    m = FillButtonAssignment(i, ass, b);
                }

                if (i <= 0x01)
                {
                    ass = VerifyLeftRightButtons(i, b, ass);
                }

                device.SetOutputReport(b);
                // 0x32 is a 50 ms pause after the report.
                Thread.Sleep(0x32);

                var modifiers = new List<KeyCode>();
                var keys = new List<KeyCode>();

                if (ass != null)
                {
                    // A button gets a macro upload when it is bound to a stored macro, looked up
                    // by MacroID in Setting.Macros, or when FillButtonAssignment returned a scroll
                    // macro. A MacroID with no match uploads nothing.
                    if (ass.AssignmentType == AssignmentType.Macro || m != null)
                    {
                        Macro macro = null;
                        if (m != null)
                        {
                            macro = m;
                        }
                        else
                        {
                            macro = Setting.Macros.FirstOrDefault(o => o.ID == ass.MacroID);
                        }

                        if (macro != null)
                        {
                            macro = macro.Clone();

                            var items = SortMacros(macro);
                            // Entries start at byte 5 of b, and six 10-byte entries fill bytes 5
                            // to 64 exactly, which is why a 0xD6 report goes out whenever
                            // items_per reaches 6.
                            offset = 5;
                            index = 0;
                            items_per = 0;
                            items_count = 0;

                            Utils.ZeroBuffer(b);
                            var skip = false;

                            for (var k = 0; k < items.Count; k++)
                            {
                                var mri = items[k];

                                if (mri.Macros.Count == 0)
                                {
                                    continue;
                                }

                                if (mri.Type == MacroRenderType.Mouse || mri.Type == MacroRenderType.None || mri.Type == MacroRenderType.Keyboard)
                                {
                                    Utils.ZeroBuffer(macro_buffer);

                                    skip = true;
                                    // A keyboard group writes one 0x1A entry per press, each
                                    // holding every modifier and key held after it; a release adds
                                    // an entry only when it leaves nothing held.
                                    if (mri.Type == MacroRenderType.None || mri.Type == MacroRenderType.Keyboard)
                                    {
                                        macro_buffer[0] = 0x1A;

                                        modifiers.Clear();
                                        keys.Clear();

                                        foreach (var mm in mri.Macros)
                                        {
                                            // With UseStandardTiming, every step's Time is
                                            // replaced by StandardTiming before it is encoded.
                                            if (macro.UseStandardTiming)
                                            {
                                                mm.Time = (uint)macro.StandardTiming;
                                            }

                                            if (mm.Type == MacroType.Keyboard)
                                            {
                                                // skip is true only when this step left no key or
                                                // modifier held.
                                                skip = FillMacroKeyboard(mm, modifiers, keys, macro_buffer);
                                                if (skip)
                                                {
                                                    // Because FillModifier never clears bits, the
                                                    // modifier byte can still be non-zero after the last
                                                    // release. That state is written as an extra entry
                                                    // with the same Time, then byte 1 is cleared so the
                                                    // next entry shows nothing held.
                                                    if (macro_buffer[1] > 0x00)
                                                    {
                                                        Utils.ConvertShort2Bytes((short)mm.Time, macro_buffer, 0x08);
                                                        System.Array.Copy(macro_buffer, 0x00, b, offset, 10);
                                                        offset += 10;
                                                        items_per++;

                                                        if (items_per == 6)
                                                        {
                                                            b[1] = 0xD6;
                                                            b[2] = (byte)i;
                                                            // Bytes 3 and 4 hold, big-endian, the number of
                                                            // entries already sent shifted left by 6, with this
                                                            // report's entry count in the low 6 bits; the second
                                                            // full report gives (6 << 6) | 6 = 0x0186.
                                                            Utils.ConvertShortBE2Bytes((items_count << 6) | items_per, b, 3);

                                                            items_count += items_per;
                                                            index += offset;

                                                            items_per = 0;
                                                            offset = 5;

                                                            device.SetOutputReport(b);
                                                            Utils.ZeroBuffer(b);
                                                            Thread.Sleep(0x32);
                                                        }

                                                        macro_buffer[1] = 0x00;
                                                    }
                                                }
                                                else
                                                {
                                                    if (!mm.IsPressed)
                                                    {
                                                        continue;
                                                    }
                                                }

                                                Utils.ConvertShort2Bytes((short)mm.Time, macro_buffer, 0x08);

                                                System.Array.Copy(macro_buffer, 0x00, b, offset, 10);
                                                offset += 10;
                                                items_per++;

                                                // This flush is the same as the others, but it
                                                // pauses 60 ms (0x3C) instead of 50 ms.
                                                if (items_per == 6)
                                                {
                                                    b[1] = 0xD6;
                                                    b[2] = (byte)i;
                                                    Utils.ConvertShortBE2Bytes((items_count << 6) | items_per, b, 3);

                                                    items_count += items_per;
                                                    index += offset;

                                                    items_per = 0;
                                                    offset = 5;

                                                    device.SetOutputReport(b);
                                                    Thread.Sleep(0x3C);

                                                    Utils.ZeroBuffer(b);
                                                }
                                            }
                                        }

                                        // When the group's last step released everything, its
                                        // final entry is already written and the group is done.
                                        if (skip)
                                        {
                                            continue;
                                        }
                                    }

                                    // A mouse group becomes two entries: FillMacroMouse writes the
                                    // pressed state, and the bare 0x25 entry below carries only
                                    // the last step's Time with no buttons set.
                                    if (mri.Type == MacroRenderType.Mouse)
                                    {
                                        FillMacroMouse(mri, offset, b);

                                        offset += 10;
                                        items_per++;
                                    }

                                    // This flush check sits between the two entries of a group, so
                                    // a group's entries can be split across two 0xD6 reports.
                                    if (items_per == 6)
                                    {
                                        b[1] = 0xD6;
                                        b[2] = (byte)i;
                                        Utils.ConvertShortBE2Bytes((items_count << 6) | items_per, b, 3);

                                        items_count += items_per;
                                        index += offset;

                                        items_per = 0;
                                        offset = 5;

                                        device.SetOutputReport(b);
                                        Utils.ZeroBuffer(b);
                                        Thread.Sleep(0x32);
                                    }

                                    // A keyboard group whose last step left something held gets a
                                    // closing 0x1A entry with no keys or modifiers, timed by that
                                    // last step.
                                    if (mri.Type == MacroRenderType.None || mri.Type == MacroRenderType.Keyboard)
                                    {
                                        b[offset] = 0x1A;
                                        Utils.ConvertShort2Bytes((short)mri.Macros[mri.Macros.Count - 1].Time,
                                            b, offset + 8);
                                        offset += 10;
                                    }

                                    if (mri.Type == MacroRenderType.Mouse)
                                    {
                                        b[offset] = 0x25;
                                        Utils.ConvertShort2Bytes((short)mri.Macros[mri.Macros.Count - 1].Time, b,
                                            offset + 3);
                                        offset += 10;
                                    }

                                    items_per++;

                                    if (items_per == 6)
                                    {
                                        b[1] = 0xD6;
                                        b[2] = (byte)i;
                                        Utils.ConvertShortBE2Bytes((items_count << 6) | items_per, b, 3);

                                        items_count += items_per;
                                        index += offset;

                                        items_per = 0;
                                        offset = 5;

                                        device.SetOutputReport(b);
                                        Utils.ZeroBuffer(b);
                                        Thread.Sleep(0x32);
                                    }
                                }
                            }

                            // Sends the final partly filled report, whose low 6 header bits give
                            // how many entries it holds.
                            if (items_per > 0)
                            {
                                b[1] = 0xD6;
                                b[2] = (byte)i;
                                Utils.ConvertShortBE2Bytes((items_count << 6) | items_per, b, 3);

                                items_count += items_per;
                                index += offset;

                                items_per = 0;
                                offset = 5;

                                device.SetOutputReport(b);
                                Thread.Sleep(0x32);
                            }

                            device.Busy = false;

                            Utils.ZeroBuffer(b);

                            // The 0xD5 report closes the upload for button i. Bytes 5 and 6 hold
                            // the total entry count, and byte 7 holds the play mode: 0x02 for
                            // Repeat, 0x03 for HoldRepeat, and zero for any other mode.
                            b[1] = 0xD5;
                            b[2] = (byte)i;
                            b[4] = 0x05;

                            Utils.ConvertShort2Bytes(items_count, b, 0x05);

                            switch (macro.PlayMode)
                            {
                                case MacroPlayMode.Repeat:
                                    b[7] = 0x02;
                                    break;
                                case MacroPlayMode.HoldRepeat:
                                    b[7] = 0x03;
                                    break;
                            }

                            // Busy is raised just before this report, and the loop below reads it
                            // as the completion flag.
                            device.Busy = true;
                            device.SetOutputReport(b);

                            // wait for the device to complete
                            items_count = 40;
                            // The loop sleeps up to 40 times 50 ms but reads Busy only once, after
                            // 16 sleeps. If Busy is false by then, the wait ends at 800 ms;
                            // otherwise it runs the full 2 seconds.
                            while (items_count > 0)
                            {
                                Thread.Sleep(50);
                                items_count--;
                                if (items_count == 24)
                                {
                                    if (!device.Busy)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
