/*
 * Uploads a mouse preset's button bindings and any bound macros to the device through HID output
 * reports. Execute handles the six buttons in order. For each button it builds one 0xd4 report in
 * three steps: FillDefaultButton, then FillButtonAssignment, then VerifyLeftRightButtons for
 * buttons 0 and 1. Each step can overwrite bytes an earlier step wrote. When the final assignment
 * is a macro, SortMacros groups its items, FillMacroKeyboard and FillMacroMouse encode them into
 * rows, and the rows go out in 0xd6 pages of up to six rows, followed by a closing 0xd5 report.
 * Every report sent is followed by reading an input report with the same command byte.
 */
using ValriRex.Common;
using ValriRex.Macros;
using ValriRex.Model;
using ValriRex.Model.Mouse;
using System;
using System.Collections.Generic;
using System.Linq;
using MacroItem = ValriRex.Model.MacroItem;

namespace ValriRex.Devices.Mouse
{
    public class CMDMSPulsefireDartApplyKeyAssignment : CMDMSPulsefireDartBase
    {
        /// <summary>
        /// Must be assigned before Execute runs. A null Setting makes Execute return without
        /// sending anything to the device.
        /// </summary>
        public MousePreset Setting { set; get; }
        public CMDMSPulsefireDartApplyKeyAssignment()
        {
        }
        /// <summary>
        /// Splits the macro's items into render groups. An item opens a new group when none is
        /// open; otherwise it joins the open group, whatever its type. Once the group's IsClosed
        /// reports true, the next item starts another group. Each item is cloned and given the Time
        /// of the item after it, while the last item keeps its own. Example: item times 0, 50, 30
        /// become 50, 30, 30.
        /// </summary>
        private List<MacroRenderItem> SortMacros(Macro macro)
        {
            var list = new List<MacroRenderItem>();
            MacroRenderItem mi = null;
            for (int j = 0; j < macro.Items.Count; j++)
            {
                var m = macro.Items[j].Clone();
                if (j < macro.Items.Count - 1)
                {
                    m.Time = macro.Items[j + 1].Time;
                }
                if (m.Type == MacroType.Mouse)
                {
                    if (mi == null)
                    {
                        mi = new MacroRenderItem();
                        mi.Type = MacroRenderType.Mouse;
                        mi.Action = MacroActionType.None;
                        list.Add(mi);
                    }
                    mi.Macros.Add(m);
                    // The Mouse field ends up set by the last matching item in the group, because
                    // each branch below overwrites it.
                    if (m.Action == 0x201 || m.Action == 0x202)
                    {
                        //left click
                        mi.Mouse = MacroMouseType.Left;
                    }
                    if (m.Action == 0x204 || m.Action == 0x205)
                    {
                        //right click
                        mi.Mouse = MacroMouseType.Right;
                    }
                    if (m.Action == 0x207 || m.Action == 0x208)
                    {
                        //wheel
                        mi.Mouse = MacroMouseType.Wheel;
                    }
                    if (m.Action == 0x20b || m.Action == 0x20c)
                    {
                        // Actions 0x20b and 0x20c carry the side button in Data: bit 0x10000 picks
                        // Button4 and bit 0x20000 picks Button5. If both bits are set, Button5
                        // wins because it is checked second.
                        if ((m.Data & 0x10000) == 0x10000)
                        {
                            mi.Mouse = MacroMouseType.Button4;
                        }
                        if ((m.Data & 0x20000) == 0x20000)
                        {
                            mi.Mouse = MacroMouseType.Button5;
                        }
                    }
                    // For action 522 the high 16 bits of Data are read as a signed short. Example:
                    // 0x0078 (120) gives ScrollUp, while 0xFF88 (-120) or 0 gives ScrollDown.
                    if (m.Action == 522)
                    {
                        if ((short)((m.Data >> 16) & 0xffff) > 0)
                        {
                            mi.Mouse = MacroMouseType.ScrollUp;
                        }
                        else
                        {
                            mi.Mouse = MacroMouseType.ScrollDown;
                        }
                    }
                }
                // A keyboard group takes its Text from the key of its first item. Items that are
                // neither mouse nor keyboard join no group, but the IsClosed check below still
                // runs for them.
                if (m.Type == MacroType.Keyboard)
                {
                    if (mi == null)
                    {
                        mi = new MacroRenderItem();
                        mi.Type = MacroRenderType.Keyboard;
                        mi.Text = KeyUtils.GetBindName(m.Key);
                        list.Add(mi);
                    }
                    mi.Macros.Add(m);
                }
                if (mi != null)
                {
                    // IsClosed decides where a group ends. Clearing mi makes the following item
                    // open a fresh group.
                    if (mi.IsClosed)
                    {
                        mi = null;
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Maps button index 0 to 5 onto its KeyCode and looks up that button's assignment, which
        /// may be null. It writes the factory action into bytes 5 and 6 and leaves byte 3 at the
        /// caller's 0x01, except for index 5. Any other index writes nothing and returns null.
        /// </summary>
        private KeyAssignment FillDefaultButton(int i, byte[] buffer)
        {
            //fill button default function
            KeyAssignment ass = null;
            switch (i)
            {
                case 0:
                    //left single click
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonLeft);
                    buffer[5] = 0x01;
                    buffer[6] = 0x01;
                    break;
                case 1:
                    //right single click
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonRight);
                    buffer[5] = 0x02;
                    buffer[6] = 0x02;
                    break;
                case 2:
                    //wheel
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonMiddle);
                    buffer[5] = 0x03;
                    //wheel click must be 0x04
                    buffer[6] = 0x04;
                    break;
                case 3:
                    //forward
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonForward);
                    buffer[5] = 0x04;
                    buffer[6] = 0x08;
                    break;
                case 4:
                    //backward
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonBack);
                    buffer[5] = 0x05;
                    buffer[6] = 0x10;
                    break;
                case 5:
                    //dpi
                    ass = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonDPI);
                    // The DPI button switches the action type byte to 0x07 and leaves byte 6 at
                    // zero.
                    buffer[3] = 0x07;
                    buffer[5] = 0x08;
                    break;
            }
            return ass;
        }
        /// <summary>
        /// Overwrites the action type in byte 3 and the code in byte 5 according to the
        /// assignment's type. Byte 6 keeps what FillDefaultButton wrote unless the Macro case
        /// clears it. Default changes nothing, so the factory bytes stay. The assignment must be
        /// non-null, since its AssignmentType is read at once.
        /// </summary>
        private Macro FillButtonAssignment(int i, KeyAssignment ass, byte[] buffer)
        {
            Macro macro = null;
            switch (ass.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    buffer[3] = 0x02;
                    buffer[5] = (byte)ass.KeyboardFunction;
                    break;
                case AssignmentType.MouseFunction:
                    buffer[3] = 0x01;
                    // A MouseFunction value not listed here keeps the button's default byte 5,
                    // with byte 3 already set to 0x01.
                    switch (ass.MouseFunction)
                    {
                        case MouseFunctionType.Left:
                            buffer[5] = 0x01;
                            break;
                        case MouseFunctionType.Right:
                            buffer[5] = 0x02;
                            break;
                        case MouseFunctionType.Middle:
                            buffer[5] = 0x03;
                            break;
                        case MouseFunctionType.Previous:
                            buffer[5] = 0x05;
                            break;
                        case MouseFunctionType.Forward:
                            buffer[5] = 0x04;
                            break;
                        case MouseFunctionType.DPI:
                            buffer[3] = 0x07;
                            buffer[5] = 0x08;
                            break;
                    }
                    break;
                case AssignmentType.Multimedia:
                    buffer[3] = 0x03;//multimedia command 0x03
                    switch (ass.Multimedia)
                    {
                        case MultimediaType.VolumeUp:
                            buffer[5] = 0x06;
                            break;
                        case MultimediaType.VolumeDown:
                            buffer[5] = 0x05;
                            break;
                        case MultimediaType.MuteVolume:
                            buffer[5] = 0x04;
                            break;
                        case MultimediaType.PlayPause:
                            buffer[5] = 0x00;
                            break;
                        case MultimediaType.NextTrack:
                            buffer[5] = 0x03;
                            break;
                        case MultimediaType.PreviousTrack:
                            buffer[5] = 0x02;
                            break;
                        case MultimediaType.Stop:
                            buffer[5] = 0x01;
                            break;
                        // Unlisted multimedia values write type 0 with code 0, the same bytes that
                        // Open and Disabled write.
                        default:
                            buffer[3] = 0x00;
                            buffer[5] = 0x00;
                            break;
                    }
                    break;
                case AssignmentType.Macro:
                    buffer[3] = 0x04;//macro command 0x04
                    // The macro slot number is the button index, so the 0xd6 and 0xd5 reports that
                    // Execute sends later for this button use the same i.
                    buffer[5] = (byte)i;
                    buffer[6] = 0x00;
                    break;
                case AssignmentType.Open:
                    buffer[3] = 0x00;
                    buffer[5] = 0x00;
                    break;
                case AssignmentType.Disabled:
                    buffer[3] = 0x00;
                    buffer[5] = 0x00;
                    break;
                case AssignmentType.Default:
                    break;
            }
            return macro;
        }
        /// <summary>
        /// Called for buttons 0 and 1 only. It finds the other primary button's assignment,
        /// counting it only when it is a MouseFunction, and drops either side that
        /// Utils.IsValidKeyAssignment rejects. Byte 3 is then set to 0x01 whatever earlier steps
        /// wrote. If the partner is valid, bytes 5 and 6 are set as well, but only when this is
        /// button 0 or this button's own assignment was dropped. They become 0x01 when the partner
        /// maps to Right and 0x02 otherwise. The returned assignment, possibly null, decides the
        /// macro upload.
        /// </summary>
        private KeyAssignment VerifyLeftRightButtons(int i, byte[] buffer, KeyAssignment ass)
        {
            var otherAss = Setting.Assignments.FirstOrDefault(o => o.AssignmentType == AssignmentType.MouseFunction &&
                ((i == 0 && o.Key == KeyCode.MouseButtonRight) ||
                (i == 1 && o.Key == KeyCode.MouseButtonLeft)));
            if (!Utils.IsValidKeyAssignment(otherAss, Setting.Macros))
            {
                otherAss = null;
            }
            if (!Utils.IsValidKeyAssignment(ass, Setting.Macros))
            {
                ass = null;
            }
            buffer[3] = 0x01;
            if (ass != null || otherAss != null)
            {
                //left and right buttons are configured
                if (otherAss != null && ass != null)
                {
                    //for any buttons
                    if (i == 0)
                    {
                        //left button
                        if (otherAss.MouseFunction == MouseFunctionType.Right)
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
                        if (otherAss.MouseFunction == MouseFunctionType.Right)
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
        /// ORs one bit per held modifier into byte 1 of the row: the left Ctrl, Shift, Alt and Win
        /// keys use 0x01 to 0x08, and the right ones use 0x10 to 0x80. It never clears the byte, so
        /// the caller must zero it first. Example: LCtrl with RShift gives 0x01 | 0x20 = 0x21.
        /// </summary>
        private void FillModifier(List<KeyCode> modifiers, byte[] action_data)
        {
            foreach (var k in modifiers)
            {
                switch (k)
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
        /// Writes a 5-byte mouse row at offset: marker 0x25, button bits ORed into offset+1, and
        /// scroll direction in offset+2. The caller writes the time at offset+3. Only the group's
        /// first item is read, so the bits come from that item.
        /// </summary>
        private void FillMacroMouse(MacroRenderItem mi, int offset, byte[] buffer)
        {
            buffer[offset] = 0x25;
            var m = mi.Macros[0];
            if (m.Action == 0x201 || m.Action == 0x202)
            {
                //left
                buffer[offset + 1] |= 0x01;
            }
            if (m.Action == 0x204 || m.Action == 0x205)
            {
                //right
                buffer[offset + 1] |= 0x02;
            }
            if (m.Action == 0x207 || m.Action == 0x208)
            {
                //middle                                    
                buffer[offset + 1] |= 0x04;
            }
            if (m.Action == 0x20b || m.Action == 0x20c)
            {
                // Here bit 0x10000 maps to 0x08 and bit 0x20000 to 0x10, and both bits can be set
                // at once.
                if ((m.Data & 0x10000) == 0x10000)
                {
                    //mouse backward button
                    buffer[offset + 1] |= (0x08);
                }
                if ((m.Data & 0x20000) == 0x20000)
                {
                    //Mouse forward button
                    buffer[offset + 1] |= (0x10);
                }
            }
            // Uses the same signed high-word test as SortMacros: a positive delta writes 0x01, and
            // zero or negative writes 0xff.
            if (m.Action == 522)
            {
                //01 = "Scroll Up"
                //ff = "Scroll Down"
                if ((short)((m.Data >> 16) & 0xffff) > 0)
                {
                    buffer[offset + 2] = 0x01;
                }
                else
                {
                    buffer[offset + 2] = 0xff;
                }
            }
        }
        /// <summary>
        /// Applies one key event to the held-state lists, rewrites the row's modifier byte 1 and
        /// key slots 2 to 6 from them, and returns true once nothing is held. Keys in the enum
        /// range LCtrl to RWin go to modifiers; all others go to keys, where repeats are ignored
        /// and presses beyond five are dropped. Example: press A, press B, release A leaves keys =
        /// [B], so byte 2 holds B and bytes 3 to 6 are zero.
        /// </summary>
        private bool FillMacroKeyboard(MacroItem m, List<KeyCode> modifiers, List<KeyCode> keys, byte[] action_data)
        {
            if (m.Key >= KeyCode.LCtrl && m.Key <= KeyCode.RWin)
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
                    if (!keys.Contains(m.Key))
                    {
                        if (keys.Count < 5)
                        {
                            keys.Add(m.Key);
                        }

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


            // Byte 1 is cleared only while something is still held. On the final release it keeps
            // the previous modifier bits, which Execute checks to decide whether to emit one extra
            // row.
            if (modifiers.Count > 0 || keys.Count > 0)
            {
                action_data[1] = 0x00;
            }
            FillModifier(modifiers, action_data);
            for (int j = 0; j < 5; j++)
            {
                action_data[2 + j] = 0x00;
                if (j < keys.Count)
                {
                    action_data[2 + j] = (byte)keys[j];
                }
            }

            // A zero Time is raised to 10 on the item itself, so every later read of m.Time in
            // Execute sees 10.
            if (m.Time == 0)
            {
                m.Time = 10;//min 10ms
            }
            return modifiers.Count == 0 && keys.Count == 0;
        }
        /// <summary>
        /// Each button gets its 0xd4 binding report first. Macro rows follow only when the final
        /// assignment is a macro whose MacroID matches an entry in Setting.Macros.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            if (Setting == null)
            {
                return;
            }
            // Reports are 65 bytes long. In every report here, byte 1 holds the command and byte 2
            // holds the button index.
            var buffer = new byte[65];
            var action_buffer = new byte[10];

            // Paging state. Rows are written at action_buffer_total_length, which restarts at 5
            // for each page. action_line_count counts rows in the current page, and
            // line_total_count counts rows already sent. All three are reset before each macro.
            var action_buffer_total_length = 3;
            var action_line_count = 0;
            var line_total_count = 0;//line number * line count
            var total_action_count = 0;
            for (int i = 0; i < 6; i++)
            {
                Utils.ZeroBuffer(buffer);
                buffer[1] = 0xd4;
                buffer[2] = (byte)i;
                buffer[3] = 0x01;
                buffer[4] = 0x02;
                //fill button default function
                var ass = FillDefaultButton(i, buffer);
                //fill button assignment
                if (ass != null && Utils.IsValidKeyAssignment(ass, Setting.Macros))
                {
                    FillButtonAssignment(i, ass, buffer);
                }
                // For buttons 0 and 1, ass may become null here, which also stops a macro upload
                // for them.
                if (i <= 1)
                {
                    ass = VerifyLeftRightButtons(i, buffer, ass);
                }

                // The binding report goes out before any macro pages, and each send is followed by
                // an input report read.
                device.SetOutputReport(buffer[1], buffer);
                device.GetInputReport(buffer[1]);

                //fill macro
                //fill macro length
                var modifiers = new List<KeyCode>();
                var keys = new List<KeyCode>();
                if (ass != null && ass.AssignmentType == AssignmentType.Macro)
                {
                    var macro = Setting.Macros.FirstOrDefault(o => o.ID == ass.MacroID);
                    if (macro != null)
                    {
                        macro = macro.Clone();
                        var macroItems = SortMacros(macro);
                        //reset               
                        action_buffer_total_length = 5;
                        action_line_count = 0;
                        line_total_count = 0;
                        total_action_count = 0;
                        // The buffer is reused for the 0xd6 pages, so the binding bytes are
                        // cleared first.
                        Utils.ZeroBuffer(buffer);
                        // fillSingle ends up true when a keyboard group leaves no key held. The
                        // group is then finished, and the closing release row added for groups
                        // that end with keys still down is skipped.
                        bool fillSingle = false;
                        for (int j = 0; j < macroItems.Count; j++)
                        {
                            var mi = macroItems[j];
                            if (mi.Macros.Count == 0)
                            {
                                continue;
                            }
                            // Keyboard and Single groups become 10-byte rows tagged 0x1a. Mouse
                            // groups become two 5-byte rows tagged 0x25, a press and a release.
                            if (mi.Type == MacroRenderType.Mouse || mi.Type == MacroRenderType.Single || mi.Type == MacroRenderType.Keyboard)
                            {
                                Utils.ZeroBuffer(action_buffer);
                                fillSingle = true;
                                if (mi.Type == MacroRenderType.Single || mi.Type == MacroRenderType.Keyboard)
                                {
                                    action_buffer[0] = 0x1a;
                                    modifiers.Clear();
                                    keys.Clear();
                                    foreach (var m in mi.Macros)
                                    {
                                        // With standard timing, every item's Time is replaced
                                        // before encoding, overriding the shifted times from
                                        // SortMacros.
                                        if (macro.UseStandardTiming == true)
                                        {
                                            m.Time = (uint)macro.StandardTiming;
                                        }
                                        if (m.Type == MacroType.Keyboard)
                                        {
                                            // The held-key lists are cleared for each group, so
                                            // held keys never carry over into the next group.
                                            fillSingle = FillMacroKeyboard(m, keys, modifiers, action_buffer);
                                            if (fillSingle)
                                            {
                                                // When the last release leaves modifier bits in byte
                                                // 1, a row with those modifiers and the full Time is
                                                // written first. Byte 1 is then cleared, and the row
                                                // written further down gives the release with half
                                                // the Time.
                                                if (action_buffer[1] > 0)
                                                {
                                                    Utils.ConvertShort2Bytes((short)m.Time, action_buffer, 8);
                                                    Array.Copy(action_buffer, 0, buffer, action_buffer_total_length, 10);
                                                    action_buffer_total_length += 10;
                                                    action_line_count++;
                                                    // Six rows fill a page: 5 header bytes plus 6 × 10
                                                    // bytes makes 65, the full report size.
                                                    if (action_line_count == 6)
                                                    {
                                                        buffer[1] = 0xd6;
                                                        buffer[2] = (byte)i;
                                                        // The page header packs the rows already sent above
                                                        // the low 6 bits and this page's row count below
                                                        // them, big-endian in bytes 3 and 4. Example: on the
                                                        // second page, 6 rows sent and 6 rows now gives 6 <<
                                                        // 6 | 6 = 390 = 0x0186.
                                                        Utils.ConvertShortBE2Bytes(line_total_count << 6 | action_line_count, buffer, 3);
                                                        line_total_count += action_line_count;
                                                        total_action_count += action_buffer_total_length;
                                                        action_line_count = 0;
                                                        action_buffer_total_length = 5;
                                                        device.SetOutputReport(buffer[1], buffer);
                                                        device.GetInputReport(buffer[1]);
                                                        Utils.ZeroBuffer(buffer);
                                                    }
                                                    action_buffer[1] = 0x00;
                                                }
                                            }
                                            else
                                            {
                                                // A release that still leaves keys held writes no
                                                // row. The next press row carries the reduced key
                                                // set.
                                                if (!m.IsPressed)
                                                {
                                                    continue;
                                                }
                                            }
                                            // Time is narrowed to short and then halved, so 100 is
                                            // written as 50. Values above 32767 do not keep their
                                            // magnitude through the cast.
                                            Utils.ConvertShort2Bytes((short)((short)(m.Time) / 2), action_buffer, 8);
                                            Array.Copy(action_buffer, 0, buffer, action_buffer_total_length, 10);
                                            action_buffer_total_length += 10;
                                            action_line_count++;
                                            if (action_line_count == 6)
                                            {
                                                buffer[1] = 0xd6;
                                                buffer[2] = (byte)i;
                                                Utils.ConvertShortBE2Bytes(line_total_count << 6 | action_line_count, buffer, 3);
                                                line_total_count += action_line_count;
                                                total_action_count += action_buffer_total_length;
                                                action_line_count = 0;
                                                action_buffer_total_length = 5;
                                                device.SetOutputReport(buffer[1], buffer);
                                                device.GetInputReport(buffer[1]);
                                                Utils.ZeroBuffer(buffer);
                                            }
                                        }
                                    }
                                    // A group whose keys all ended released is complete, so the
                                    // mouse and wrap steps below are skipped for it.
                                    if (fillSingle)
                                    {
                                        continue;
                                    }
                                }
                                if (mi.Type == MacroRenderType.Mouse)
                                {
                                    // The press row takes the time of the group's last item, or
                                    // the standard timing, halved and written into bytes 3 and 4
                                    // of the entry.
                                    FillMacroMouse(mi, action_buffer_total_length, buffer);
                                    var length = mi.Macros[mi.Macros.Count - 1].Time;
                                    if (macro.UseStandardTiming == true)
                                    {
                                        length = (uint)macro.StandardTiming;
                                    }
                                    Utils.ConvertShort2Bytes((short)((short)length / 2), buffer, action_buffer_total_length + 3);
                                    action_buffer_total_length += 5;
                                    action_line_count++;
                                }
                                // This check sits between the press row and the release row, so a
                                // page never holds more than six rows.
                                if (action_line_count == 6)
                                {
                                    buffer[1] = 0xd6;
                                    buffer[2] = (byte)i;
                                    Utils.ConvertShortBE2Bytes(line_total_count << 6 | action_line_count, buffer, 3);
                                    line_total_count += action_line_count;
                                    total_action_count += action_buffer_total_length;
                                    action_line_count = 0;
                                    action_buffer_total_length = 5;
                                    device.SetOutputReport(buffer[1], buffer);
                                    device.GetInputReport(buffer[1]);
                                    Utils.ZeroBuffer(buffer);
                                }
                                //wrap single action
                                if (mi.Type == MacroRenderType.Single || mi.Type == MacroRenderType.Keyboard)
                                {
                                    // Writes a 0x1a row with zeroed key bytes as the release for a
                                    // keyboard group that ended with keys still held.
                                    buffer[action_buffer_total_length] = 0x1a;
                                    var length = mi.Macros[mi.Macros.Count - 1].Time;
                                    if (macro.UseStandardTiming == true)
                                    {
                                        length = (uint)macro.StandardTiming;
                                    }
                                    Utils.ConvertShort2Bytes((short)((short)length / 2), buffer, action_buffer_total_length + 8);
                                    action_buffer_total_length += 10;
                                }
                                //repeat the next row(mouse release), press and release the button on the same line
                                if (mi.Type == MacroRenderType.Mouse)
                                {
                                    // A 0x25 row with no button bits follows the press row as its
                                    // release, using the same halved time.
                                    buffer[action_buffer_total_length] = 0x25;
                                    var length = mi.Macros[mi.Macros.Count - 1].Time;
                                    if (macro.UseStandardTiming == true)
                                    {
                                        length = (uint)macro.StandardTiming;
                                    }

                                    Utils.ConvertShort2Bytes((short)((short)length / 2), buffer, action_buffer_total_length + 3);
                                    action_buffer_total_length += 5;
                                }
                                //add new line
                                action_line_count++;
                                if (action_line_count == 6)
                                {
                                    buffer[1] = 0xd6;
                                    buffer[2] = (byte)i;
                                    Utils.ConvertShortBE2Bytes(line_total_count << 6 | action_line_count, buffer, 3);
                                    line_total_count += action_line_count;
                                    total_action_count += action_buffer_total_length;
                                    action_line_count = 0;
                                    action_buffer_total_length = 5;
                                    device.SetOutputReport(buffer[1], buffer);
                                    device.GetInputReport(buffer[1]);
                                    Utils.ZeroBuffer(buffer);
                                }
                            }

                        }
                        //batch left actions
                        if (action_line_count > 0)
                        {
                            // A partly filled last page is sent the same way, with its row count
                            // in the header.
                            buffer[1] = 0xd6;
                            buffer[2] = (byte)i;
                            Utils.ConvertShortBE2Bytes(line_total_count << 6 | action_line_count, buffer, 3);
                            line_total_count += action_line_count;
                            total_action_count += action_buffer_total_length;
                            action_line_count = 0;
                            action_buffer_total_length = 5;
                            device.SetOutputReport(buffer[1], buffer);
                            device.GetInputReport(buffer[1]);
                        }

                        // The 0xd5 report closes the macro for button i. Byte 4 is 0x05, bytes 5
                        // and 6 hold the total rows sent across all 0xd6 pages, and byte 7 holds
                        // the play mode.
                        Utils.ZeroBuffer(buffer);
                        //fill macro command
                        buffer[1] = 0xd5;
                        buffer[2] = (byte)i;
                        buffer[4] = 0x05;
                        //length                        
                        Utils.ConvertShort2Bytes(line_total_count, buffer, 5);
                        // Repeat writes 0x02 and HoldRepeat writes 0x03. Any other mode leaves
                        // byte 7 at 0.
                        switch (macro.PlayMode)
                        {
                            case MacroPlayMode.Repeat:
                                buffer[7] = 0x02;
                                break;
                            case MacroPlayMode.HoldRepeat:
                                buffer[7] = 0x03;
                                break;
                        }
                        device.SetOutputReport(buffer[1], buffer);
                        device.GetInputReport(buffer[1]);
                    }
                }
            }
        }
    }
}
