/*
 * Drives a mouse with two addressable LEDs through a main device handle and a separate
 * notification handle. Setup runs only once both handles are open, and only when not in upgrade
 * mode and no newer built-in firmware is reported. Setup then runs InitDevice, which sends the
 * start-up commands and ApplyBasicSettings. Preset, brightness and lighting changes are queued as
 * HXPulsefireRaid* commands. Most of these commands carry CurrentPresetID, and some are given
 * InitProfile as a callback that fills a ProfilePulsefireRaid with DPI stages, polling rate and
 * per-button codes. FlushSyncFramesToDevice packs recorded lighting frames into one byte array and
 * queues a sync command followed by a profile apply.
 */
using ValriRex.Common;
using ValriRex.Effects.Mouse;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Devices.Mouse
{
    public class MousePulsefireRaid : SelviTecMouseDevice<CMDMSPulsefireRaidBase, HXPulsefireRaidSetLED>
    {
        /// <summary>
        /// KeyCode to one-byte device code for keyboard keys; GetButtonAssignment looks keys up
        /// here, so a KeyCode missing from this table cannot be assigned to a mouse button and
        /// keeps the button's default.
        /// </summary>
        private Dictionary<KeyCode, byte> _normalKeys = new Dictionary<KeyCode, byte>();

        /// <summary>
        /// Sets the timing and sync limits, then fills the key table and LED map before use;
        /// Engine.DeviceModel is copied only after Model is set so both agree.
        /// </summary>
        public MousePulsefireRaid()
        {
            Model = SelviTecDeviceModel.MousePulsefireRaid;
            IOTimeout = 100;
            UpdateDeviceList.Add(156309220);
            UpdateDeviceList.Add(156309241);
            // Also sets the sync frame interval: FlushSyncFramesToDevice sends 1000 /
            // FramePerSecond, so 20 gives 50.
            FramePerSecond = 20;
            MaxSyncFrameCount = 128;

            InitNormalKeys();
            SetupKeys();

            Engine.DeviceModel = Model;
            // This ID is what InitDevice, ApplyBasicSettings, ChangeBrightness and the sync apply
            // step send as ProfileID; FlushSyncFramesToDevice writes its frames to presetId + 1
            // instead.
            CurrentPresetID = 4;
        }

        /// <summary>
        /// OpenDevice and OpenNotification both test this before SetupDevice, so setup is deferred
        /// until whichever handle opens second.
        /// </summary>
        protected override bool DeviceIsReady => Device != null && NotificationDevice != null;

        protected override void InitDevice()
        {
            // Runs synchronously through Execute(this) before anything is queued, so it reaches
            // the device ahead of every AddCommand call below.
            new HXPulsefireRaidSetEP3().Execute(this);

            try
            {
                // Also executed directly rather than queued; if it throws, the exception leaves
                // InitDevice and neither ApplyBasicSettings nor the effect engine start.
                new HXPulsefireRaidApplyProfile
                {
                    ProfileID = CurrentPresetID,
                    Delay = 100,
                    Intensity = (byte)Settings.Instance.MouseBrightness
                }.Execute(this);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Queues the profile data built by InitProfile for CurrentPresetID; it returns early
            // on a null preset, upgrade mode or newer firmware.
            ApplyBasicSettings();

            // In upgrade mode the device is configured but no lighting frames are rendered.
            if (!UpgradeMode)
                StartEffectEngine();
        }

        public override void OpenNotification(string deviceId)
        {
            // Without a main handle the notification handle is not opened yet; its ID is kept so
            // OpenDevice can open it once the main handle exists.
            if (Device != null)
                base.OpenNotification(deviceId);
            else
                NotificationDeviceID = deviceId;

            // Same gate as in OpenDevice; when the notification arrives after the main device,
            // setup happens here.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
                SetupDevice();
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            // UpdateID runs right after the base open, before the stored notification ID is used.
            UpdateID();

            // Opens a notification handle that arrived before the main device; skipped in upgrade
            // mode, so only the main handle is used there.
            if (!UpgradeMode && NotificationDevice == null && !string.IsNullOrEmpty(NotificationDeviceID))
                base.OpenNotification(NotificationDeviceID);

            // When both handles are now open this triggers setup; if the notification is still
            // missing, OpenNotification will do it later.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
                SetupDevice();
        }

        /// <summary>
        /// Sorts incoming reports by their first bytes into button events, DPI-level changes and
        /// acknowledgements; the base handler always sees the buffer first.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);

            // Button report: buffer[3] is the button index and buffer[4] goes to OnKeyReceived
            // unchanged.
            if (buffer[0] == 0 && buffer[1] == 0x2 && buffer[2] == 3)
            {
                // Indexes outside 0–12 are still reported, as KeyCode.Void.
                KeyCode keyCode = KeyCode.Void;
                switch (buffer[3])
                {
                    case 0: keyCode = KeyCode.MouseButtonLeft; break;
                    case 1: keyCode = KeyCode.MouseButtonRight; break;
                    case 2: keyCode = KeyCode.MouseButtonMiddle; break;
                    case 3: keyCode = KeyCode.MouseButtonBack; break;
                    case 4: keyCode = KeyCode.MouseButtonForward; break;
                    // Index 5 is MouseButton7 and index 6 is MouseButton6; InitProfile uses the
                    // same crossed order for button slots 5 and 6.
                    case 5: keyCode = KeyCode.MouseButton7; break;
                    case 6: keyCode = KeyCode.MouseButton6; break;
                    case 7: keyCode = KeyCode.MouseButton8; break;
                    case 8: keyCode = KeyCode.MouseButtonDPI; break;
                    case 9: keyCode = KeyCode.MouseButtonLiltL; break;
                    case 10: keyCode = KeyCode.MouseButtonLiltR; break;
                    case 11: keyCode = KeyCode.MouseScrollUp; break;
                    case 12: keyCode = KeyCode.MouseScrollDown; break;
                }
                OnKeyReceived(keyCode, buffer[4]);
            }
            else if (buffer[0] == 0 && buffer[1] == 0x7 && buffer[2] == 0x41 && buffer[3] == 0x4 && buffer[4] == 0xf0)
            {
                // buffer[5] is passed on as the new DPI level; this branch reads six bytes of the
                // report.
                OnMouseDPILevelChanged(buffer[5]);
            }
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0)
            {
                // A report whose first three bytes are all zero is answered with EchoAck.
                EchoAck();
            }
        }

        /// <summary>
        /// Called once from the constructor; Dictionary.Add throws on a repeated KeyCode, so each
        /// key appears once and a second call would throw.
        /// </summary>
        private void InitNormalKeys()
        {
            _normalKeys.Add(KeyCode.A, 0x04);
            _normalKeys.Add(KeyCode.B, 0x05);
            _normalKeys.Add(KeyCode.C, 0x06);
            _normalKeys.Add(KeyCode.D, 0x07);
            _normalKeys.Add(KeyCode.E, 0x08);
            _normalKeys.Add(KeyCode.F, 0x09);
            _normalKeys.Add(KeyCode.G, 0x0A);
            _normalKeys.Add(KeyCode.H, 0x0B);
            _normalKeys.Add(KeyCode.I, 0x0C);
            _normalKeys.Add(KeyCode.J, 0x0D);
            _normalKeys.Add(KeyCode.K, 0x0E);
            _normalKeys.Add(KeyCode.L, 0x0F);
            _normalKeys.Add(KeyCode.M, 0x10);
            _normalKeys.Add(KeyCode.N, 0x11);
            _normalKeys.Add(KeyCode.O, 0x12);
            _normalKeys.Add(KeyCode.P, 0x13);
            _normalKeys.Add(KeyCode.Q, 0x14);
            _normalKeys.Add(KeyCode.R, 0x15);
            _normalKeys.Add(KeyCode.S, 0x16);
            _normalKeys.Add(KeyCode.T, 0x17);
            _normalKeys.Add(KeyCode.U, 0x18);
            _normalKeys.Add(KeyCode.V, 0x19);
            _normalKeys.Add(KeyCode.W, 0x1A);
            _normalKeys.Add(KeyCode.X, 0x1B);
            _normalKeys.Add(KeyCode.Y, 0x1C);
            _normalKeys.Add(KeyCode.Z, 0x1D);

            _normalKeys.Add(KeyCode.Digit_1, 0x1E);
            _normalKeys.Add(KeyCode.Digit_2, 0x1F);
            _normalKeys.Add(KeyCode.Digit_3, 0x20);
            _normalKeys.Add(KeyCode.Digit_4, 0x21);
            _normalKeys.Add(KeyCode.Digit_5, 0x22);
            _normalKeys.Add(KeyCode.Digit_6, 0x23);
            _normalKeys.Add(KeyCode.Digit_7, 0x24);
            _normalKeys.Add(KeyCode.Digit_8, 0x25);
            _normalKeys.Add(KeyCode.Digit_9, 0x26);
            _normalKeys.Add(KeyCode.Digit_0, 0x27);

            _normalKeys.Add(KeyCode.Enter, 0x28);
            _normalKeys.Add(KeyCode.Escape, 0x29);
            _normalKeys.Add(KeyCode.Backspace, 0x2A);
            _normalKeys.Add(KeyCode.Tab, 0x2B);
            _normalKeys.Add(KeyCode.Space, 0x2C);
            _normalKeys.Add(KeyCode.Minus, 0x2D);
            _normalKeys.Add(KeyCode.Plus, 0x2E);
            _normalKeys.Add(KeyCode.BracketOpen, 0x2F);
            _normalKeys.Add(KeyCode.BracketClose, 0x30);
            _normalKeys.Add(KeyCode.Backslash, 0x31);
            _normalKeys.Add(KeyCode.K42, 0x32);
            _normalKeys.Add(KeyCode.Semicolon, 0x33);
            _normalKeys.Add(KeyCode.SingleQuote, 0x34);
            _normalKeys.Add(KeyCode.Tilde, 0x35);
            _normalKeys.Add(KeyCode.Comma, 0x36);
            _normalKeys.Add(KeyCode.Dot, 0x37);
            _normalKeys.Add(KeyCode.Slash, 0x38);
            _normalKeys.Add(KeyCode.Caps, 0x39);

            _normalKeys.Add(KeyCode.F1, 0x3A);
            _normalKeys.Add(KeyCode.F2, 0x3B);
            _normalKeys.Add(KeyCode.F3, 0x3C);
            _normalKeys.Add(KeyCode.F4, 0x3D);
            _normalKeys.Add(KeyCode.F5, 0x3E);
            _normalKeys.Add(KeyCode.F6, 0x3F);
            _normalKeys.Add(KeyCode.F7, 0x40);
            _normalKeys.Add(KeyCode.F8, 0x41);
            _normalKeys.Add(KeyCode.F9, 0x42);
            _normalKeys.Add(KeyCode.F10, 0x43);
            _normalKeys.Add(KeyCode.F11, 0x44);
            _normalKeys.Add(KeyCode.F12, 0x45);

            _normalKeys.Add(KeyCode.Print, 0x46);
            _normalKeys.Add(KeyCode.Scroll, 0x47);
            _normalKeys.Add(KeyCode.Pause, 0x48);
            _normalKeys.Add(KeyCode.Insert, 0x49);
            _normalKeys.Add(KeyCode.Home, 0x4A);
            _normalKeys.Add(KeyCode.PageUp, 0x4B);
            _normalKeys.Add(KeyCode.Delete, 0x4C);
            _normalKeys.Add(KeyCode.End, 0x4D);
            _normalKeys.Add(KeyCode.PageDown, 0x4E);

            _normalKeys.Add(KeyCode.Right, 0x4F);
            _normalKeys.Add(KeyCode.Left, 0x50);
            _normalKeys.Add(KeyCode.Down, 0x51);
            _normalKeys.Add(KeyCode.Up, 0x52);

            _normalKeys.Add(KeyCode.NumLock, 0x53);
            _normalKeys.Add(KeyCode.Pad_Divide, 0x54);
            _normalKeys.Add(KeyCode.Pad_Multiply, 0x55);
            _normalKeys.Add(KeyCode.Pad_Minus, 0x56);
            _normalKeys.Add(KeyCode.Pad_Plus, 0x57);
            _normalKeys.Add(KeyCode.Pad_Enter, 0x58);
            _normalKeys.Add(KeyCode.Pad_1, 0x59);
            _normalKeys.Add(KeyCode.Pad_2, 0x5A);
            _normalKeys.Add(KeyCode.Pad_3, 0x5B);
            _normalKeys.Add(KeyCode.Pad_4, 0x5C);
            _normalKeys.Add(KeyCode.Pad_5, 0x5D);
            _normalKeys.Add(KeyCode.Pad_6, 0x5E);
            _normalKeys.Add(KeyCode.Pad_7, 0x5F);
            _normalKeys.Add(KeyCode.Pad_8, 0x60);
            _normalKeys.Add(KeyCode.Pad_9, 0x61);
            _normalKeys.Add(KeyCode.Pad_0, 0x62);
            _normalKeys.Add(KeyCode.Pad_Dot, 0x63);

            _normalKeys.Add(KeyCode.K45, 0x64);
            _normalKeys.Add(KeyCode.App, 0x65);
            _normalKeys.Add(KeyCode.KeyboardPower, 0x66);
            _normalKeys.Add(KeyCode.Pad_Equal, 0x67);

            _normalKeys.Add(KeyCode.F13, 0x68);
            _normalKeys.Add(KeyCode.F14, 0x69);
            _normalKeys.Add(KeyCode.F15, 0x6A);
            _normalKeys.Add(KeyCode.F16, 0x6B);
            _normalKeys.Add(KeyCode.F17, 0x6C);
            _normalKeys.Add(KeyCode.F18, 0x6D);
            _normalKeys.Add(KeyCode.F19, 0x6E);
            _normalKeys.Add(KeyCode.F20, 0x6F);
            _normalKeys.Add(KeyCode.F21, 0x70);
            _normalKeys.Add(KeyCode.F22, 0x71);
            _normalKeys.Add(KeyCode.F23, 0x72);
            _normalKeys.Add(KeyCode.F24, 0x73);

            // Modifier keys use a separate block of codes starting at 0xE0, not following on from
            // F24 at 0x73.
            _normalKeys.Add(KeyCode.LCtrl, 0xE0);
            _normalKeys.Add(KeyCode.LShift, 0xE1);
            _normalKeys.Add(KeyCode.LAlt, 0xE2);
            _normalKeys.Add(KeyCode.LWin, 0xE3);
            _normalKeys.Add(KeyCode.RCtrl, 0xE4);
            _normalKeys.Add(KeyCode.RShift, 0xE5);
            _normalKeys.Add(KeyCode.RAlt, 0xE6);
            _normalKeys.Add(KeyCode.RWin, 0xE7);
        }

        /// <summary>
        /// Registers the two LEDs; SetLightings finds them by KeyCode, and FlushSyncFramesToDevice
        /// matches frame items against their Column and Row.
        /// </summary>
        private void SetupKeys()
        {
            Keys.Add(new KeyMap(KeyCode.TopLed1, 433, 29, 24, 49, 0, 0));
            Keys.Add(new KeyMap(KeyCode.TopLogo, 410, 223, 56, 30, 1, 0));
        }

        /// <summary>
        /// When stopping normally, queues a switch to profile 1 at the current brightness; this is
        /// skipped in upgrade mode or when newer firmware is reported.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();

            if (!UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                HXPulsefireRaidApplyProfile cmd = new HXPulsefireRaidApplyProfile
                {
                    ProfileID = 1,
                    Intensity = (byte)Settings.Instance.MouseBrightness,
                    Delay = 100
                };
                // Added straight to Commands instead of going through AddCommand.
                Commands.Add(cmd);
            }
        }

        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
        }

        /// <summary>
        /// Sends a freshly built LED command without setting ColorWheel or ColorLogo, so both LEDs
        /// get the command's default colors.
        /// </summary>
        public override void SetAllLEDOff()
        {
            HXPulsefireRaidSetLED cmd = new HXPulsefireRaidSetLED();
            AddCommand(cmd);
        }

        /// <summary>
        /// Turns one assignment into the 32-bit value stored in a button slot; changed tells
        /// InitProfile whether to overwrite the slot's default, so a false result leaves the
        /// default in place.
        /// </summary>
        private uint GetButtonAssignment(KeyAssignment assignment, out bool changed)
        {
            uint value = 0;
            // Default assignments, and any AssignmentType without a case (Macro among them), leave
            // changed false and value 0.
            changed = false;
            switch (assignment.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    // Keys not in _normalKeys leave changed false, so the button keeps its
                    // default.
                    if (assignment.KeyboardFunction != KeyCode.Void && _normalKeys.ContainsKey(assignment.KeyboardFunction))
                    {
                        value = _normalKeys[assignment.KeyboardFunction];
                        // The key byte goes into bits 16–23: KeyCode.A gives 0x04 << 16 =
                        // 0x00040000.
                        value <<= 16;
                        changed = true;
                    }
                    break;

                case AssignmentType.MouseFunction:
                    // Set before the inner switch; only its default branch clears it for unlisted
                    // functions.
                    changed = true;
                    switch (assignment.MouseFunction)
                    {
                        case MouseFunctionType.Left: value = 0x2F00000; break;
                        case MouseFunctionType.Right: value = 0x2F20002; break;
                        case MouseFunctionType.Middle: value = 0x2F10001; break;
                        case MouseFunctionType.Previous: value = 0x2F80003; break;
                        case MouseFunctionType.Forward: value = 0x2F90004; break;
                        case MouseFunctionType.ScrollUp: value = 0x2F40000; break;
                        case MouseFunctionType.ScrollDown: value = 0x2F30000; break;
                        case MouseFunctionType.DPI: value = 0x71F00000; break;
                        case MouseFunctionType.TiltL: value = 0x2F50000; break;
                        case MouseFunctionType.TiltR: value = 0x2F60000; break;
                        default: changed = false; break;
                    }
                    break;

                case AssignmentType.Multimedia:
                    changed = true;
                    switch (assignment.Multimedia)
                    {
                        case MultimediaType.VolumeUp: value = 0x40000E9; break;
                        case MultimediaType.VolumeDown: value = 0x40000EA; break;
                        case MultimediaType.MuteVolume: value = 0x40000E2; break;
                        case MultimediaType.PlayPause: value = 0x40000CD; break;
                        case MultimediaType.NextTrack: value = 0x40000B5; break;
                        case MultimediaType.PreviousTrack: value = 0x40000B6; break;
                        case MultimediaType.Stop: value = 0x40000B7; break;
                        // These are accepted (changed true) but get value 0, the same value that
                        // Disabled writes.
                        case MultimediaType.MicVolumeUp:
                        case MultimediaType.MicVolumeDown:
                        case MultimediaType.MuteMic:
                        case MultimediaType.MuteAll:
                            value = 0; break;
                        default: changed = false; break;
                    }
                    break;

                case AssignmentType.WindowsShortcut:
                    changed = true;
                    switch (assignment.WindowsShortcut)
                    {
                        // These four shortcuts also return changed true with value 0, so they
                        // overwrite the slot with 0.
                        case WindowsShortcutType.LaunchTaskManager: break;
                        case WindowsShortcutType.OpenSystemUtilitySettingMenu: break;
                        case WindowsShortcutType.ShowDesktop: break;
                        case WindowsShortcutType.CloseApps: break;
                        case WindowsShortcutType.CycleApps: value = 0x23E32B00; break;
                        case WindowsShortcutType.SwitchApps: value = 0x23E22B00; break;
                        case WindowsShortcutType.Cut: value = 0x23E01B00; break;
                        case WindowsShortcutType.Copy: value = 0x23E00600; break;
                        case WindowsShortcutType.Paste: value = 0x23E01900; break;
                        case WindowsShortcutType.Undo: value = 0x23E01D00; break;
                        default: changed = false; break;
                    }
                    break;

                // Open and Disabled both write 0 into the slot.
                case AssignmentType.Open:
                    value = 0;
                    changed = true;
                    break;

                case AssignmentType.Disabled:
                    changed = true;
                    value = 0;
                    break;

                case AssignmentType.Default:
                    break;
            }
            return value;
        }

        /// <summary>
        /// Callback handed to the profile-data and sync commands; it fills profile from the current
        /// preset and adds each macro a button uses to macros, keyed by macro index.
        /// </summary>
        private void InitProfile(ProfilePulsefireRaid profile, Dictionary<byte, Macro> macros)
        {
            Preset preset = null;
            // Takes the preset reference under the instance lock and uses that snapshot for the
            // rest of the method.
            lock (this)
            {
                preset = Preset;
            }
            bool changed;
            byte macroIndex;

            // Brightness is cast to byte first, then capped at 100; a setting of 150 becomes 100.
            profile.LEDIntensity = (byte)Settings.Instance.MouseBrightness;
            if (profile.LEDIntensity > 100)
                profile.LEDIntensity = 100;
            
            profile.DPIStage = 0;
            // Every DPI slot is cleared first, then slots below the preset's DPI count are filled,
            // so unused slots stay 0, black and 0.
            for (int i = 0; i < profile.DPIs.Length; i++)
            {
                profile.DPIs[i] = 0;
                profile.DPIColors[i] = Common.Color.FromRGB(0, 0, 0);
                profile.DPIBans[i] = 0;

                if (i < preset.Mouse.DPIs.Count)
                {
                    // Stored in units of 50: 800 DPI gives 16, and 1625 gives 32 because integer
                    // division truncates.
                    profile.DPIs[i] = (ushort)(preset.Mouse.DPIs[i].Dpi / 50);
                    profile.DPIColors[i] = preset.Mouse.DPIs[i].Color;
                    // 1 marks a slot that holds a configured DPI stage; cleared slots keep 0.
                    profile.DPIBans[i] = 1;
                }
                if (preset.Mouse.DPIStage == i)
                {
                    profile.DPIStage = (byte)preset.Mouse.DPIStage;
                }
            }

            // DPI slots above came from the preset's own data; from here on the stage, polling
            // rate and assignments come from the base preset when UseBaseKeyAssignments is set.
            if (preset.Mouse.UseBaseKeyAssignments)
                preset = Preset.BasePreset;

            // This is the stage the profile ends with; it replaces whatever the loop above chose.
            profile.DPIStage = (byte)preset.Mouse.DPIStage;

            profile.ReportRate = preset.Mouse.PollingRate;

            // Held while the assignment list is enumerated and searched, including the left/right
            // swap below.
            lock (preset.Mouse.Assignments)
            {
                #region Set Default Assignment

                changed = false;
                macroIndex = 0;

                // Default codes per slot; slot order matches the button index in
                // OnDeviceInputReportReceived, and an assignment overwrites a slot only when it
                // reports changed.
                profile.Buttons[0] = 0x2F00000;
                profile.Buttons[1] = 0x2F20000;
                profile.Buttons[2] = 0x2F10000;
                profile.Buttons[3] = 0x2F80000;
                profile.Buttons[4] = 0x2F90000;
                profile.Buttons[5] = 0x40000E9;
                profile.Buttons[6] = 0x40000EA;
                profile.Buttons[7] = 0x40000E2;
                profile.Buttons[8] = 0x71F00000;
                profile.Buttons[9] = 0x2F50000;
                profile.Buttons[10] = 0x2F60000;
                profile.Buttons[11] = 0x2F30000;
                profile.Buttons[12] = 0x2F40000;

                foreach (KeyAssignment assignment in preset.Mouse.Assignments)
                {
                    uint value = GetButtonAssignment(assignment, out changed);

                    // Macro assignments ignore GetButtonAssignment's result and count as changed
                    // only when a macro with the matching ID exists in the preset.
                    if (assignment.AssignmentType == AssignmentType.Macro)
                    {
                        changed = false;
                        for (int i = 0; i < preset.Mouse.Macros.Count; i++)
                        {
                            if (preset.Mouse.Macros[i].ID.Equals(assignment.MacroID))
                            {
                                // The index is the key's offset from KeyCode.Macro_1, so Macro_1
                                // gives 0 and Macro_3 gives 2.
                                macroIndex = (byte)(assignment.Key - KeyCode.Macro_1);
                                if (macros.ContainsKey(macroIndex) == false)
                                {
                                    // The first macro seen for an index is kept; later assignments
                                    // with the same index do not replace it.
                                    macros.Add(macroIndex, preset.Mouse.Macros[i].Clone());
                                }
                                // The index goes in the low byte: index 2 gives 0x53000002.
                                value = 0x53000000;
                                value |= macroIndex;

                                changed = true;
                                break;
                            }
                        }
                    }
                    if (changed)
                    {
                        if (assignment.Key == KeyCode.MouseButtonLeft)
                            profile.Buttons[0] = value;
                        if (assignment.Key == KeyCode.MouseButtonRight)
                            profile.Buttons[1] = value;
                        if (assignment.Key == KeyCode.MouseButtonMiddle)
                            profile.Buttons[2] = value;
                        if (assignment.Key == KeyCode.MouseButtonBack)
                            profile.Buttons[3] = value;
                        if (assignment.Key == KeyCode.MouseButtonForward)
                            profile.Buttons[4] = value;

                        // Slots 5 and 6 are crossed to match the input report, where index 5 is
                        // MouseButton7 and index 6 is MouseButton6.
                        if (assignment.Key == KeyCode.MouseButton6)
                            profile.Buttons[6] = value;
                        if (assignment.Key == KeyCode.MouseButton7)
                            profile.Buttons[5] = value;
                        if (assignment.Key == KeyCode.MouseButton8)
                            profile.Buttons[7] = value;

                        if (assignment.Key == KeyCode.MouseButtonDPI)
                            profile.Buttons[8] = value;
                        if (assignment.Key == KeyCode.MouseButtonLiltL)
                            profile.Buttons[9] = value;
                        if (assignment.Key == KeyCode.MouseButtonLiltR)
                            profile.Buttons[10] = value;
                        // The DPI plus and scroll-up keys share slot 11, and DPI minus and
                        // scroll-down share slot 12; a later assignment in the list wins.
                        if (assignment.Key == KeyCode.MouseButtonDPIPlus || assignment.Key == KeyCode.MouseScrollUp)
                            profile.Buttons[11] = value;
                        if (assignment.Key == KeyCode.MouseButtonDPIMinus || assignment.Key == KeyCode.MouseScrollDown)
                            profile.Buttons[12] = value;
                    }
                }
                #endregion

                #region Swap Left and Right button
                // After the loop, slots 0 and 1 are rewritten from the first mouse-function
                // assignment on the left button, replacing whatever the loop stored there.
                KeyAssignment assignment2 = 
                    preset.Mouse.Assignments.FirstOrDefault(o => (o.AssignmentType == AssignmentType.MouseFunction && o.Key == KeyCode.MouseButtonLeft));
                
                if (assignment2 != null)
                {
                    // Left assigned the right function swaps the two codes; any other mouse
                    // function on the left button restores the normal pair.
                    if (assignment2.MouseFunction == MouseFunctionType.Right)
                    {
                        profile.Buttons[1] = 0x2F00000;
                        profile.Buttons[0] = 0x2F20002;
                    }
                    else 
                    {
                        profile.Buttons[0] = 0x2F00000;
                        profile.Buttons[1] = 0x2F20002;
                    }
                    // Once the left button has decided the pair, the right button's assignment is
                    // not consulted.
                    return;
                }

                // Reached only when the left button has no mouse-function assignment; the right
                // button then decides the pair the same way.
                assignment2 =
                    preset.Mouse.Assignments.FirstOrDefault(o => (o.AssignmentType == AssignmentType.MouseFunction && o.Key == KeyCode.MouseButtonRight));

                if (assignment2 != null)
                {
                    if (assignment2.MouseFunction == MouseFunctionType.Left)
                    {
                        profile.Buttons[1] = 0x2F00000;
                        profile.Buttons[0] = 0x2F20002;
                    }
                    else
                    {
                        profile.Buttons[0] = 0x2F00000;
                        profile.Buttons[1] = 0x2F20002;
                    }
                    return;
                }
                #endregion
            }
        }

        /// <summary>
        /// Queues a profile apply followed by a profile-data write for CurrentPresetID; the data
        /// command receives InitProfile to fill the profile.
        /// </summary>
        public void ApplyBasicSettings(bool changeBrightness)
        {
            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }

            // The three guards match those in the parameterless overload, so calling this one
            // directly is gated the same way.
            if (preset == null)
                return;
            if (UpgradeMode)
                return;
            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                return;

            HXPulsefireRaidApplyProfile command = new HXPulsefireRaidApplyProfile()
            {
                ProfileID = CurrentPresetID,
                Intensity = (byte)Settings.Instance.MouseBrightness,
            };

            AddCommand(command);

            // Queued after the apply command, so the device sees them in that order.
            HXPulsefireRaidSetProfileData dataCommand = new HXPulsefireRaidSetProfileData(InitProfile)
            {
                ProfileID = CurrentPresetID,
            };
            AddCommand(dataCommand);
        }

        /// <summary>
        /// Runs the base settings, then, under the same guards, drops pending lighting commands
        /// before queuing the profile commands.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }

            if (preset == null)
                return;
            if (UpgradeMode)
                return;
            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                return;

            // Clears queued lighting commands so they are not sent ahead of the new profile data.
            ClearLightingCommands();

            ApplyBasicSettings(false);
        }

        /// <summary>
        /// After the base stores the preset, ApplyBasicSettings pushes it to the device;
        /// InitProfile reads it through the Preset property.
        /// </summary>
        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);

            ApplyBasicSettings();
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);

            // Sends only the new intensity for the current profile, with Skip set; no profile data
            // is rebuilt.
            HXPulsefireRaidApplyProfile command = new HXPulsefireRaidApplyProfile()
            {
                ProfileID = CurrentPresetID,
                Skip = true,
                Intensity = (byte)Settings.Instance.MouseBrightness,
            };

            AddCommand(command);
        }

        /// <summary>
        /// Builds one LED command from the keys' current colors; if a KeyCode appears twice, the
        /// later entry's color is used.
        /// </summary>
        public override void SetLightings(IList<KeyMap> keys)
        {
            HXPulsefireRaidSetLED command = new HXPulsefireRaidSetLED();
            lock (keys)
            {
                foreach (var key in keys)
                {
                    if (key.Key == KeyCode.TopLed1)
                        command.ColorWheel = key.Color;
                    if (key.Key == KeyCode.TopLogo)
                        command.ColorLogo = key.Color;
                }
            }
            AddCommand(command);
        }

        /// <summary>
        /// After the base frame handling, every rendered frame is sent as one LED command built
        /// from the Keys list.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);

            SetLightings(Keys);
        }

        /// <summary>
        /// Packs recorded frames into a byte array and queues a sync command with an apply command,
        /// both inside one collection so they run in order.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            // Six bytes per frame: three color bytes for each of the two LEDs; positions that
            // match no key stay 0.
            byte[] data = new byte[frames.Count * 3 * 2];
            lock (Keys)
            {
                for (int frameId = 0; frameId < frames.Count; frameId++)
                {
                    List<LightingItem> frame = frames[frameId];
                    for (int i = 0; i < frame.Count; i++)
                    {
                        // Only items whose X and Y match a key's Column and Row are written;
                        // others are skipped.
                        KeyMap key = Keys.FirstOrDefault(o => (o.Column == frame[i].X && o.Row == frame[i].Y));
                        if (key != null)
                        {
                            // Offset is frameId * 6 + Y * 3: frame 2 with Y 1 writes R, G, B at
                            // bytes 15, 16, 17.
                            data[frameId * 6 + frame[i].Y * 3] = frame[i].Color.R;
                            data[frameId * 6 + frame[i].Y * 3 + 1] = frame[i].Color.G;
                            data[frameId * 6 + frame[i].Y * 3 + 2] = frame[i].Color.B;
                        }
                    }
                }
            }

            HXCommandCollection<CMDMSPulsefireRaidBase> commands = new HXCommandCollection<CMDMSPulsefireRaidBase>();
            HXPulsefireRaidSyncProfile syncProfile = new HXPulsefireRaidSyncProfile(InitProfile, data);
            // Sync targets presetId + 1, so preset 0 is written to profile 1.
            syncProfile.ProfileID = (byte)(presetId + 1);
            syncProfile.Handler = OnUpdateSyncProgress;

            Preset preset = GetSafePreset();
            // The ID is taken from the preset itself before the switch to the base preset below,
            // which affects only the effect lookup.
            syncProfile.ID = preset.ID;
            // Integer milliseconds per frame: 1000 / 20 = 50.
            syncProfile.FrameInterval = (byte)(1000 / FramePerSecond);
            if (preset.Mouse.UseBaseEffects)
                preset = Preset.BasePreset;

            MouseEffect effect = preset.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.TriggeredFade);
            MouseEffect effect2 = preset.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.LoopedBreathing ||
                                                                           o.Type == MouseEffectType.LoopedCycle ||
                                                                           o.Type == MouseEffectType.LoopedPulse ||
                                                                           o.Type == MouseEffectType.LoopedSolid ||
                                                                           o.Type == MouseEffectType.LoopedWave);
            // An onboard fade trigger is set only when a triggered fade exists and none of the
            // five looped effects does.
            if (effect != null && effect2 == null)
            {
                syncProfile.TriggerEffect = OnboardTriggerEffect.Fade;

                // Speed is clamped to the effect's [MinInterval, MaxInterval] range first.
                int mspeed = effect.Speed;
                if (mspeed > effect.MaxInterval)
                    mspeed = effect.MaxInterval;
                if (mspeed < effect.MinInterval)
                    mspeed = effect.MinInterval;

                double dt1 = 9;
                double dt2 = 1;
                double dt3 = effect.MaxInterval - effect.MinInterval;

                // Maps the clamped speed linearly onto 1–9: with range 0–100 and speed 50, 50 /
                // 100 * 8 + 1 = 5; MinInterval gives 1 and MaxInterval gives 9.
                dt3 = (mspeed - effect.MinInterval) / dt3 * (dt1 - dt2) + dt2;

                syncProfile.TriggerSpeed = (byte)dt3;
                syncProfile.TriggerColor = effect.Color;
            }
            commands.AddCommand(syncProfile);

            HXPulsefireRaidApplyProfile applyProfile = new HXPulsefireRaidApplyProfile
            {
                Intensity = (byte)Settings.Instance.MouseBrightness,
                ProfileID = CurrentPresetID
            };
            // Applied after the sync so the device switches to CurrentPresetID at the current
            // brightness once the frames are written.
            commands.AddCommand(applyProfile);

            // OnUpdateSyncProgress reports progress for the sync step, and OnPresetSynced is set
            // on the collection as a whole.
            commands.Handler = OnPresetSynced;

            AddCommand(commands);
        }
    }
}
