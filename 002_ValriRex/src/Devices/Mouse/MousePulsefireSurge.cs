/*
 * Drives a mouse with 32 ring LEDs plus a logo LED by turning presets, key assignments, DPI stages
 * and lighting frames into queued device commands, and by turning incoming reports back into key,
 * DPI and acknowledgement events. Opening needs two handles, the main device and the notification
 * device, and setup runs only once both are open, the device is not in upgrade mode and no newer
 * built-in firmware is pending. Settings are pushed as an ordered batch: apply profile, DPI LED
 * colours, profile data built by InitProfile, then key assignments. Live effects go out per frame
 * through SetLightings, while FlushSyncFramesToDevice packs recorded frames with the profile into
 * one onboard sync collection.
 */
using ValriRex.Common;
using ValriRex.Effects;
using ValriRex.Effects.Mouse;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ValriRex.Devices.Mouse
{
    public class MousePulsefireSurge : SelviTecMouseDevice<CMDMSPulsefireSurgeBase, HXPulsefireSurgeSetAPLED>
    {
        /// <summary>
        /// Lookup from a keyboard KeyCode to the one-byte code written into a button slot; the
        /// values follow the USB HID keyboard usage IDs, so letters run from 0x04 and the modifiers
        /// sit at 0xE0 to 0xE7. It is filled once in the constructor, and GetButtonAssignment
        /// ignores any key that is missing from it.
        /// </summary>
        private Dictionary<KeyCode, byte> _normalKeys = new Dictionary<KeyCode, byte>();

        /// <summary>
        /// The tables must be filled before anything reads them, so InitNormalKeys and SetupKeys
        /// run last, after the model, engine model and frame settings are set.
        /// </summary>
        public MousePulsefireSurge()
        {
            Model = SelviTecDeviceModel.MousePulsefireSurge;
            CurrentPresetID = 4;
            // The engine is told the model here so that later rendering works against this
            // device's layout.
            Engine.DeviceModel = Model;
            UpdateDeviceList.Add(156309203);
            // FramePerSecond also sets the onboard sync frame interval: 1000 / 25 gives 40 in
            // FlushSyncFramesToDevice.
            FramePerSecond = 25;
            MaxSyncFrameCount = 160;

            InitNormalKeys();
            SetupKeys();
        }

        /// <summary>
        /// Both handles are needed: commands go to Device, and reports such as echoes and key
        /// presses come back through NotificationDevice.
        /// </summary>
        protected override bool DeviceIsReady { get { return Device != null && NotificationDevice != null; } }

        /// <summary>
        /// The base handler runs first, then three independent byte patterns are checked, so one
        /// report can match more than one branch. Every branch reads buffer[0] through buffer[2],
        /// the DPI branch reads up to buffer[5], and the buffer is not checked for length.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // For a button report, the fourth byte selects the physical button and the fifth byte
            // is passed unchanged to OnKeyReceived.
            if (buffer[0] == 0x00 && buffer[1] == 0x02 && buffer[2] == 0x03)//Custom key mapping
            {
                var key = KeyCode.Void;
                var assignedKey = (int)buffer[3];
                switch (assignedKey)
                {
                    case 0x00:
                        key = KeyCode.MouseButtonLeft;
                        break;
                    case 0x02:
                        key = KeyCode.MouseButtonRight;
                        break;
                    case 0x01:
                        key = KeyCode.MouseButtonMiddle;
                        break;
                    case 0x03:
                        key = KeyCode.MouseButtonDPI;
                        break;
                    case 0x04:
                        key = KeyCode.MouseButtonForward;
                        break;
                    case 0x05:
                        key = KeyCode.MouseButtonBack;
                        break;
                    // Codes 0x06 and 0x07, and any code with no case, leave the key as
                    // KeyCode.Void, yet OnKeyReceived is still raised.
                    case 0x06:
                        break;
                    case 0x07:
                        break;
                }
                OnKeyReceived(key, buffer[4]);
            }
            // A report that begins 00 07 41 04 F0 carries the new DPI stage index in its sixth
            // byte.
            if (buffer[0] == 0x00 && buffer[1] == 0x07 && buffer[2] == 0x41 && buffer[3] == 0x04 && buffer[4] == 0xF0)
            {
                OnMouseDPILevelChanged(buffer[5]);
            }

            //Echo, for confirm a control command is finished.
            if (buffer[0] == 0x00 && buffer[1] == 0x00 && buffer[2] == 0x00)
            {
                // Marks the last queued command as finished, so the command queue can move on to
                // the next one.
                EchoAck();
            }

        }

        /// <summary>
        /// Either handle may open first. If the main device is not open yet, only the ID is stored,
        /// and OpenDevice opens the notification handle with it later.
        /// </summary>
        public override void OpenNotification(string deviceId)
        {
            if (Device != null)
            {
                base.OpenNotification(deviceId);
            }
            else
            {
                NotificationDeviceID = deviceId;
            }

            // Setup is skipped while a newer built-in firmware is pending, so an upgrade can run
            // before settings are pushed.
            if (IsOpened && !UpgradeMode)
            {
                if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                    return;

                // Of the two opens, whichever makes DeviceIsReady true calls SetupDevice.
                if (DeviceIsReady)
                    SetupDevice();
            }
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            // UpdateID runs right after the base open and before the notification handle is opened
            // below.
            UpdateID();

            // This covers the case where OpenNotification came first and could only store its ID
            // while Device was null.
            if (!UpgradeMode && NotificationDevice == null && !string.IsNullOrEmpty(NotificationDeviceID))
            {
                base.OpenNotification(NotificationDeviceID);
            }
            if (IsOpened && !UpgradeMode)
            {
                if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                    return;
                if (DeviceIsReady)
                    SetupDevice();
            }
        }

        /// <summary>
        /// Runs once at setup. The EP3 command is queued first, with a 100 delay, so it reaches the
        /// device ahead of any profile or lighting command.
        /// </summary>
        protected override void InitDevice()
        {
            HXPulsefireSurgeSetEP3 cmdToSetEP3 = new HXPulsefireSurgeSetEP3() { Delay = 100 };
            AddCommand(cmdToSetEP3);
            // In upgrade mode only the EP3 command is queued: no settings are applied and the
            // effect engine does not start.
            if (!UpgradeMode)
            {
                ApplyBasicSettings();
                StartEffectEngine();
            }
        }

        /// <summary>
        /// A new SetAPLED command is sent as it is, with no colours written into it.
        /// </summary>
        public override void SetAllLEDOff()
        {
            CMDMSPulsefireSurgeBase cmdToSet = new HXPulsefireSurgeSetAPLED();
            AddCommand(cmdToSet);
        }

        /// <summary>
        /// Each KeyCode is added exactly once; a second Add of the same key would throw
        /// ArgumentException in the constructor.
        /// </summary>
        private void InitNormalKeys()
        {
            _normalKeys.Add(KeyCode.A, 0x04);
            _normalKeys.Add(KeyCode.B, 0x05);
            _normalKeys.Add(KeyCode.C, 0x06);
            _normalKeys.Add(KeyCode.D, 0x07);
            _normalKeys.Add(KeyCode.E, 0x08);
            _normalKeys.Add(KeyCode.F, 0x09);
            _normalKeys.Add(KeyCode.G, 0x0a);
            _normalKeys.Add(KeyCode.H, 0x0b);
            _normalKeys.Add(KeyCode.I, 0x0c);
            _normalKeys.Add(KeyCode.J, 0x0d);
            _normalKeys.Add(KeyCode.K, 0x0e);
            _normalKeys.Add(KeyCode.L, 0x0f);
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
            _normalKeys.Add(KeyCode.W, 0x1a);
            _normalKeys.Add(KeyCode.X, 0x1b);
            _normalKeys.Add(KeyCode.Y, 0x1c);
            _normalKeys.Add(KeyCode.Z, 0x1d);
            _normalKeys.Add(KeyCode.Digit_1, 0x1e);
            _normalKeys.Add(KeyCode.Digit_2, 0x1f);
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
            _normalKeys.Add(KeyCode.Backspace, 0x2a);
            _normalKeys.Add(KeyCode.Tab, 0x2b);
            _normalKeys.Add(KeyCode.Space, 0x2c);
            _normalKeys.Add(KeyCode.Minus, 0x2d);
            _normalKeys.Add(KeyCode.Plus, 0x2e);
            _normalKeys.Add(KeyCode.BracketOpen, 0x2f);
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
            _normalKeys.Add(KeyCode.F1, 0x3a);
            _normalKeys.Add(KeyCode.F2, 0x3b);
            _normalKeys.Add(KeyCode.F3, 0x3c);
            _normalKeys.Add(KeyCode.F4, 0x3d);
            _normalKeys.Add(KeyCode.F5, 0x3e);
            _normalKeys.Add(KeyCode.F6, 0x3f);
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
            _normalKeys.Add(KeyCode.Home, 0x4a);
            _normalKeys.Add(KeyCode.PageUp, 0x4b);
            _normalKeys.Add(KeyCode.Delete, 0x4c);
            _normalKeys.Add(KeyCode.End, 0x4d);
            _normalKeys.Add(KeyCode.PageDown, 0x4e);
            _normalKeys.Add(KeyCode.Right, 0x4f);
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
            _normalKeys.Add(KeyCode.Pad_2, 0x5a);
            _normalKeys.Add(KeyCode.Pad_3, 0x5b);
            _normalKeys.Add(KeyCode.Pad_4, 0x5c);
            _normalKeys.Add(KeyCode.Pad_5, 0x5d);
            _normalKeys.Add(KeyCode.Pad_6, 0x5e);
            _normalKeys.Add(KeyCode.Pad_7, 0x5f);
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
            _normalKeys.Add(KeyCode.F15, 0x6a);
            _normalKeys.Add(KeyCode.F16, 0x6b);
            _normalKeys.Add(KeyCode.F17, 0x6c);
            _normalKeys.Add(KeyCode.F18, 0x6d);
            _normalKeys.Add(KeyCode.F19, 0x6e);
            _normalKeys.Add(KeyCode.F20, 0x6f);
            _normalKeys.Add(KeyCode.F21, 0x70);
            _normalKeys.Add(KeyCode.F22, 0x71);
            _normalKeys.Add(KeyCode.F23, 0x72);
            _normalKeys.Add(KeyCode.F24, 0x73);
            _normalKeys.Add(KeyCode.LCtrl, 0xe0);
            _normalKeys.Add(KeyCode.LShift, 0xe1);
            _normalKeys.Add(KeyCode.LAlt, 0xe2);
            _normalKeys.Add(KeyCode.LWin, 0xe3);
            _normalKeys.Add(KeyCode.RCtrl, 0xe4);
            _normalKeys.Add(KeyCode.RShift, 0xe5);
            _normalKeys.Add(KeyCode.RAlt, 0xe6);
            _normalKeys.Add(KeyCode.RWin, 0xe7);
        }

        /// <summary>
        /// Adds 33 LED entries: TopLed1 to TopLed32 at Column 0 to 31 of row 0, and the logo at
        /// Column 1, Row 1. FillRGB matches frames on Column and Row. LinkColum and LinkRow put
        /// each ring LED on a second grid of columns 0 to 7 and rows 0 to 13, tracing round the
        /// ring, for example TopLed9 at (0,6) and TopLed16 at (3,13).
        /// </summary>
        private void SetupKeys()
        {
            //Key, Left, Top, w, h, Column, Row
            Keys.Add(new KeyMap(KeyCode.TopLed1, 433, 29, 24, 49, 0, 0) { LinkColum = 3, LinkRow = 0 });

            // Every ring LED from 2 to 32 shares one rectangle; only TopLed1 and the logo have
            // their own geometry.
            Keys.Add(new KeyMap(KeyCode.TopLed2, 410, 223, 56, 30, 1, 0) { LinkColum = 2, LinkRow = 0 });
            Keys.Add(new KeyMap(KeyCode.TopLed3, 410, 223, 56, 30, 2, 0) { LinkColum = 1, LinkRow = 0 });
            Keys.Add(new KeyMap(KeyCode.TopLed4, 410, 223, 56, 30, 3, 0) { LinkColum = 0, LinkRow = 1 });
            Keys.Add(new KeyMap(KeyCode.TopLed5, 410, 223, 56, 30, 4, 0) { LinkColum = 0, LinkRow = 2 });
            Keys.Add(new KeyMap(KeyCode.TopLed6, 410, 223, 56, 30, 5, 0) { LinkColum = 0, LinkRow = 3 });
            Keys.Add(new KeyMap(KeyCode.TopLed7, 410, 223, 56, 30, 6, 0) { LinkColum = 0, LinkRow = 4 });
            Keys.Add(new KeyMap(KeyCode.TopLed8, 410, 223, 56, 30, 7, 0) { LinkColum = 0, LinkRow = 5 });
            Keys.Add(new KeyMap(KeyCode.TopLed9, 410, 223, 56, 30, 8, 0) { LinkColum = 0, LinkRow = 6 });
            Keys.Add(new KeyMap(KeyCode.TopLed10, 410, 223, 56, 30, 9, 0) { LinkColum = 0, LinkRow = 7 });
            Keys.Add(new KeyMap(KeyCode.TopLed11, 410, 223, 56, 30, 10, 0) { LinkColum = 1, LinkRow = 8 });
            Keys.Add(new KeyMap(KeyCode.TopLed12, 410, 223, 56, 30, 11, 0) { LinkColum = 1, LinkRow = 9 });
            Keys.Add(new KeyMap(KeyCode.TopLed13, 410, 223, 56, 30, 12, 0) { LinkColum = 1, LinkRow = 10 });
            Keys.Add(new KeyMap(KeyCode.TopLed14, 410, 223, 56, 30, 13, 0) { LinkColum = 1, LinkRow = 11 });
            Keys.Add(new KeyMap(KeyCode.TopLed15, 410, 223, 56, 30, 14, 0) { LinkColum = 2, LinkRow = 12 });
            Keys.Add(new KeyMap(KeyCode.TopLed16, 410, 223, 56, 30, 15, 0) { LinkColum = 3, LinkRow = 13 });
            Keys.Add(new KeyMap(KeyCode.TopLed17, 410, 223, 56, 30, 16, 0) { LinkColum = 4, LinkRow = 13 });
            Keys.Add(new KeyMap(KeyCode.TopLed18, 410, 223, 56, 30, 17, 0) { LinkColum = 5, LinkRow = 12 });
            Keys.Add(new KeyMap(KeyCode.TopLed19, 410, 223, 56, 30, 18, 0) { LinkColum = 6, LinkRow = 11 });
            Keys.Add(new KeyMap(KeyCode.TopLed20, 410, 223, 56, 30, 19, 0) { LinkColum = 7, LinkRow = 10 });
            Keys.Add(new KeyMap(KeyCode.TopLed21, 410, 223, 56, 30, 20, 0) { LinkColum = 7, LinkRow = 9 });
            Keys.Add(new KeyMap(KeyCode.TopLed22, 410, 223, 56, 30, 21, 0) { LinkColum = 7, LinkRow = 8 });
            Keys.Add(new KeyMap(KeyCode.TopLed23, 410, 223, 56, 30, 22, 0) { LinkColum = 7, LinkRow = 7 });
            Keys.Add(new KeyMap(KeyCode.TopLed24, 410, 223, 56, 30, 23, 0) { LinkColum = 7, LinkRow = 6 });
            Keys.Add(new KeyMap(KeyCode.TopLed25, 410, 223, 56, 30, 24, 0) { LinkColum = 7, LinkRow = 5 });
            Keys.Add(new KeyMap(KeyCode.TopLed26, 410, 223, 56, 30, 25, 0) { LinkColum = 7, LinkRow = 4 });
            Keys.Add(new KeyMap(KeyCode.TopLed27, 410, 223, 56, 30, 26, 0) { LinkColum = 7, LinkRow = 3 });
            Keys.Add(new KeyMap(KeyCode.TopLed28, 410, 223, 56, 30, 27, 0) { LinkColum = 7, LinkRow = 2 });
            Keys.Add(new KeyMap(KeyCode.TopLed29, 410, 223, 56, 30, 28, 0) { LinkColum = 7, LinkRow = 1 });
            Keys.Add(new KeyMap(KeyCode.TopLed30, 410, 223, 56, 30, 29, 0) { LinkColum = 6, LinkRow = 0 });
            Keys.Add(new KeyMap(KeyCode.TopLed31, 410, 223, 56, 30, 30, 0) { LinkColum = 5, LinkRow = 0 });
            Keys.Add(new KeyMap(KeyCode.TopLed32, 410, 223, 56, 30, 31, 0) { LinkColum = 4, LinkRow = 0 });


            // The logo shares Column 1 and Row 1 with no ring LED, but its link position (3,9) is
            // the same as TopLed12's.
            Keys.Add(new KeyMap(KeyCode.TopLogo, 409, 211, 60, 37, 1, 1) { LinkColum = 3, LinkRow = 9 });

        }

        /// <summary>
        /// Turns one assignment into the 32-bit word stored in a profile button slot; changed says
        /// whether the caller should overwrite the slot. Default, Macro and any other unhandled
        /// type return 0 with changed false, which leaves the slot's default in place.
        /// </summary>
        private uint GetButtonAssignment(KeyAssignment assignment, out bool changed)
        {
            uint v = 0; changed = false;
            switch (assignment.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    // A keyboard key is only usable if _normalKeys holds it. Its code moves into
                    // bits 16 to 23, so KeyCode.A (0x04) becomes 0x0004_0000.
                    if (assignment.KeyboardFunction != KeyCode.Void && _normalKeys.ContainsKey(assignment.KeyboardFunction))
                    {
                        v = _normalKeys[assignment.KeyboardFunction];
                        v <<= 16;
                        changed = true;
                    }
                    break;
                case AssignmentType.MouseFunction:
                    // changed starts true for these groups, and each group's default case resets
                    // it when the value is unknown.
                    changed = true;
                    switch (assignment.MouseFunction)
                    {
                        case MouseFunctionType.Left: v = 0x02f0_0000; break;
                        case MouseFunctionType.Right: v = 0x02f2_0002; break;
                        case MouseFunctionType.Middle: v = 0x02f1_0001; break;
                        case MouseFunctionType.Previous: v = 0x02f8_0000; break;
                        case MouseFunctionType.Forward: v = 0x02f9_0000; break;
                        case MouseFunctionType.ScrollUp: v = 0x02f4_0000; break;
                        case MouseFunctionType.ScrollDown: v = 0x02f3_0000; break;
                        case MouseFunctionType.DPI: v = 0x71f0_0000; break;
                        case MouseFunctionType.TiltL: v = 0x02f5_0000; break;
                        case MouseFunctionType.TiltR: v = 0x02f6_0000; break;
                        default: changed = false; break;
                    }
                    break;
                case AssignmentType.Multimedia:
                    changed = true;
                    switch (assignment.Multimedia)
                    {
                        case MultimediaType.VolumeUp: v = 0x0400_00e9; break;
                        case MultimediaType.VolumeDown: v = 0x0400_00ea; break;
                        case MultimediaType.MuteVolume: v = 0x0400_00e2; break;
                        case MultimediaType.PlayPause: v = 0x0400_00cd; break;
                        case MultimediaType.NextTrack: v = 0x0400_00b5; break;
                        case MultimediaType.PreviousTrack: v = 0x0400_00b6; break;
                        case MultimediaType.Stop: v = 0x0400_00b7; break;
                        case MultimediaType.MicVolumeUp: v = 0;
                            break;
                        case MultimediaType.MicVolumeDown: v = 0;
                            break;
                        case MultimediaType.MuteMic: v = 0;
                            break;
                        case MultimediaType.MuteAll: v = 0;
                            break;
                        default: changed = false; break;
                    }
                    break;
                case AssignmentType.WindowsShortcut:
                    changed = true;
                    switch (assignment.WindowsShortcut)
                    {
                        case WindowsShortcutType.ShowDesktop: break;
                        case WindowsShortcutType.CloseApps: break;
                        case WindowsShortcutType.LaunchTaskManager: v = 0x0500_2300; break;
                        case WindowsShortcutType.OpenSystemUtilitySettingMenu: v = 0x0500_2400; break;
                        case WindowsShortcutType.CycleApps: v = 0x23e3_2b00; break;
                        case WindowsShortcutType.SwitchApps: v = 0x23e2_2b00; break;

                        case WindowsShortcutType.Cut: v = 0x23e0_1b00; break;
                        case WindowsShortcutType.Copy: v = 0x23e0_0600; break;
                        case WindowsShortcutType.Paste: v = 0x23e0_1900; break;
                        case WindowsShortcutType.Undo: v = 0x23e0_1d00; break;
                        default: changed = false; break;

                    }
                    break;
                // Open and Disabled both write 0 with changed true, which clears the slot's
                // default binding.
                case AssignmentType.Open: v = 0; changed = true; break;
                case AssignmentType.Disabled: v = 0; changed = true; break;
                case AssignmentType.Default:
                    break;
                default:
                    break;
            }
            return v;
        }

        /// <summary>
        /// The brightness is read from Settings.Instance.MouseBrightness and not from the argument,
        /// so the base call is expected to store the new value there before this command is built.
        /// </summary>
        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            CMDMSPulsefireSurgeBase cmdToSet = new HXPulsefireSurgeApplyProfile() { ProfileID = CurrentPresetID, Skip = true, Intensity = (byte)Settings.Instance.MouseBrightness };
            AddCommand(cmdToSet);
        }
        //==============================状态初始化===================================================

        private void InitProfile(ProfilePulsefireSurge profile, Dictionary<byte, Macro> macros)
        {

            profile.LEDMode = 0;
            profile.LogoLEDMode = 0;
            profile.LEDIntensity = (byte)Settings.Instance.MouseBrightness;

            int tempDpi = 0;
            Preset preset = null;
            // Preset is read under lock (this) so the property is not read half-way through being
            // replaced; the copy is then used without the lock.
            lock (this)
            {
                preset = Preset;
            }
            if (preset.Mouse.UseBaseEffects)
            {
                preset = Preset.BasePreset;
            }

            // One pass over every hardware DPI slot: a configured stage gets its DPI in units of
            // 50 and a ban flag of 1, so 800 DPI is stored as 16. Slots past
            // preset.Mouse.DPIs.Count get DPI 0 and a flag of 0.
            for (int i = 0; i < profile.DPIBans.Length; i++)
            {
                profile.DPIBans[i] = 0;
                tempDpi = 0;
                if (i < preset.Mouse.DPIs.Count)
                {
                    tempDpi = preset.Mouse.DPIs[i].Dpi / 50;
                    profile.DPIBans[i] = 1;
                }
                profile.DPIs[i] = (ushort)tempDpi;
                if (preset.Mouse.DPIStage == i)
                {
                    profile.DPIStage = (byte)preset.Mouse.DPIStage;
                }
            }
            // DPIStage is written after the loop as well, so it is set even when the stage index
            // is outside the slot range.
            profile.DPIStage = (byte)preset.Mouse.DPIStage;
            profile.ReportRate = preset.Mouse.PollingRate;

            lock (this)
            {
                preset = Preset;
            }
            if (preset.Mouse.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }

            bool changed = false;

            // The assignment list is locked for the whole build, so the defaults, the overrides
            // and the left/right swap below all see the same list.
            lock (preset.Mouse.Assignments)
            {
                // Defaults for slots 0 to 9: left, middle, right, DPI, forward, back, wheel up,
                // wheel down, and two empty slots. Only slots 0 to 5 can be reassigned below.
                profile.Buttons[0] = 0x02F0_0000;//MouseButtonLeft
                profile.Buttons[1] = 0x02F1_0001;//MouseButtonMiddle
                profile.Buttons[2] = 0x02F2_0002;//MouseButtonRight
                profile.Buttons[3] = 0x71F0_0000;//MouseButtonDPI
                profile.Buttons[4] = 0x02F9_0003;//MouseButtonForward
                profile.Buttons[5] = 0x02F8_0004;//MouseButtonBack
                profile.Buttons[6] = 0x02F4_0000;//Wheel Up
                profile.Buttons[7] = 0x02F3_0000;//Wheel Down
                profile.Buttons[8] = 0;

                profile.Buttons[9] = 0;
                // Assignments are applied in list order, so for a button with several assignments
                // the last one that changes something wins.
                foreach (var aAssignment in preset.Mouse.Assignments)
                {
                    var data = GetButtonAssignment(aAssignment, out changed);
                    // A macro assignment replaces the value from GetButtonAssignment only if a
                    // macro with the same ID is found. Otherwise changed stays false and the slot
                    // keeps its earlier value.
                    if (aAssignment.AssignmentType == AssignmentType.Macro)
                    {
                        changed = false;
                        for (int i = 0; i < preset.Mouse.Macros.Count; i++)
                        {
                            if (preset.Mouse.Macros[i].ID.Equals(aAssignment.MacroID))
                            {
                                byte j = 0;
                                // j is the button slot used both as the macro key and in the low
                                // byte of the data word; a key not listed here falls back to slot
                                // 0.
                                switch (aAssignment.Key)
                                {
                                    case KeyCode.MouseButtonLeft: j = 0; break;
                                    case KeyCode.MouseButtonRight: j = 2; break;
                                    case KeyCode.MouseButtonMiddle: j = 1; break;
                                    case KeyCode.MouseButtonBack: j = 5; break;
                                    case KeyCode.MouseButtonForward: j = 4; break;
                                    case KeyCode.MouseButtonDPI: j = 3; break;
                                }
                                // Only the first macro stored for a slot is kept, so a later
                                // assignment to the same slot writes its data word but keeps the
                                // earlier macro's content.
                                if (!macros.ContainsKey(j))
                                {
                                    macros.Add(j, preset.Mouse.Macros[i].Clone());
                                }
                                // For the Back button (slot 5) the word becomes 0x5300_0005.
                                data = 0x53_00_00_00;
                                data |= j;
                                changed = true;
                                break;
                            }
                        }
                    }
                    if (changed)
                    {
                        if (aAssignment.Key == KeyCode.MouseButtonLeft)
                            profile.Buttons[0] = data;
                        if (aAssignment.Key == KeyCode.MouseButtonRight)
                            profile.Buttons[2] = data;
                        if (aAssignment.Key == KeyCode.MouseButtonMiddle)
                            profile.Buttons[1] = data;
                        if (aAssignment.Key == KeyCode.MouseButtonDPI)
                            profile.Buttons[3] = data;
                        if (aAssignment.Key == KeyCode.MouseButtonForward)
                            profile.Buttons[4] = data;
                        if (aAssignment.Key == KeyCode.MouseButtonBack)
                            profile.Buttons[5] = data;
                    }
                }

                // After the loop, any MouseFunction assignment on the left button rewrites both
                // primary slots: swapped if it maps left to right, otherwise back to normal. The
                // values have low bytes of zero, unlike the defaults above. The return then skips
                // the right-button check.
                var leftMouseClickSwap = preset.Mouse.Assignments.FirstOrDefault(o => o.AssignmentType == AssignmentType.MouseFunction && o.Key == KeyCode.MouseButtonLeft);
                if (leftMouseClickSwap != null)
                {
                    if (leftMouseClickSwap.MouseFunction == MouseFunctionType.Right)
                    {
                        profile.Buttons[2] = 0x02_F0_00_00;
                        profile.Buttons[0] = 0x02_F2_00_00;
                    }
                    else
                    {
                        profile.Buttons[0] = 0x02_F0_00_00;
                        profile.Buttons[2] = 0x02_F2_00_00;
                    }
                    return;
                }
                // Reached only when the left button has no MouseFunction assignment. It applies
                // the same rule from the right button's side.
                var rightMouseClickSwap = preset.Mouse.Assignments.FirstOrDefault(o => o.AssignmentType == AssignmentType.MouseFunction && o.Key == KeyCode.MouseButtonRight);
                if (rightMouseClickSwap != null)
                {
                    if (rightMouseClickSwap.MouseFunction == MouseFunctionType.Left)
                    {
                        profile.Buttons[2] = 0x02_F0_00_00;
                        profile.Buttons[0] = 0x02_F2_00_00;
                    }
                    else
                    {
                        profile.Buttons[0] = 0x02_F0_00_00;
                        profile.Buttons[2] = 0x02_F2_00_00;
                    }
                }
            }

        }

        /// <summary>
        /// Stops early when there is no preset, in upgrade mode, or when newer built-in firmware is
        /// pending. Otherwise it clears queued lighting commands, then queues apply profile, DPI
        /// LED colours, profile data and key assignments in that order.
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
            {
                return;
            }

            if (UpgradeMode)
                return;

            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                return;

            ClearLightingCommands();
            // Activates the current onboard profile at the current brightness before its contents
            // are rewritten.
            CMDMSPulsefireSurgeBase cmdToSet = new HXPulsefireSurgeApplyProfile() { ProfileID = CurrentPresetID, Intensity = (byte)Settings.Instance.MouseBrightness };
            AddCommand(cmdToSet);

            HXPulsefireSurgeSetLED cmdSetLed = new HXPulsefireSurgeSetLED();
            // DPI colours go into three channel blocks of five bytes starting at 192. For stage 2,
            // R goes to 194, G to 199 and B to 204. More than five stages would spill into the
            // next block.
            for (int i = 0; i < preset.Mouse.DPIs.Count; i++)
            {
                var dpi = preset.Mouse.DPIs[i];
                cmdSetLed.Buffer[192 + i] = dpi.Color.R;
                cmdSetLed.Buffer[192 + i + 5] = dpi.Color.G;
                cmdSetLed.Buffer[192 + i + 5 + 5] = dpi.Color.B;
            }
            AddCommand(cmdSetLed);


            {
                // InitProfile is passed as a delegate rather than called now, so the profile data
                // is built from whatever Preset holds when the command runs.
                var cmdToSet2 = new HXPulsefireSurgeSetProfileData(InitProfile);
                cmdToSet2.ProfileID = CurrentPresetID;
                AddCommand(cmdToSet2);
                // Uses the active preset's assignments even when UseBaseKeyAssignments is set,
                // unlike InitProfile, which then reads the base preset.
                ApplyKeyAssignments(preset.Mouse.Assignments);
            }
        }

        /// <summary>
        /// The base call is expected to store the new preset so ApplyBasicSettings picks it up
        /// through Preset.
        /// </summary>
        public override void ApplyPreset(Model.Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }


        public override void PreStop()
        {
            base.PreStop();
        }

        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
        }

        /// <summary>
        /// After the base class renders the frame into the key colours, the colours are sent to the
        /// device as a single LED command.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            SetLightings(this.Keys);
        }

        /// <summary>
        /// Builds one LED command from the key colours: the ring uses planar R, G and B blocks at
        /// offsets 0, 32 and 64, and the logo uses bytes 100 to 102. TopLed5 gives index 4, so its
        /// R, G and B go to 4, 36 and 68.
        /// </summary>
        public override void SetLightings(IList<Common.KeyMap> keys)
        {
            CMDMSPulsefireSurgeBase cmdToSet = new HXPulsefireSurgeSetAPLED();
            int ledPos = 0;
            lock (keys)
            {
                foreach (var k in keys)
                {
                    if (k.Key == KeyCode.TopLogo)
                    {
                        cmdToSet.Buffer[100] = k.Color.R;
                        cmdToSet.Buffer[101] = k.Color.G;
                        cmdToSet.Buffer[102] = k.Color.B;
                        continue;
                    }
                    // The LED index is parsed from the enum name. A key whose name has no TopLed
                    // prefix reuses the previous ledPos, or 0 if it comes first.
                    var pos = k.Key.ToString();
                    if (pos.StartsWith("TopLed"))
                    {
                        ledPos = int.Parse(pos.Substring(6)) - 1;
                    }
                    cmdToSet.Buffer[ledPos] = k.Color.R;
                    cmdToSet.Buffer[32 + ledPos] = k.Color.G;
                    cmdToSet.Buffer[64 + ledPos] = k.Color.B;
                }
            }
            AddCommand(cmdToSet);
        }

        /// <summary>
        /// Same layout as SetLightings, but colours come from one recorded frame matched on Column
        /// and Row. Keys with no matching item, or whose item is off, are skipped and stay at zero
        /// in the new array.
        /// </summary>
        private void FillRGB(List<LightingItem> frames, byte[] rgb)
        {
            int ledPos = 0;
            lock (Keys)
            {
                foreach (var key in Keys)
                {
                    var frame = frames.FirstOrDefault((o) => o.X == key.Column && o.Y == key.Row);
                    if (frame == null || !frame.On)
                        continue;

                    if (key.Key == KeyCode.TopLogo)
                    {
                        rgb[100] = frame.Color.R;
                        rgb[101] = frame.Color.G;
                        rgb[102] = frame.Color.B;
                        continue;
                    }
                    var pos = key.Key.ToString();
                    if (pos.StartsWith("TopLed"))
                    {
                        ledPos = int.Parse(pos.Substring(6)) - 1;
                    }
                    rgb[ledPos] = frame.Color.R;
                    rgb[32 + ledPos] = frame.Color.G;
                    rgb[64 + ledPos] = frame.Color.B;
                }
            }
        }

        /// <summary>
        /// Sends nothing when there are no frames. Otherwise it builds one command collection that
        /// sends the DPI LED colours, the sync command carrying the profile and frames, and an
        /// apply profile command, in that order.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            if (frames.Count == 0)
                return;

            var preset = GetSafePreset();
            // Onboard profile numbers start at 1, so preset slot 0 is written as profile 1.
            var onboardId = (byte)(presetId + 1);

            var rgbs = new byte[frames.Count][];
            for (int i = 0; i < frames.Count; i++)
            {
                // 111 bytes per frame covers the ring blocks at 0 to 95 and the logo at 100 to
                // 102.
                rgbs[i] = new byte[111];
                FillRGB(frames[i], rgbs[i]);
            }

            var collection = new HXCommandCollection<CMDMSPulsefireSurgeBase>();

            {
                var syncCommand = new HXPulsefireSurgeSyncProfile(InitProfile, rgbs);
                // Sync progress is reported through the base class while the collection runs.
                syncCommand.Handler = new HXCommandHandler(base.OnUpdateSyncProgress);
                syncCommand.ProfileID = (byte)onboardId;
                // The ID comes from the live Preset, while effects and DPI data come from the copy
                // returned by GetSafePreset.
                syncCommand.ID = Preset.ID;
                syncCommand.FrameInterval = (byte)(1000 / FramePerSecond);
                // With UseBaseEffects set, both the DPI colours and the trigger effect below come
                // from the base preset.
                if (preset.Mouse.UseBaseEffects)
                {
                    preset = Preset.BasePreset;
                }
                var dpiLedCmd = new HXPulsefireSurgeSetLED();
                dpiLedCmd.ProfileID = onboardId;
                for (int i = 0; i < preset.Mouse.DPIs.Count; i++)
                {
                    var dpi = preset.Mouse.DPIs[i];
                    dpiLedCmd.Buffer[192 + i] = dpi.Color.R;
                    dpiLedCmd.Buffer[192 + i + 5] = dpi.Color.G;
                    dpiLedCmd.Buffer[192 + i + 5 + 5] = dpi.Color.B;
                }
                collection.AddCommand(dpiLedCmd);


                var triggeredEffect = preset.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.TriggeredFade);
                var loopedEffect = preset.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.LoopedBreathing
                   || o.Type == MouseEffectType.LoopedCycle
                    || o.Type == MouseEffectType.LoopedPulse
                     || o.Type == MouseEffectType.LoopedSolid
                      || o.Type == MouseEffectType.LoopedWave
                     );

                // The onboard fade trigger is set only when the preset has a triggered fade and no
                // looped effect.
                if (triggeredEffect != null && loopedEffect == null)
                {
                    syncCommand.TriggerEffect = OnboardTriggerEffect.Fade;
                    // Speed is scaled from the MinInterval to MaxInterval range onto 0 to 255,
                    // with a floor of 16. With Speed 500, Min 100 and Max 1100 this gives 400 /
                    // 1000 * 255 = 102; a speed below Min is clamped to 0 and then raised to 16.
                    float speed = triggeredEffect.Speed - triggeredEffect.MinInterval;
                    float max = triggeredEffect.MaxInterval - triggeredEffect.MinInterval;
                    if (speed < 0)
                        speed = 0;
                    speed /= max;
                    speed *= 255;
                    if (speed < 16)
                        speed = 16;
                    syncCommand.TriggerSpeed = (byte)speed;
                    if (syncCommand.TriggerSpeed > 255)
                        syncCommand.TriggerSpeed = 255;
                    syncCommand.TriggerColor = triggeredEffect.Color;
                }



                collection.AddCommand(syncCommand);

                // After the sync, the profile is applied again so the device runs the newly stored
                // data at the current brightness.
                var applyProfileCommand = new HXPulsefireSurgeApplyProfile() { ProfileID = CurrentPresetID, Intensity = (byte)Settings.Instance.MouseBrightness };
                collection.AddCommand(applyProfileCommand);

                // OnPresetSynced runs once the whole collection has finished, not after each
                // command in it.
                collection.Handler = new HXCommandHandler(OnPresetSynced);
                AddCommand(collection);
            }
        }

    }
}
