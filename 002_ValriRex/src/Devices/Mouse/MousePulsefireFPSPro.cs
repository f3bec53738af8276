using ValriRex.Common;
using ValriRex.Effects.Mouse;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Device class for the SelviTec Pulsefire FPS Pro.
    /// </summary>
    class MousePulsefireFPSPro : SelviTecMouseDevice<CMDMSPulsefireFPSProBase, CMDMSPulsefireFPSProShowLighting>
    {

        #region private fields
        private Dictionary<KeyCode, byte> _normalKeys = new Dictionary<KeyCode, byte>();
        #endregion

        #region constructors
        public MousePulsefireFPSPro()
        {
            Model = SelviTecDeviceModel.MousePulsefireFPSPro;
            UpdateDeviceList.Add(0x095116D7);
            // Sets the sync frame interval in FlushSyncFramesToDevice: 1000 / 20 = 50.
            FramePerSecond = 20;
            MaxSyncFrameCount = 128;
            InitNormalKeys();
            SetupKeys();
            Engine.DeviceModel = Model;
            // This profile ID is used by ApplyProfile, SetProfileData and the first apply in
            // PreStop.
            CurrentPresetID = 4;
        }

        #endregion

        #region overridden methods

        /// <summary>
        /// Returns whether the device is ready to be used.
        /// </summary>
        protected override bool DeviceIsReady
        {
            // Both the main and the notification handle must be open before setup can run.
            get { return Device != null && NotificationDevice != null; }
        }

        /// <summary>
        /// Called when input data is received from the device.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // Reports starting 0, 2, 3 are button events. Byte 3 is the button index and byte 4 is
            // passed along with it. An index outside 0..5 is still forwarded, as KeyCode.Void.
            if (buffer[0] == 0 && buffer[1] == 2 && buffer[2] == 3)
            {
                KeyCode key = KeyCode.Void;
                switch (buffer[3])
                {
                    case 0:
                        key = KeyCode.MouseButtonLeft;
                        break;
                    case 1:
                        key = KeyCode.MouseButtonMiddle;
                        break;
                    case 2:
                        key = KeyCode.MouseButtonRight;
                        break;
                    case 3:
                        key = KeyCode.MouseButtonBack;
                        break;
                    case 4:
                        key = KeyCode.MouseButtonForward;
                        break;
                    case 5:
                        key = KeyCode.MouseButtonDPI;   //don't know why the number is not consistent here
                        break;
                }
                OnKeyReceived(key, buffer[4]);
            }
            if (buffer[0] == 0 && buffer[1] == 7 && buffer[2] == 0x41 && buffer[3] == 0x04 && buffer[4] == 0xf0)
            {
                // Byte 5 of this report is passed on as the new DPI level.
                OnMouseDPILevelChanged(buffer[5]);
            }

            // The three checks are independent, so every report is tested against all of them. A
            // report starting with three zero bytes is answered with EchoAck.
            if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0)
            {
                EchoAck();
            }
        }

        /// <summary>
        /// Opens the notificatin device.
        /// </summary>
        public override void OpenNotification(string deviceId)
        {
            // The notification handle may arrive before the main device. In that case only its ID
            // is stored, and OpenDevice opens it later.
            if (Device != null)
            {
                base.OpenNotification(deviceId);
            }
            else
            {
                NotificationDeviceID = deviceId;
            }
            // Setup runs from whichever open completes the pair, since DeviceIsReady needs both
            // handles. It is skipped in upgrade mode or when newer built-in firmware is available.
            if (IsOpened && !UpgradeMode)
            {
                //initilize device
                if (!SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
                {
                    SetupDevice();
                }
            }
        }

        /// <summary>
        /// Opens the device.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);

            UpdateID();

            // Opens the notification handle deferred by OpenNotification, except in upgrade mode.
            if (!UpgradeMode && NotificationDevice == null && !String.IsNullOrEmpty(NotificationDeviceID))
            {
                base.OpenNotification(NotificationDeviceID);
            }

            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                //initilize device
                if (DeviceIsReady)
                {
                    SetupDevice();
                }
            }
        }

        /// <summary>
        /// Do whatever the device specified needed to be initialized.
        /// </summary>
        protected override void InitDevice()
        {
            // SetEP3 is queued ahead of everything else InitDevice adds, with a Delay of 100.
            var cmd = new CMDMSPulsefireFPSProSetEP3();
            cmd.Delay = 100;
            AddCommand(cmd);
            UpdateID();
            if (!UpgradeMode)
            {
                StartEffectEngine();
            }
            // Still called in upgrade mode, but ApplyBasicSettings returns early there, so only
            // SetEP3 and the ID update take effect.
            ApplyBasicSettings();
        }

        #endregion

        #region Command things

        /// <summary>
        /// Queues a lighting command with none of its colors set.
        /// </summary>
        public override void SetAllLEDOff()
        {
            CMDMSPulsefireFPSProShowLighting cmd = new CMDMSPulsefireFPSProShowLighting();
            AddCommand(cmd);
        }

        /// <summary>
        /// Maps key codes to the one-byte codes used in button slots (see GetButtonAssignment).
        /// Dictionary.Add throws on a repeated key, so each KeyCode may appear only once. Keys not
        /// listed here cannot be assigned to a button.
        /// </summary>
        private void InitNormalKeys()
        {
            _normalKeys.Add(KeyCode.A, 0x04); // Keyboard a and A
            _normalKeys.Add(KeyCode.B, 0x05); // Keyboard b and B
            _normalKeys.Add(KeyCode.C, 0x06); // Keyboard c and C
            _normalKeys.Add(KeyCode.D, 0x07); // Keyboard d and D
            _normalKeys.Add(KeyCode.E, 0x08); // Keyboard e and E
            _normalKeys.Add(KeyCode.F, 0x09); // Keyboard f and F
            _normalKeys.Add(KeyCode.G, 0x0a); // Keyboard g and G
            _normalKeys.Add(KeyCode.H, 0x0b); // Keyboard h and H
            _normalKeys.Add(KeyCode.I, 0x0c); // Keyboard i and I
            _normalKeys.Add(KeyCode.J, 0x0d); // Keyboard j and J
            _normalKeys.Add(KeyCode.K, 0x0e); // Keyboard k and K
            _normalKeys.Add(KeyCode.L, 0x0f); // Keyboard l and L
            _normalKeys.Add(KeyCode.M, 0x10); // Keyboard m and M
            _normalKeys.Add(KeyCode.N, 0x11); // Keyboard n and N
            _normalKeys.Add(KeyCode.O, 0x12); // Keyboard o and O
            _normalKeys.Add(KeyCode.P, 0x13); // Keyboard p and P
            _normalKeys.Add(KeyCode.Q, 0x14); // Keyboard q and Q
            _normalKeys.Add(KeyCode.R, 0x15); // Keyboard r and R
            _normalKeys.Add(KeyCode.S, 0x16); // Keyboard s and S
            _normalKeys.Add(KeyCode.T, 0x17); // Keyboard t and T
            _normalKeys.Add(KeyCode.U, 0x18); // Keyboard u and U
            _normalKeys.Add(KeyCode.V, 0x19); // Keyboard v and V
            _normalKeys.Add(KeyCode.W, 0x1a); // Keyboard w and W
            _normalKeys.Add(KeyCode.X, 0x1b); // Keyboard x and X
            _normalKeys.Add(KeyCode.Y, 0x1c); // Keyboard y and Y
            _normalKeys.Add(KeyCode.Z, 0x1d); // Keyboard z and Z
            _normalKeys.Add(KeyCode.Digit_1, 0x1e); // Keyboard 1 and !
            _normalKeys.Add(KeyCode.Digit_2, 0x1f); // Keyboard 2 and @
            _normalKeys.Add(KeyCode.Digit_3, 0x20); // Keyboard 3 and #
            _normalKeys.Add(KeyCode.Digit_4, 0x21); // Keyboard 4 and $
            _normalKeys.Add(KeyCode.Digit_5, 0x22); // Keyboard 5 and %
            _normalKeys.Add(KeyCode.Digit_6, 0x23); // Keyboard 6 and ^
            _normalKeys.Add(KeyCode.Digit_7, 0x24); // Keyboard 7 and &
            _normalKeys.Add(KeyCode.Digit_8, 0x25); // Keyboard 8 and *
            _normalKeys.Add(KeyCode.Digit_9, 0x26); // Keyboard 9 and (
            _normalKeys.Add(KeyCode.Digit_0, 0x27); // Keyboard 0 and )
            _normalKeys.Add(KeyCode.Enter, 0x28); // Keyboard Return (ENTER)
            _normalKeys.Add(KeyCode.Escape, 0x29); // Keyboard Escape
            _normalKeys.Add(KeyCode.Backspace, 0x2a); // Keyboard Delete (Backspace)
            _normalKeys.Add(KeyCode.Tab, 0x2b); // Keyboard Tab
            _normalKeys.Add(KeyCode.Space, 0x2c); // Keyboard Spacebar
            _normalKeys.Add(KeyCode.Minus, 0x2d); // Keyboard - and _
            _normalKeys.Add(KeyCode.Plus, 0x2e); // Keyboard = and + 
            _normalKeys.Add(KeyCode.BracketOpen, 0x2f); // Keyboard [ and {
            _normalKeys.Add(KeyCode.BracketClose, 0x30); // Keyboard ] and }
            _normalKeys.Add(KeyCode.Backslash, 0x31); // Keyboard \ and |
            _normalKeys.Add(KeyCode.K42, 0x32); // Keyboard Non-US # and ~
            _normalKeys.Add(KeyCode.Semicolon, 0x33); // Keyboard ; and :
            _normalKeys.Add(KeyCode.SingleQuote, 0x34); // Keyboard ' and "
            _normalKeys.Add(KeyCode.Tilde, 0x35); // Keyboard ` and ~
            _normalKeys.Add(KeyCode.Comma, 0x36); // Keyboard , and <
            _normalKeys.Add(KeyCode.Dot, 0x37); // Keyboard . and >
            _normalKeys.Add(KeyCode.Slash, 0x38); // Keyboard / and ?
            _normalKeys.Add(KeyCode.Caps, 0x39); // Keyboard Caps Lock
            _normalKeys.Add(KeyCode.F1, 0x3a); // Keyboard F1
            _normalKeys.Add(KeyCode.F2, 0x3b); // Keyboard F2
            _normalKeys.Add(KeyCode.F3, 0x3c); // Keyboard F3
            _normalKeys.Add(KeyCode.F4, 0x3d); // Keyboard F4
            _normalKeys.Add(KeyCode.F5, 0x3e); // Keyboard F5
            _normalKeys.Add(KeyCode.F6, 0x3f); // Keyboard F6
            _normalKeys.Add(KeyCode.F7, 0x40); // Keyboard F7
            _normalKeys.Add(KeyCode.F8, 0x41); // Keyboard F8
            _normalKeys.Add(KeyCode.F9, 0x42); // Keyboard F9
            _normalKeys.Add(KeyCode.F10, 0x43); // Keyboard F10
            _normalKeys.Add(KeyCode.F11, 0x44); // Keyboard F11
            _normalKeys.Add(KeyCode.F12, 0x45); // Keyboard F12
            _normalKeys.Add(KeyCode.Print, 0x46); // Keyboard Print Screen
            _normalKeys.Add(KeyCode.Scroll, 0x47); // Keyboard Scroll Lock
            _normalKeys.Add(KeyCode.Pause, 0x48); // Keyboard Pause Break
            _normalKeys.Add(KeyCode.Insert, 0x49); // Keyboard Insert
            _normalKeys.Add(KeyCode.Home, 0x4a); // Keyboard Home
            _normalKeys.Add(KeyCode.PageUp, 0x4b); // Keyboard Page Up
            _normalKeys.Add(KeyCode.Delete, 0x4c); // Keyboard Delete Forward
            _normalKeys.Add(KeyCode.End, 0x4d); // Keyboard End
            _normalKeys.Add(KeyCode.PageDown, 0x4e); // Keyboard Page Down
            _normalKeys.Add(KeyCode.Right, 0x4f); // Keyboard Right
            _normalKeys.Add(KeyCode.Left, 0x50); // Keyboard Left
            _normalKeys.Add(KeyCode.Down, 0x51); // Keyboard Down
            _normalKeys.Add(KeyCode.Up, 0x52); // Keyboard Up
            _normalKeys.Add(KeyCode.NumLock, 0x53); // Keypad Num Lock and Clear
            _normalKeys.Add(KeyCode.Pad_Divide, 0x54); // Keypad /
            _normalKeys.Add(KeyCode.Pad_Multiply, 0x55); // Keypad *
            _normalKeys.Add(KeyCode.Pad_Minus, 0x56); // Keypad -
            _normalKeys.Add(KeyCode.Pad_Plus, 0x57); // Keypad +
            _normalKeys.Add(KeyCode.Pad_Enter, 0x58); // Keypad ENTER
            _normalKeys.Add(KeyCode.Pad_1, 0x59); // Keypad 1 and End
            _normalKeys.Add(KeyCode.Pad_2, 0x5a); // Keypad 2 and Down Arrow
            _normalKeys.Add(KeyCode.Pad_3, 0x5b); // Keypad 3 and PageDn
            _normalKeys.Add(KeyCode.Pad_4, 0x5c); // Keypad 4 and Left Arrow
            _normalKeys.Add(KeyCode.Pad_5, 0x5d); // Keypad 5
            _normalKeys.Add(KeyCode.Pad_6, 0x5e); // Keypad 6 and Right Arrow
            _normalKeys.Add(KeyCode.Pad_7, 0x5f); // Keypad 7 and Home
            _normalKeys.Add(KeyCode.Pad_8, 0x60); // Keypad 8 and Up Arrow
            _normalKeys.Add(KeyCode.Pad_9, 0x61); // Keypad 9 and Page Up
            _normalKeys.Add(KeyCode.Pad_0, 0x62); // Keypad 0 and Insert
            _normalKeys.Add(KeyCode.Pad_Dot, 0x63); // Keypad . and Delete
            _normalKeys.Add(KeyCode.K45, 0x64); // Keyboard Non-US \ and |
            _normalKeys.Add(KeyCode.App, 0x65); // Keyboard Application
            _normalKeys.Add(KeyCode.KeyboardPower, 0x66); // Keyboard Power
            _normalKeys.Add(KeyCode.Pad_Equal, 0x67); // Keypad =
            _normalKeys.Add(KeyCode.F13, 0x68); // Keyboard F13
            _normalKeys.Add(KeyCode.F14, 0x69); // Keyboard F14
            _normalKeys.Add(KeyCode.F15, 0x6a); // Keyboard F15
            _normalKeys.Add(KeyCode.F16, 0x6b); // Keyboard F16
            _normalKeys.Add(KeyCode.F17, 0x6c); // Keyboard F17
            _normalKeys.Add(KeyCode.F18, 0x6d); // Keyboard F18
            _normalKeys.Add(KeyCode.F19, 0x6e); // Keyboard F19
            _normalKeys.Add(KeyCode.F20, 0x6f); // Keyboard F20
            _normalKeys.Add(KeyCode.F21, 0x70); // Keyboard F21
            _normalKeys.Add(KeyCode.F22, 0x71); // Keyboard F22
            _normalKeys.Add(KeyCode.F23, 0x72); // Keyboard F23
            _normalKeys.Add(KeyCode.F24, 0x73); // Keyboard F24
            _normalKeys.Add(KeyCode.LCtrl, 0xe0); // Keyboard Left Control
            _normalKeys.Add(KeyCode.LShift, 0xe1); // Keyboard Left Shift
            _normalKeys.Add(KeyCode.LAlt, 0xe2); // Keyboard Left Alt
            _normalKeys.Add(KeyCode.LWin, 0xe3); // Keyboard Left GUI
            _normalKeys.Add(KeyCode.RCtrl, 0xe4); // Keyboard Right Control
            _normalKeys.Add(KeyCode.RShift, 0xe5); // Keyboard Right Shift
            _normalKeys.Add(KeyCode.RAlt, 0xe6); // Keyboard Right Alt
            _normalKeys.Add(KeyCode.RWin, 0xe7); // Keyboard Right GUI
        }

        /// <summary>
        /// Only the logo is registered here. SetLightings and FillRGB also handle TopLed keys if
        /// present.
        /// </summary>
        private void SetupKeys()
        {
            //all the case/switch for mouse LEDs is done in rendering process (that is RenderFrameToDevice).
            Keys.Add(new KeyMap(KeyCode.TopLogo, 411, 213, 63, 32));
        }

        /// <summary>
        /// Parses the device keyboard function and convert it to byte code.
        /// </summary>
        private uint GetButtonAssignment(KeyAssignment assignment, out bool changed)
        {
            // Returns 0 with changed false when nothing applies (Default, an unknown sub-type, an
            // unmapped key), so the caller keeps the slot's default. Open and Disabled return 0
            // with changed true, which writes 0 into the slot.
            uint function = 0x00;
            changed = false;
            switch (assignment.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    if (assignment.KeyboardFunction != KeyCode.Void && _normalKeys.ContainsKey(assignment.KeyboardFunction))
                    {
                        function = _normalKeys[assignment.KeyboardFunction];
                        // The key code sits in bits 16..23: A (0x04) becomes 0x00040000.
                        function <<= 16;
                        changed = true;
                    }
                    break;
                case AssignmentType.MouseFunction:
                    changed = true;
                    switch (assignment.MouseFunction)
                    {
                        case MouseFunctionType.Left:
                            function = 0x2f00000;
                            break;
                        case MouseFunctionType.Right:
                            function = 0x2f20002;
                            break;
                        case MouseFunctionType.Middle:
                            function = 0x2f10001; // ExtraParameter 0x01 for middle button
                            break;
                        case MouseFunctionType.Previous:
                            function = 0x2f80000; // Button 4
                            break;
                        case MouseFunctionType.Forward:
                            function = 0x2f90000; // Button 5
                            break;
                        case MouseFunctionType.ScrollUp:
                            function = 0x2f40000; // Mouse Scroll Forward
                            break;
                        case MouseFunctionType.ScrollDown:
                            function = 0x2f30000; // Mouse Scroll Backward
                            break;
                        case MouseFunctionType.DPI:
                            function = 0x71f00000;
                            break;
                        case MouseFunctionType.TiltL:
                            function = 0x2f50000;
                            break;
                        case MouseFunctionType.TiltR:
                            function = 0x2f60000;
                            break;
                        default:
                            changed = false;
                            break;
                    }
                    break;
                case AssignmentType.Multimedia:
                    changed = true;
                    switch (assignment.Multimedia)
                    {
                        case MultimediaType.VolumeUp:
                            function = 0x40000e9;
                            break;
                        case MultimediaType.VolumeDown:
                            function = 0x40000ea;
                            break;
                        case MultimediaType.MuteVolume:
                            function = 0x40000e2;
                            break;
                        case MultimediaType.PlayPause:
                            function = 0x40000cd;
                            break;
                        case MultimediaType.NextTrack:
                            function = 0x40000b5;
                            break;
                        case MultimediaType.PreviousTrack:
                            function = 0x40000b6;
                            break;
                        case MultimediaType.Stop:
                            function = 0x40000b7;
                            break;
                        default:
                            changed = false;
                            break;
                    }
                    break;
                case AssignmentType.WindowsShortcut:
                    changed = true;
                    switch (assignment.WindowsShortcut)
                    {
                        // ShowDesktop and CloseApps set changed but leave the code at 0, so the
                        // button is written as 0, the same as Disabled.
                        case WindowsShortcutType.ShowDesktop:
                            break;
                        case WindowsShortcutType.CloseApps:
                            break;
                        case WindowsShortcutType.LaunchTaskManager:
                            function = 0x5002300;
                            break;
                        case WindowsShortcutType.OpenSystemUtilitySettingMenu:
                            function = 0x5002400;
                            break;
                        case WindowsShortcutType.CycleApps:
                            function = 0x23e32b00;
                            break;
                        case WindowsShortcutType.SwitchApps:
                            function = 0x23e22b00;
                            break;
                        case WindowsShortcutType.Cut:
                            function = 0x23e01b00;
                            break;
                        case WindowsShortcutType.Copy:
                            function = 0x23e00600;
                            break;
                        case WindowsShortcutType.Paste:
                            function = 0x23e01900;
                            break;
                        case WindowsShortcutType.Undo:
                            function = 0x23e01d00;
                            break;
                        default:
                            changed = false;
                            break;
                    }
                    break;
                case AssignmentType.Open:
                    function = 0;
                    changed = true;
                    break;
                case AssignmentType.Disabled:
                    function = 0;
                    changed = true;
                    break;
                // Macro assignments also land here. InitProfile resolves them afterwards.
                case AssignmentType.Default:
                default:
                    break;
            }
            return function;
        }

        /// <summary>
        /// Change the brightness
        /// </summary>
        /// <param name="brightness"></param>
        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            // Re-applies the current profile with the new intensity. Intensity is read from
            // Settings rather than from the argument and cast to byte.
            CMDMSPulsefireFPSProApplyProfile cmd = new CMDMSPulsefireFPSProApplyProfile();
            cmd.ProfileID = CurrentPresetID;
            cmd.Skip = true;
            cmd.Intensity = (byte)Settings.Instance.MouseBrightness;
            AddCommand(cmd);
        }


        /// <summary>
        /// Initialize the specified profile according to the user settings.
        /// </summary>
        private void InitProfile(ProfilePulsefireFPSPro profile, Dictionary<byte, Macro> macros)
        {
            // Fills the profile from the current preset. DPI stages come from the effects preset
            // (or its base), and button codes from the assignments preset (or its base). Macro
            // assignments add clones to macros keyed by index; an index already present keeps its
            // first macro.
            profile.LEDIntensity = (byte)Settings.Instance.MouseBrightness;
            int dpiValue = 0;
            Preset p = null;
            lock (this)
            {
                p = Preset;
            }

            // Requires a preset to be set. ApplyBasicSettings returns early when there is none.
            if (p.Mouse.UseBaseEffects)
            {
                p = Preset.BasePreset;
            }

            //
            // Setup DPIs
            //
            profile.DPIStage = 0;
            for (int i = 0; i < profile.DPIBans.Length; ++i)
            {
                profile.DPIBans[i] = 0;
                dpiValue = 0;
                // Stages past the preset's DPI count are written as 0 and turned off in DPIBans.
                // Their DPIColors entries are left as they were.
                if (i < p.Mouse.DPIs.Count)
                {
                    ValriRex.Model.Mouse.DPI dpi = p.Mouse.DPIs[i];
                    // DPI is stored in units of 50: 1600 becomes 32, and 1625 also becomes 32
                    // because integer division drops the remainder.
                    dpiValue = dpi.Dpi / 50;
                    profile.DPIBans[i] = 1;
                    profile.DPIColors[i] = dpi.Color;
                }

                profile.DPIs[i] = (ushort)dpiValue;
                if (p.Mouse.DPIStage == i)
                {
                    profile.DPIStage = (byte)p.Mouse.DPIStage;
                }
            }
            // The stage comes straight from the preset, whether or not it matched a configured
            // slot in the loop.
            profile.DPIStage = (byte)p.Mouse.DPIStage;
            profile.ReportRate = p.Mouse.PollingRate;

            //
            // Setup Key Assignments
            //
            lock (this)
            {
                p = Preset;
            }

            if (p.Mouse.UseBaseKeyAssignments)
            {
                p = Preset.BasePreset;
            }

            bool changed = false;
            lock (p.Mouse.Assignments)
            {
                // All slots are reset to their defaults before assignments are applied, so a
                // button without a changed assignment keeps its stock function. Slots 8 and 9 are
                // always cleared.
                profile.Buttons[0] = 0x2f00000; //mouse left click for Index 0
                profile.Buttons[1] = 0x2f10001; //mouse middle click for index 1
                profile.Buttons[2] = 0x2f20002; //mouse right click for index 2
                profile.Buttons[3] = 0x2f80003; //mouse back forward click for index 3 /Mouse Button 4
                profile.Buttons[4] = 0x2f90004; //mouse back forward click for index 4 /Mouse Button 5
                profile.Buttons[5] = 0x71f00000; //mouse DPI for index 5
                profile.Buttons[6] = 0x2f30000; //mouse wheel backward for index 6
                profile.Buttons[7] = 0x2f40000; //mouse wheel forward for index 7
                profile.Buttons[8] = 0;
                profile.Buttons[9] = 0;

                foreach (KeyAssignment assignment in p.Mouse.Assignments)
                {
                    uint mapping = GetButtonAssignment(assignment, out changed);
                    if (assignment.AssignmentType == AssignmentType.Macro)
                    {
                        // A macro assignment counts only when a macro with the same ID exists in
                        // the preset. Otherwise changed stays false and the button keeps its
                        // default code.
                        changed = false;
                        for (int i = 0; i < p.Mouse.Macros.Count; ++i)
                        {
                            if (p.Mouse.Macros[i].ID.Equals(assignment.MacroID))
                            {
                                // The macro index is the button's KeyCode minus 512, e.g. a key
                                // value of 515 gives index 3 and the code 0x53000003. The byte
                                // cast keeps only the low 8 bits of the difference.
                                byte idx = (byte)(assignment.Key - 512);
                                if (!macros.ContainsKey(idx))
                                {
                                    macros.Add(idx, p.Mouse.Macros[i].Clone());
                                }
                                mapping = 0x53000000;
                                mapping |= idx; // macro idx

                                changed = true;
                                break;
                            }
                        }
                    }

                    // Only the six physical buttons are mapped. Assignments on any other key are
                    // ignored here.
                    if (changed)
                    {
                        if (assignment.Key == KeyCode.MouseButtonLeft)
                        {
                            profile.Buttons[0] = mapping;
                        }
                        if (assignment.Key == KeyCode.MouseButtonRight)
                        {
                            profile.Buttons[2] = mapping;
                        }
                        if (assignment.Key == KeyCode.MouseButtonMiddle)
                        {
                            profile.Buttons[1] = mapping;
                        }
                        if (assignment.Key == KeyCode.MouseButtonBack)
                        {
                            profile.Buttons[3] = mapping;
                        }
                        if (assignment.Key == KeyCode.MouseButtonForward)
                        {
                            profile.Buttons[4] = mapping;
                        }
                        if (assignment.Key == KeyCode.MouseButtonDPI)
                        {
                            profile.Buttons[5] = mapping;
                        }
                    }
                }
                // After the loop, slots 0 and 2 are rewritten whenever the left button has a
                // mouse-function assignment, replacing what the loop wrote there. A Right
                // assignment swaps the two codes. The return skips the right-button check below.
                KeyAssignment ka = p.Mouse.Assignments.FirstOrDefault(o => o.AssignmentType == AssignmentType.MouseFunction && o.Key == KeyCode.MouseButtonLeft);
                if (ka != null)
                {
                    if (ka.MouseFunction == MouseFunctionType.Right)
                    {
                        profile.Buttons[2] = 0x2f00000; //mouse left click
                        profile.Buttons[0] = 0x2f20000; //mouse right click
                    }
                    else
                    {
                        profile.Buttons[0] = 0x2f00000; //mouse left click
                        profile.Buttons[2] = 0x2f20000; //mouse right click
                    }
                    return;

                }
                // Reached only when the left button has no mouse-function assignment. A Left
                // assignment on the right button swaps slots 0 and 2 the same way.
                ka = p.Mouse.Assignments.FirstOrDefault(o => o.AssignmentType == AssignmentType.MouseFunction && o.Key == KeyCode.MouseButtonRight);
                if (ka != null)
                {
                    if (ka.MouseFunction == MouseFunctionType.Left)
                    {
                        profile.Buttons[2] = 0x2f00000; //mouse left click
                        profile.Buttons[0] = 0x2f20000; //mouse right click
                    }
                    else
                    {
                        profile.Buttons[0] = 0x2f00000; //mouse left click
                        profile.Buttons[2] = 0x2f20000; //mouse right click
                    }
                }
            }
        }

        /// <summary>
        /// Sets the settings to the device.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            Preset p = null;
            lock (this)
            {
                p = Preset;
            }

            if (p == null)
            {
                return;
            }

            if (UpgradeMode)
            {
                return;
            }

            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                return;
            }

            // Pending lighting commands are dropped before the profile is re-applied. Nothing is
            // queued when there is no preset, in upgrade mode, or when newer built-in firmware
            // exists; the base call still runs.
            ClearLightingCommands();

            CMDMSPulsefireFPSProApplyProfile apply = new CMDMSPulsefireFPSProApplyProfile();
            apply.ProfileID = CurrentPresetID;
            apply.Intensity = (byte)Settings.Instance.MouseBrightness;
            AddCommand(apply);

            // The command is given InitProfile to build its profile data, rather than a filled
            // profile.
            CMDMSPulsefireFPSProSetProfileData data = new CMDMSPulsefireFPSProSetProfileData(InitProfile);
            data.ProfileID = CurrentPresetID;
            AddCommand(data);

            ApplyKeyAssignments(p.Mouse.Assignments);
        }

        /// <summary>
        /// Apply preset to device.
        /// </summary>
        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }

        /// <summary>
        /// Before the app stops.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();
            if (!UpgradeMode)
            {
                // Adds straight to Commands under its lock instead of going through AddCommand. It
                // first re-applies the current profile at intensity 100, then switches to profile
                // 1 at intensity 100, so profile 1 is the last one applied on exit.
                lock (this.Commands)
                {
                    CMDMSPulsefireFPSProApplyProfile apply = new CMDMSPulsefireFPSProApplyProfile();
                    apply.ProfileID = CurrentPresetID;
                    apply.Intensity = 100;
                    apply.Delay = 100;
                    Commands.Add(apply);

                    
                    apply = new CMDMSPulsefireFPSProApplyProfile();
                    apply.ProfileID = 1;
                    apply.Intensity = 100;
                    apply.Delay = 100;
                    Commands.Add(apply);
                }
            }

        }

        /// <summary>
        /// Called when the app is exiting.
        /// </summary>
        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
        }

        #endregion

        #region Lighting things
        /// <summary>
        /// Render a frame of lighting to the device.
        /// </summary>
        /// <param name="items"></param>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            //realize "items" on the Keys
            SetLightings(Keys);
        }

        public override void SetLightings(IList<KeyMap> keys)
        {


            CMDMSPulsefireFPSProShowLighting lt = new CMDMSPulsefireFPSProShowLighting();
            lock (keys)
            {
                // Every key other than the logo writes ScrollColor, so with several such keys the
                // last one in the list wins.
                foreach (var key in keys)
                {
                    if (key.Key == KeyCode.TopLogo)
                    {
                        lt.LogoColor = key.Color;
                    }
                    else
                    {
                        var info = key.Key.ToString();
                        if(info.StartsWith("TopLed"))
                        {
                            int led = int.Parse(info.Substring(6));
                        }
                        lt.ScrollColor = key.Color;
                    }
                }
            }

            AddCommand(lt);
        }

        /// <summary>
        /// Fills a planar buffer: red for LED n at n, green at 32 + n, blue at 64 + n, and the logo
        /// RGB at 100..102, so rgb must hold at least 103 bytes. A key named TopLed3 lands in slot
        /// 2: R at 2, G at 34, B at 66.
        /// </summary>
        private void FillRGB(List<LightingItem> frames, byte[] rgb)
        {
            int led = 0;
            lock (Keys)
            {
                foreach (var key in Keys)
                {
                    var lt = frames.FirstOrDefault(o => o.X == key.Column && o.Y == key.Row);
                    if (lt.On)
                    {
                        if (key.Key == KeyCode.TopLogo)
                        {
                            rgb[100] = lt.Color.R;
                            rgb[101] = lt.Color.G;
                            rgb[102] = lt.Color.B;
                        }
                        else
                        {
                            var info = key.Key.ToString();
                            if (info.StartsWith("TopLed"))
                            {
                                // Names are one-based (TopLed1 is slot 0). A key whose name
                                // doesn't start with TopLed reuses the slot of the previous TopLed
                                // key, or slot 0 if none came before.
                                led = int.Parse(info.Substring(6)) - 1;
                            }

                            rgb[led] = lt.Color.R;
                            rgb[32 + led] = lt.Color.G;
                            rgb[64 + led] = lt.Color.B;
                        }

                    }
                }
            }
        }

        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);
            // Nothing is sent for an empty frame list, though the base call still runs.
            if (frames.Count == 0)
            {
                return;
            }

            //the top led is created from the sync frames layer. we just need to lock the lighting and make checking for the RGB per frames
            byte profile = (byte)(presetId + 1);
            // Six bytes per frame: the row-0 color is written twice, as R G B R G B. Frames with
            // nothing on row 0 stay zero. For the 128-frame maximum this is 768 bytes.
            byte[] rgb = new byte[6 * frames.Count];
            for (int f = 0; f < frames.Count; ++f)
            {
                if (frames[f].Count > 0)
                {
                    // Only the row-0 item of each frame is used.
                    var item = frames[f].FirstOrDefault(o => o.Y == 0);
                    if (item != null)
                    {
                        rgb[f * 6 + 0] = item.Color.R;
                        rgb[f * 6 + 1] = item.Color.G;
                        rgb[f * 6 + 2] = item.Color.B;
                        rgb[f * 6 + 3] = item.Color.R;
                        rgb[f * 6 + 4] = item.Color.G;
                        rgb[f * 6 + 5] = item.Color.B;
                    }
                    item = frames[f].FirstOrDefault(o => o.Y == 1);
                }

            }
            HXCommandCollection<CMDMSPulsefireFPSProBase> cmds = new HXCommandCollection<CMDMSPulsefireFPSProBase>();
            CMDMSPulsefireFPSProSyncProfile cmd = new CMDMSPulsefireFPSProSyncProfile(InitProfile, rgb);
            cmd.Handler = OnUpdateSyncProgress;
            // The device profile number is presetId + 1, so preset 0 is written to profile 1.
            cmd.ProfileID = profile;
            // With 20 frames per second this is 1000 / 20 = 50. The integer result must fit a
            // byte, so FramePerSecond has to be at least 4.
            cmd.FrameInterval = (byte)(1000 / FramePerSecond);

            Preset p = GetSafePreset();
            // Without a preset, return before anything is queued, so neither the sync upload nor
            // the profile apply is sent.
            if (p == null)
            {
                return;
            }
            cmd.ID = Preset.ID;

            if (p.Mouse.UseBaseEffects)
            {
                p = Preset.BasePreset;
            }

            MouseEffect triggered = p.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.TriggeredFade);
            MouseEffect loop = p.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.LoopedBreathing || o.Type == MouseEffectType.LoopedCycle || o.Type == MouseEffectType.LoopedPulse || o.Type == MouseEffectType.LoopedSolid || o.Type == MouseEffectType.LoopedWave);

            // The onboard fade trigger is only requested when the preset has a triggered fade and
            // no looped effect. Otherwise TriggerEffect keeps whatever the command starts with.
            if (triggered != null && loop == null)
            {
                //this is supported with this mouse
                cmd.TriggerEffect = OnboardTriggerEffect.Fade;

                int s = triggered.Speed;
                if (s > triggered.MaxInterval)
                {
                    s = triggered.MaxInterval;
                }
                if (s < triggered.MinInterval)
                {
                    s = triggered.MinInterval;
                }

                //speed range is 15(most slow) - 5(fastest)
                double slowest = 15;
                double fastest = 5;
                double field = triggered.MaxInterval - triggered.MinInterval;
                double spd = s - triggered.MinInterval;
                // Maps the clamped speed linearly onto 5..15, so a larger Speed gives a slower
                // fade. With MinInterval 1 and MaxInterval 11, Speed 6 gives (5 / 10) * 10 + 5 =
                // 10. The clamp above keeps the result inside 5..15.
                spd = (double)spd / field * (slowest - fastest) + fastest;

                cmd.TriggerSpeed = (byte)spd;
                cmd.TriggerColor = triggered.Color;
            }


            cmds.AddCommand(cmd);

            // Queued after the sync command in the same collection, with the current profile ID
            // and brightness.
            CMDMSPulsefireFPSProApplyProfile apply = new CMDMSPulsefireFPSProApplyProfile();
            apply.Intensity = (byte)Settings.Instance.MouseBrightness;
            apply.ProfileID = CurrentPresetID;
            cmds.AddCommand(apply);

            // OnPresetSynced is attached to the whole collection. Progress is reported separately
            // through OnUpdateSyncProgress on the sync command.
            cmds.Handler = OnPresetSynced;
            AddCommand(cmds);
        }
        #endregion
    }
}
