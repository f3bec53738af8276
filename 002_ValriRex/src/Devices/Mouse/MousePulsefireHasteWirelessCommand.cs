/*
 * Configures a mouse by sending it 65-byte output reports, most of them followed by a read of the
 * matching input report. The key-assignment command walks the buttons in order. For each one it
 * builds a default function report, overwrites it from the preset's assignment and sends it. For a
 * macro button it then turns the macro into make/break action pairs, uploads them in batches of at
 * most six through SendMacroData, and ends with a closing report that carries the total action
 * count and the play mode. The other commands set the low-battery threshold, trigger a save, or
 * read a pair ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Macros;
using ValriRex.Model;
using ValriRex.Model.Mouse;

namespace ValriRex.Devices.Mouse
{
    public class  CMDMSPulsefireHasteWirelessApplyKeyAssignment : CMDMSPulsefireHasteWirelessBase
    {
        /// <summary>
        /// Number of actions packed into one 0xd6 report. Keyboard actions are 10 bytes each and
        /// packing starts at byte 5, so six of them end exactly at byte 65, the size of the report
        /// buffer. Each combination yields two actions, so one batch holds three combinations.
        /// </summary>
        private const int MAX_ACTIONS = 6;
        private const int LENGTH_KEYBOARD_ACTION = 10;
        private const int LENGTH_MOUSE_ACTION = 5;

        /// <summary>
        /// Values are the button index written to byte 2 of the 0xd4 and 0xd5 reports and used as
        /// the macro data zone. Execute loops from 0 up to the number of names, so the values must
        /// stay contiguous from 0.
        /// </summary>
        private enum Button
        {
            Left = 0,
            Right = 1,
            Middle = 2,
            Backward = 3,
            Forward = 4,
            DPI = 5,
        }

        /// <summary>
        /// Function type codes written to byte 3 of a button's 0xd4 report.
        /// </summary>
        private enum AssignedFuncType
        {
            None = 0x00,
            Mouse = 0x01,
            Keyboard = 0x02,
            Multimedia = 0x03,
            Macro = 0x04,
            WindowsShortcut = 0x05,
            OpenFile = 0x06,
            DPIFunc = 0x07,
            MICFunc = 0x08,
        }

        /// <summary>
        /// Preset to apply. Execute returns without sending anything while it is null. Its
        /// Assignments list is searched per button, and its Macros list is searched by ID.
        /// </summary>
        public MousePreset Setting { get; set; }

        public CMDMSPulsefireHasteWirelessApplyKeyAssignment()
        {
        }

        /// <summary>
        /// Groups the macro's items into render items, in order. An item joins the open render item
        /// or opens a new one typed after that item. The group is closed once IsClosed reports
        /// true, so the next item opens a new one. Items that are neither mouse nor keyboard are
        /// skipped.
        /// </summary>
        List<MacroRenderItem> SortMacros(Macro macro)
        {
            var orderedMacros = new List<MacroRenderItem>();
            MacroRenderItem renderItem = null;
            for (int i = 0; i < macro.Items.Count; i++)
            {
                var item = macro.Items[i].Clone();
                // Each item takes the Time of the item after it, so a time becomes the wait before
                // the next event. The last item keeps its own Time. For example, times 10, 50, 30
                // become 50, 30, 30.
                if (i < (macro.Items.Count - 1))
                {
                    item.Time = macro.Items[i + 1].Time;
                }

                // A mouse item sets the group's Mouse kind from its action. When several items
                // match, the later one overwrites the kind.
                if (item.Type == MacroType.Mouse)
                {
                    if (renderItem == null)
                    {
                        renderItem = new MacroRenderItem()
                        {
                            Type = MacroRenderType.Mouse,
                        };
                        renderItem.Action = MacroActionType.None;
                        orderedMacros.Add(renderItem);
                    }
                    renderItem.Macros.Add(item);
                    if (item.Action == (uint)MacroActionType.MouseLBDown ||
                        item.Action == (uint)MacroActionType.MouseLBUp)
                    {
                        renderItem.Mouse = MacroMouseType.Left;
                    }
                    if (item.Action == (uint)MacroActionType.MouseRBDown ||
                        item.Action == (uint)MacroActionType.MouseRBUp)
                    {
                        renderItem.Mouse = MacroMouseType.Right;
                    }
                    if (item.Action == (uint)MacroActionType.MouseMiddleBDown ||
                        item.Action == (uint)MacroActionType.MouseMiddleBUp)
                    {
                        renderItem.Mouse = MacroMouseType.Wheel;
                    }
                    if (item.Action == (uint)MacroActionType.MouseEasybuttonBDown ||
                        item.Action == (uint)MacroActionType.MouseEasybuttonBUp)
                    {
                        // Both tests run, so Data with both bits set leaves Button5.
                        if ((item.Data & (uint)MacroMouseButtonType.Button4) == (uint)MacroMouseButtonType.Button4)
                        {
                            renderItem.Mouse = MacroMouseType.Button4;
                        }
                        if ((item.Data & (uint)MacroMouseButtonType.Button5) == (uint)MacroMouseButtonType.Button5)
                        {
                            renderItem.Mouse = MacroMouseType.Button5;
                        }
                    }
                    if (item.Action == (uint)MacroActionType.MouseWheel)
                    {
                        // The wheel delta is the upper 16 bits read as a signed short. Data
                        // 0x00780000 gives 120 and ScrollUp. Data 0xFF880000 gives -120 and
                        // ScrollDown, and a delta of zero also falls to ScrollDown.
                        if (((short)((item.Data >> 16) & 0xffff)) > 0)
                        {
                            renderItem.Mouse = MacroMouseType.ScrollUp;
                        }
                        else
                        {
                            renderItem.Mouse = MacroMouseType.ScrollDown;
                        }
                    }
                }

                // A keyboard item that opens a group names it after its own key through
                // KeyUtils.GetBindName.
                if (item.Type == MacroType.Keyboard)
                {
                    if (renderItem == null)
                    {
                        renderItem = new MacroRenderItem()
                        {
                            Type = MacroRenderType.Keyboard,
                            Text = KeyUtils.GetBindName(item.Key),
                        };
                        orderedMacros.Add(renderItem);
                    }
                    renderItem.Macros.Add(item);
                }

                if (renderItem != null && renderItem.IsClosed)
                {
                    renderItem = null;
                }
            }
            return orderedMacros;
        }

        /// <summary>
        /// One grouped chord, later encoded as two device actions: a make action that carries the
        /// keys or buttons with makeTime, and a break action that carries only breakTime.
        /// </summary>
        private class KeyCominatoin
        {
            public MacroRenderType renderType;
            public uint makeTime;
            public uint breakTime;
            public List<KeyCode> modifiers = new List<KeyCode>();
            public List<KeyCode> keys = new List<KeyCode>();
        }

        /// <summary>
        /// Maps the button to its KeyCode and returns the first assignment with that key. It
        /// returns null when the preset has none.
        /// </summary>
        KeyAssignment GetButtonAssigment(Button button)
        {
            KeyAssignment btnAssign = null;
            switch (button)
            {
                case Button.Left:
                    btnAssign = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonLeft);
                    break;
                case Button.Right:
                    btnAssign = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonRight);
                    break;
                case Button.Middle:
                    btnAssign = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonMiddle);
                    break;
                case Button.Backward:
                    btnAssign = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonBack);
                    break;
                case Button.Forward:
                    btnAssign = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonForward);
                    break;
                case Button.DPI:
                    btnAssign = Setting.Assignments.FirstOrDefault(o => o.Key == KeyCode.MouseButtonDPI);
                    break;
            }
            return btnAssign;
        }

        /// <summary>
        /// Overwrites byte 3 (function type) and byte 5 (function code) of the report that Execute
        /// prepared. The length in byte 4 is left as set. Default changes nothing, so the button
        /// keeps its default pair. Every path returns null, and Execute does not use the result.
        /// </summary>
        Macro FillButtonAssignment(Button button, KeyAssignment assignment, byte[] buffer)
        {
            switch (assignment.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    {
                        buffer[3] = Convert.ToByte(AssignedFuncType.Keyboard);
                        // The keyboard function value is cast to byte, so only its low 8 bits are
                        // sent.
                        buffer[5] = (byte)assignment.KeyboardFunction;
                    }
                    break;
                case AssignmentType.MouseFunction:
                    {
                        buffer[3] = Convert.ToByte(AssignedFuncType.Mouse);
                        switch (assignment.MouseFunction)
                        {
                            case MouseFunctionType.Left: buffer[5] = 0x01; break;
                            case MouseFunctionType.Right: buffer[5] = 0x02; break;
                            case MouseFunctionType.Middle: buffer[5] = 0x03; break;
                            case MouseFunctionType.Previous: buffer[5] = 0x04; break;
                            case MouseFunctionType.Forward: buffer[5] = 0x05; break;
                            // Type 0x07 equals AssignedFuncType.DPIFunc, and this pair matches the
                            // default Execute writes for the DPI button.
                            case MouseFunctionType.DPI:
                                {
                                    buffer[3] = 0x07;
                                    buffer[5] = 0x08;
                                }
                                break;
                        }
                    }
                    break;
                case AssignmentType.Multimedia:
                    {
                        buffer[3] = Convert.ToByte(AssignedFuncType.Multimedia);
                        switch (assignment.Multimedia)
                        {
                            case MultimediaType.VolumeUp: buffer[5] = 0x06; break;
                            case MultimediaType.VolumeDown: buffer[5] = 0x05; break;
                            case MultimediaType.MuteVolume: buffer[5] = 0x04; break;
                            case MultimediaType.PlayPause: buffer[5] = 0x00; break;
                            case MultimediaType.NextTrack: buffer[5] = 0x03; break;
                            case MultimediaType.PreviousTrack: buffer[5] = 0x02; break;
                            case MultimediaType.Stop: buffer[5] = 0x01; break;
                            // An unlisted multimedia value clears both bytes, which makes the
                            // button type None.
                            default:
                                buffer[3] = 0x00;
                                buffer[5] = 0x00;
                                break;
                        }
                    }
                    break;
                case AssignmentType.Macro:
                    {
                        buffer[3] = Convert.ToByte(AssignedFuncType.Macro);
                        // Byte 5 carries the button index, the same index SetMacro passes as the
                        // data zone of the macro upload.
                        buffer[5] = (byte)button;
                    }
                    break;
                case AssignmentType.WindowsShortcut:
                    {
                        buffer[3] = Convert.ToByte(AssignedFuncType.WindowsShortcut);
                        switch (assignment.WindowsShortcut)
                        {
                            case WindowsShortcutType.LaunchTaskManager: buffer[5] = 0x01; break;
                            case WindowsShortcutType.OpenSystemUtilitySettingMenu: buffer[5] = 0x02; break;
                            case WindowsShortcutType.ShowDesktop: buffer[5] = 0x03; break;
                            case WindowsShortcutType.CycleApps: buffer[5] = 0x04; break;
                            case WindowsShortcutType.CloseApps: buffer[5] = 0x05; break;
                            case WindowsShortcutType.Cut: buffer[5] = 0x06; break;
                            case WindowsShortcutType.Copy: buffer[5] = 0x07; break;
                            case WindowsShortcutType.Paste: buffer[5] = 0x08; break;
                            default:
                                buffer[3] = 0x00;
                                buffer[5] = 0x00;
                                break;
                        }
                    }
                    break;
                case AssignmentType.Open:
                    {
                        // Only the type is sent here, with a zero code. No path or target goes
                        // into this report.
                        buffer[3] = Convert.ToByte(AssignedFuncType.OpenFile);
                        buffer[5] = 0;
                    }
                    break;
                case AssignmentType.Disabled:
                    {
                        buffer[3] = Convert.ToByte(AssignedFuncType.None);
                        buffer[5] = 0;
                    }
                    break;
                // Default leaves the defaults that Execute wrote.
                case AssignmentType.Default: break;
            }
            return null;
        }

        /// <summary>
        /// ORs one bit per modifier into byte 1 of a keyboard action. The left Ctrl, Shift, Alt and
        /// Win keys use the low nibble and the right ones the high nibble. For example, LCtrl plus
        /// RShift gives 0x21. Other keys are ignored, and duplicates do not change the mask.
        /// </summary>
        void FillModifier(List<KeyCode> modifiers, byte[] action_data)
        {
            foreach (var modifier in modifiers)
            {
                switch (modifier)
                {
                    case KeyCode.LCtrl: action_data[1] |= 0x01; break;
                    case KeyCode.LShift: action_data[1] |= 0x02; break;
                    case KeyCode.LAlt: action_data[1] |= 0x04; break;
                    case KeyCode.LWin: action_data[1] |= 0x08; break;
                    case KeyCode.RCtrl: action_data[1] |= 0x10; break;
                    case KeyCode.RShift: action_data[1] |= 0x20; break;
                    case KeyCode.RAlt: action_data[1] |= 0x40; break;
                    case KeyCode.RWin: action_data[1] |= 0x80; break;
                }
            }
        }

        /// <summary>
        /// Uploads the macro for one button. If no macro matches MacroID it returns without sending
        /// anything, and the button keeps the Macro type already sent by Execute.
        /// </summary>
        void SetMacro(SelviTecDevice device, KeyAssignment assignment, Button button)
        {
            var foundMacro = Setting.Macros.FirstOrDefault(o => o.ID == assignment.MacroID);
            if (foundMacro == null)
            {
                return;
            }
            var macro = foundMacro.Clone();

            // actionCount counts two actions per render item. It sets the size of each batch and
            // shrinks by MAX_ACTIONS after each full batch.
            var renderMacros = SortMacros(macro);
            bool useFixedDelay = macro.UseStandardTiming;
            // A negative StandardTiming becomes 0. The fixed delay replaces recorded release times
            // only when UseStandardTiming is set and the delay is above zero.
            uint fixedDelay = (uint)(macro.StandardTiming > 0 ? macro.StandardTiming : 0);
            int actionCount = renderMacros.Count * 2;

            var combinations = new List<KeyCominatoin>();
            for (int i = 0; i < renderMacros.Count; i++)
            {
                var item = renderMacros[i];
                if (item.Macros.Count == 0)
                {
                    continue;
                }

                if (item.Type == MacroRenderType.Mouse || item.Type == MacroRenderType.Keyboard)
                {
                    // For a mouse group, pressed items add their button and set makeTime to their
                    // own Time, so the last press wins. Release items set breakTime, where the
                    // last one wins. A wheel item adds a scroll key, forces makeTime to 200 and
                    // sets breakTime.
                    if (item.Type == MacroRenderType.Mouse)
                    {
                        List<KeyCode> combinedKeys = new List<KeyCode>();

                        uint makeTime  = 0;
                        uint breakTime = 0;
                        foreach (var macroItem in item.Macros)
                        {
                            if (macroItem.IsPressed)
                            {
                                // A press whose action matches none of these tests adds Void. The
                                // encoding switch has no case for Void, so it sets no bit.
                                var keyCode = KeyCode.Void;
                                if (macroItem.Action == (uint)MacroActionType.MouseLBDown ||
                                    macroItem.Action == (uint)MacroActionType.MouseLBUp)
                                {
                                    keyCode = KeyCode.MouseButtonLeft;
                                }
                                else if (macroItem.Action == (uint)MacroActionType.MouseRBDown ||
                                         macroItem.Action == (uint)MacroActionType.MouseRBUp)
                                {
                                    keyCode = KeyCode.MouseButtonRight;
                                }
                                else if (macroItem.Action == (uint)MacroActionType.MouseMiddleBDown ||
                                         macroItem.Action == (uint)MacroActionType.MouseMiddleBUp)
                                {
                                    keyCode = KeyCode.MouseButtonMiddle;
                                }
                                else if (macroItem.Action == (uint)MacroActionType.MouseEasybuttonBDown ||
                                         macroItem.Action == (uint)MacroActionType.MouseEasybuttonBUp)
                                {
                                    // Button4 maps to MouseButtonForward and Button5 to
                                    // MouseButtonBack. When both bits are set, Back wins.
                                    if ((macroItem.Data & (uint)MacroMouseButtonType.Button4) == (uint)MacroMouseButtonType.Button4)
                                    {
                                        keyCode = KeyCode.MouseButtonForward;
                                    }
                                    if ((macroItem.Data & (uint)MacroMouseButtonType.Button5) == (uint)MacroMouseButtonType.Button5)
                                    {
                                        keyCode = KeyCode.MouseButtonBack;
                                    }
                                }
                                if (!combinedKeys.Contains(keyCode))
                                {
                                    combinedKeys.Add(keyCode);
                                }
                                makeTime = macroItem.Time;
                            }
                            else if (macroItem.Action == (uint)MacroActionType.MouseWheel)
                            {
                                KeyCode keyCode = KeyCode.Void;
                                if (((short)((macroItem.Data >> 16) & 0xffff)) > 0)
                                {
                                    keyCode = KeyCode.MouseScrollUp;
                                }
                                else
                                {
                                    keyCode = KeyCode.MouseScrollDown;
                                }
                                if (!combinedKeys.Contains(keyCode))
                                {
                                    combinedKeys.Add(keyCode);
                                }

                                makeTime = 200;

                                if (useFixedDelay && fixedDelay > 0)
                                {
                                    breakTime = fixedDelay;
                                }
                                else
                                {
                                    breakTime = macroItem.Time;
                                }
                            }
                            else if (useFixedDelay && fixedDelay > 0)
                            {
                                breakTime = fixedDelay;
                            }
                            else
                            {
                                breakTime = macroItem.Time;
                            }
                        }

                        KeyCominatoin combo = new KeyCominatoin()
                        {
                            renderType = MacroRenderType.Mouse,
                            makeTime = makeTime,
                            breakTime = breakTime,
                        };
                        // At most six keys are kept, in first-press order. The rest are dropped.
                        foreach (var key in combinedKeys)
                        {
                            if (combo.keys.Count == 6)
                            {
                                break;
                            }
                            combo.keys.Add(key);
                        }
                        combinations.Add(combo);
                        combinedKeys.Clear();
                    }
                    else if (item.Type == MacroRenderType.Keyboard)
                    {
                        // For a keyboard group, keys in the LCtrl..RWin range of KeyCode become
                        // modifiers and the others become keys, each without duplicates. makeTime
                        // is the largest press time, and breakTime is the largest release time or
                        // the fixed delay. For example, press A (30), press B (40), release A (20)
                        // and release B (60) give make 40 and break 60.
                        List<KeyCode> combinedKeys = new List<KeyCode>();
                        List<KeyCode> combinedModifierKeys = new List<KeyCode>();

                        uint makeTime = 0;
                        uint breakTime = 0;
                        foreach (var macroItem in item.Macros)
                        {
                            if (macroItem.IsPressed)
                            {
                                if (macroItem.Key >= KeyCode.LCtrl && macroItem.Key <= KeyCode.RWin)
                                {
                                    if (!combinedModifierKeys.Contains(macroItem.Key))
                                    {
                                        combinedModifierKeys.Add(macroItem.Key);
                                    }
                                }
                                else if (!combinedKeys.Contains(macroItem.Key))
                                {
                                    combinedKeys.Add(macroItem.Key);
                                }
                                makeTime = macroItem.Time > makeTime ? macroItem.Time : makeTime;
                            }
                            else if (useFixedDelay && fixedDelay > 0)
                            {
                                breakTime = fixedDelay;
                            }
                            else
                            {
                                breakTime = macroItem.Time > breakTime ? macroItem.Time : breakTime;
                            }
                        }

                        {
                            KeyCominatoin combo = new KeyCominatoin()
                            {
                                renderType = MacroRenderType.Keyboard,
                                makeTime = makeTime,
                                breakTime = breakTime,
                            };

                            foreach (var modifierKey in combinedModifierKeys)
                            {
                                combo.modifiers.Add(modifierKey);
                            }
                            foreach (var key in combinedKeys)
                            {
                                if (combo.keys.Count == 6)
                                {
                                    break;
                                }
                                combo.keys.Add(key);
                            }
                            combinations.Add(combo);
                            combinedKeys.Clear();
                            combinedModifierKeys.Clear();
                        }
                    }
                }
            }
            // Actions are packed into action_data from byte 5. recvIdx counts the actions the
            // device has acknowledged, and sendActionCount counts those waiting in the buffer.
            int offset = 5;
            int sendActionCount = 0;
            int recvIdx = 0;
            byte[] action_data = new byte[65];
            foreach (var item in combinations)
            {
                if (item.renderType == MacroRenderType.Mouse)
                {
                    byte[] action = new byte[LENGTH_MOUSE_ACTION];
                    // A mouse action is 5 bytes. Byte 1 is the button bit mask, byte 2 is the
                    // wheel step (1 up, 255 down) and bytes 3 to 4 are the time.
                    action[0] = 0x25; //mouse action

                    Utils.ConvertShort2Bytes((int)item.makeTime, action, 3);
                    foreach (var key in item.keys)
                    {
                        switch (key)
                        {
                            case KeyCode.MouseButtonLeft: action[1] |= 0x01; break;
                            case KeyCode.MouseButtonRight: action[1] |= 0x02; break;
                            case KeyCode.MouseButtonMiddle: action[1] |= 0x04; break;
                            case KeyCode.MouseButtonForward: action[1] |= 0x08; break;
                            case KeyCode.MouseButtonBack: action[1] |= 0x10; break;
                            case KeyCode.MouseScrollUp: action[2] = 1; break;
                            case KeyCode.MouseScrollDown: action[2] = 255; break;
                        }
                    }

                    Array.Copy(action, 0, action_data, offset, LENGTH_MOUSE_ACTION);
                    sendActionCount += 1;

                    offset += LENGTH_MOUSE_ACTION;

                    // The break action is zeroed apart from its type and time, so it reports no
                    // buttons held.
                    Utils.ZeroBuffer(action);

                    action[0] = 0x25; //mouse action
                    Utils.ConvertShort2Bytes((int)item.breakTime, action, 3);

                    Array.Copy(action, 0, action_data, offset, LENGTH_MOUSE_ACTION);
                    sendActionCount += 1;
                    offset += LENGTH_MOUSE_ACTION;
                    
                    // A batch is sent when the buffer holds min(remaining actionCount, 6) actions.
                    // With five combinations, actionCount is 10. The third combination fills a
                    // batch of 6 and actionCount drops to 4. The fifth then sends a batch of 4,
                    // and recvIdx ends at 10.
                    var targetActionCount = actionCount > MAX_ACTIONS ? MAX_ACTIONS : actionCount;
                    if (sendActionCount == targetActionCount)
                    {
                        // On success the start index advances and the buffer and offset reset. On
                        // failure the loop stops, but the closing report below is still sent with
                        // the count acknowledged so far.
                        if (SendMacroData(device, action_data, recvIdx, sendActionCount, targetActionCount, (byte)button))
                        {
                            recvIdx += sendActionCount;
                            Utils.ZeroBuffer(action_data);
                            sendActionCount = 0;
                            offset = 5;
                            if (actionCount > MAX_ACTIONS)
                            {
                                actionCount -= MAX_ACTIONS;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else if (item.renderType == MacroRenderType.Keyboard)
                {
                    // A keyboard action is 10 bytes. Byte 1 is the modifier mask, bytes 2 to 7
                    // hold up to six key codes and bytes 8 to 9 hold the time.
                    byte[] action = new byte[LENGTH_KEYBOARD_ACTION];
                    action[0] = 0x1a;    //key action

                    Utils.ConvertShort2Bytes((int)item.makeTime, action, 8);

                    FillModifier(item.modifiers, action);
                    for (int i = 0; i < item.keys.Count; i++)
                    {
                        // Each KeyCode is cast to byte. The cap of six keys keeps these writes at
                        // indices 2 to 7, clear of the time field.
                        action[2+i] = (byte)item.keys[i];
                    }

                    Array.Copy(action, 0, action_data, offset, LENGTH_KEYBOARD_ACTION);
                    sendActionCount += 1;

                    offset += LENGTH_KEYBOARD_ACTION;

                    // As with mouse actions, the break action carries only its type and time, so
                    // no key or modifier stays held.
                    Utils.ZeroBuffer(action);

                    action[0] = 0x1a;    //key action
                    Utils.ConvertShort2Bytes((short)item.breakTime, action, 8);

                    Array.Copy(action, 0, action_data, offset, LENGTH_KEYBOARD_ACTION);
                    sendActionCount += 1;
                    offset += LENGTH_KEYBOARD_ACTION;

                    var targetActionCount = actionCount > MAX_ACTIONS ? MAX_ACTIONS : actionCount;
                    if (sendActionCount == targetActionCount)
                    {
                        if (SendMacroData(device, action_data, recvIdx, sendActionCount, targetActionCount, (byte)button))
                        {
                            recvIdx += sendActionCount;
                            Utils.ZeroBuffer(action_data);
                            sendActionCount = 0;
                            offset = 5;
                            if (actionCount > MAX_ACTIONS)
                            {
                                actionCount -= MAX_ACTIONS;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            // Closing report 0xd5. Byte 2 is the button, byte 4 is 0x05, bytes 5 onward hold the
            // stored action count (recvIdx), and byte 7 holds the play mode: 0x02 for Repeat, 0x03
            // for HoldRepeat, and 0 for any other mode.
            Utils.ZeroBuffer(action_data);
            action_data[1] = 0xd5;
            action_data[2] = (byte)button;
            action_data[4] = 0x05;
            Utils.ConvertShort2Bytes(recvIdx, action_data, 5);
            switch (macro.PlayMode)
            {
                case MacroPlayMode.Repeat: action_data[7] = 0x02; break;
                case MacroPlayMode.HoldRepeat: action_data[7] = 0x03; break;
            }
            device.SetOutputReport(action_data[1], action_data);
            device.GetInputReport(action_data[1]);
        }

        /// <summary>
        /// Sends one 0xd6 batch. Byte 2 is the data zone, and bytes 3 to 4 hold a big-endian word
        /// that packs the start index shifted left by 6 with the action count in the low 6 bits.
        /// For example, start 6 and count 4 give 388, sent as 0x01, 0x84. When the two counts
        /// differ it sends nothing and returns false.
        /// </summary>
        bool SendMacroData(SelviTecDevice device, Byte[] buffer, int startIdx, int actionCount, int targetActionCount, Byte dataZoneIdx)
        {
            if (actionCount == targetActionCount)
            {
                Byte pipe = 0xd6;
                buffer[1] = pipe;
                buffer[2] = (byte)dataZoneIdx;
                Utils.ConvertShortBE2Bytes(startIdx << 6 | actionCount, buffer, 3);
                device.SetOutputReport(pipe, buffer);
                var ack = device.GetInputReport(pipe);
                // The device acknowledges a stored batch with 0xec 0xac in bytes 5 and 6. A null
                // reply or anything else counts as failure, and the caller then stops sending
                // further batches.
                if ((ack != null) && (ack[5] == 0xec) && (ack[6] == 0xac))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Walks every button index in turn. Each gets a 0xd4 report with its default function,
        /// overridden by any assignment, and its input-report reply is read but not checked. A
        /// macro button's upload runs right after its own 0xd4 report, before the next button.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            if (Setting == null)
            {
                return;
            }

            Byte[] buffer = new Byte[65];

            int buttonNameCount = Enum.GetNames(typeof(Button)).Length;
            for (Byte i = 0; i < buttonNameCount; i++)
            {
                Utils.ZeroBuffer(buffer);

                Byte pipe = 0xd4;
                buffer[1] = pipe;
                buffer[2] = i;
                buffer[3] = Convert.ToByte(AssignedFuncType.Mouse);
                buffer[4] = 0x02;  // length
                switch ((Button)i)
                {
                    // These default codes for Left through Forward are the same codes
                    // FillButtonAssignment writes for the matching mouse functions.
                    case Button.Left: buffer[5] = (Byte)1; break;
                    case Button.Right: buffer[5] = (Byte)2; break;
                    case Button.Middle: buffer[5] = (Byte)3; break;
                    case Button.Backward: buffer[5] = (Byte)4; break;
                    case Button.Forward: buffer[5] = (Byte)5; break;
                    case Button.DPI:
                        {
                            buffer[3] = 7;
                            buffer[5] = 8;
                        }
                        break;
                }

                // A button with no assignment is sent with its default pair.
                var btnAssign = GetButtonAssigment((Button)i);
                if (btnAssign != null)
                {
                    FillButtonAssignment((Button)i, btnAssign, buffer);
                }

                device.SetOutputReport(pipe, buffer);
                device.GetInputReport(pipe);
                if (btnAssign != null && btnAssign.AssignmentType == AssignmentType.Macro)
                {
                    SetMacro(device, btnAssign, (Button)i);
                }
            }
        }
    }


    /// <summary>
    /// Sends report 0xd1 with 0x01 in byte 4 and the threshold in byte 5, then reads the reply. The
    /// threshold defaults to 15 and is sent without a range check.
    /// </summary>
    public class CMDMSPulsefireHasteWirelessLowBatteryThreshold : CMDMSPulsefireHasteWirelessBase
    {
        public CMDMSPulsefireHasteWirelessLowBatteryThreshold()
        {
            Threshold = 15;
        }

        public byte Threshold { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            Byte[] buffer = new Byte[65];
            buffer[1] = 0xd1;
            buffer[4] = 0x01;
            buffer[5] = Threshold;

            device.SetOutputReport(buffer[1], buffer);
            device.GetInputReport(buffer[1]);
        }
    }

    /// <summary>
    /// Sends report 0xde with SaveType in byte 2, 0xff by default. It uses the SetOutputReport
    /// overload without a report ID, reads no input report, and then waits 10 ms.
    /// </summary>
    public class CMDMSPulsefireHasteWirelessSave : CMDMSPulsefireHasteWirelessBase
    {
        public byte SaveType { get; set; }

        public CMDMSPulsefireHasteWirelessSave()
        {
            Skip = false;
            SaveType = 0xff;
        }

        public override void Execute(SelviTecDevice device)
        {
            Byte[] buffer = new Byte[65];
            buffer[1] = 0xde;
            buffer[2] = SaveType;
            device.SetOutputReport(buffer);
            System.Threading.Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Requests the pair ID with report 0x57. Byte 2 is 19, or 18 when the device's ProductID
    /// matches the given HID path, and byte 3 is 1. The reply comes through the base Execute
    /// overload. ID is read from reply bytes starting at 7 through Utils.BytesToInt. If the reply
    /// is null, ID keeps its previous value (0 after construction) and a log line is written.
    /// </summary>
    public class CMDMSPulsefireHasteWirelessGetPairID : CMDMSPulsefireHasteWirelessBase
    {
        public CMDMSPulsefireHasteWirelessGetPairID()
        {
            ID = 0;
        }

        public Int32 ID { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            Byte[] buffer = new Byte[65];

            buffer[1] = 0x57;
            buffer[2] = 19;
            if (SelviTecDeviceUtils.IsDevice(device.ProductID, "HID#VID_03F0&PID_028E&MI_02"))
            {
                buffer[2] = 18;
            }
            buffer[3] = 1;

            var data = base.Execute(device, buffer, true);
            if (data != null)
            {
                ID = Utils.BytesToInt(data, 7);
            }
            else
            {
                Logger.WriteLine("Pulsefire Haste Wireless: Could not obtain pair ID.");
            }
        }
    }
}
