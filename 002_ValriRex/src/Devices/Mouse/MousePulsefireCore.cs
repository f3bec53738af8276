/*
 * Drives one mouse model over two HID handles: a main device that takes commands, and a
 * notification device whose input reports become button, DPI-level and acknowledgement events.
 * Setup runs only once both handles are open, outside upgrade mode, and when no newer built-in
 * firmware is pending. It reads the colour skin and stored profile, applies the current profile,
 * starts the effect engine and pushes the basic settings. InitProfile is handed as a delegate to
 * the set-profile and sync-profile commands and fills a profile from the shared Preset. Live
 * lighting goes out as one logo colour per frame, and synced effects are packed into an RGB buffer
 * that is written onboard along with an optional trigger fade.
 */
using ValriRex.Common;
using ValriRex.Effects.Keyboard;
using ValriRex.Effects.Mouse;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ValriRex.Devices.Mouse;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// The two type arguments are this model's command base type and its logo LED command type.
    /// This class adds the model-specific report parsing, key and DPI tables, and profile building
    /// on top of SelviTecMouseDevice.
    /// </summary>
    public class MousePulsefireCore : SelviTecMouseDevice<CMDMSPulsefireCoreBase, CMDMSPulsefireCoreSetAPLED>
    {
        #region Variables
        bool _inited = false;
        /// <summary>
        /// Maps KeyCode values to the one-byte key codes used for keyboard-function buttons. The
        /// constructor fills it once through InitNormalKeys, and GetButtonAssignment reads it.
        /// </summary>
        Dictionary<KeyCode, byte> _normalKeys = new Dictionary<KeyCode, byte>();
        ProfilePulsefireCore _currentProfile = new ProfilePulsefireCore();
        #endregion

        #region Constructor
        public MousePulsefireCore()
        {
            Model = SelviTecDeviceModel.MousePulsefireCore;
            UpdateDeviceList.Add(0x095116DE);
            // 25 frames per second also sets the onboard sync frame interval in
            // FlushSyncFramesToDevice: 1000 / 25 = 40 ms between frames.
            FramePerSecond = 25;
            // Matches the last entry in SetupDPIMaps, which pairs its highest device code with
            // 6200.
            MaxDPI = 6200;

            MaxSyncFrameCount = 250;
            // The key tables are filled before anything can query them, because
            // GetButtonAssignment relies on _normalKeys and SetLightings relies on Keys.
            InitNormalKeys();
            SetupKeys();
            // InitDevice, ApplyBasicSettings, ChangeBrightness and the end of a sync all apply
            // profile 4. PreStop switches back to profile 1.
            CurrentPresetID = 4;
            Engine.DeviceModel = Model;
        }

        #endregion

        #region abstract override
        /// <summary>
        /// Setup in OpenDevice and OpenNotification waits until this is true. As a result,
        /// whichever handle opens second is the one that triggers setup.
        /// </summary>
        protected override bool DeviceIsReady
        {
            get
            {
                return Device != null && NotificationDevice != null;
            }
        }

        /// <summary>
        /// Three independent header checks run on every report, so one buffer can match more than
        /// one of them. The header takes the first three or four bytes, and the payload follows.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);

            // Button report: byte 3 selects the button and byte 4 is passed on as its state. An
            // index outside 0 to 6 leaves KeyCode.Void, and that value is still forwarded to
            // OnKeyReceived.
            if (buffer[0] == 0x00 && buffer[1] == 0x02 && buffer[2] == 0x03)
            {
                KeyCode key = KeyCode.Void;

                switch (buffer[3])
                {
                    case 0x00: key = KeyCode.MouseButtonLeft; break;
                    case 0x01: key = KeyCode.MouseButtonMiddle; break;
                    case 0x02: key = KeyCode.MouseButtonRight; break;
                    case 0x03: key = KeyCode.MouseButtonDPIPlus; break;
                    case 0x04: key = KeyCode.MouseButtonDPIMinus; break;
                    case 0x05: key = KeyCode.MouseButtonForward; break;
                    case 0x06: key = KeyCode.MouseButtonBack; break;
                }

                OnKeyReceived(key, buffer[4]);
            }

            // DPI report: only sub-codes 1 and 2 in byte 4 are acted on, and byte 5 is the level.
            // For example, 00 07 41 04 01 03 reports level 3.
            if (buffer[0] == 0x00 && buffer[1] == 0x07 && buffer[2] == 0x41 && buffer[3] == 0x04)
            {
                if (buffer[4] == 0x01 || buffer[4] == 0x02)
                {
                    OnMouseDPILevelChanged((int)buffer[5]);
                }
            }

            // A report whose first three bytes are all zero is answered with EchoAck.
            if (buffer[0] == 0x00 && buffer[1] == 0x00 && buffer[2] == 0x00) EchoAck();
        }

        /// <summary>
        /// The notification handle may be opened before or after the main device. If the main
        /// device is not open yet, only the ID is stored, and OpenDevice opens that handle later.
        /// </summary>
        public override void OpenNotification(string deviceId)
        {
            if (Device != null) base.OpenNotification(deviceId);
            else NotificationDeviceID = deviceId;

            // This guard also appears in OpenDevice, so setup runs from whichever open call
            // completes readiness.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady) SetupDevice();
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            UpdateID();

            // Opens the notification handle whose ID OpenNotification saved when it arrived first.
            // This is skipped in upgrade mode.
            if (!UpgradeMode && NotificationDevice == null && !string.IsNullOrEmpty(NotificationDeviceID))
            {
                base.OpenNotification(NotificationDeviceID);
            }

            // Here both handles can become ready in one call, since the notification handle was
            // just opened above.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady) SetupDevice();
        }


        /// <summary>
        /// Each pair is a device code followed by a DPI value, in 100-DPI steps from 200 to 6200.
        /// These entries are added after whatever the base method puts in DPIMaps.
        /// </summary>
        protected override void SetupDPIMaps()
        {
            base.SetupDPIMaps();

            DPIMaps.Add(new KeyValuePair<int, int>((int)0x04, 200));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x06, 300));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x09, 400));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x0B, 500));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x0E, 600));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x10, 700));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x12, 800));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x15, 900));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x17, 1000));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x19, 1100));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x1B, 1200));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x1D, 1300));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x20, 1400));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x22, 1500));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x24, 1600));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x27, 1700));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x29, 1800));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x2B, 1900));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x2E, 2000));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x30, 2100));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x32, 2200));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x34, 2300));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x37, 2400));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x39, 2500));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x3B, 2600));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x3E, 2700));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x40, 2800));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x42, 2900));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x45, 3000));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x48, 3100));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x4A, 3200));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x4D, 3300));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x4E, 3400));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x51, 3500));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x54, 3600));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x55, 3700));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x58, 3800));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x5B, 3900));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x5D, 4000));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x5F, 4100));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x62, 4200));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x64, 4300));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x66, 4400));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x69, 4500));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x6B, 4600));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x6D, 4700));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x70, 4800));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x72, 4900));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x74, 5000));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x77, 5100));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x79, 5200));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x7B, 5300));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x7E, 5400));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x80, 5500));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x82, 5600));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x85, 5700));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x87, 5800));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x89, 5900));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x8C, 6000));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x8E, 6100));
            DPIMaps.Add(new KeyValuePair<int, int>((int)0x91, 6200));
        }

        /// <summary>
        /// The key bytes follow the USB HID keyboard usage numbering, from 0x04 for A up to 0x73
        /// for F24, with the eight modifiers at 224 to 231. Dictionary.Add throws on a duplicate
        /// key, so each KeyCode may appear only once here, and the method must run only once; the
        /// constructor is its only caller.
        /// </summary>
        void InitNormalKeys()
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

            // The modifiers are written in decimal: 224 is 0xE0, so they still fit in a byte.
            _normalKeys.Add(KeyCode.LCtrl, (224));
            _normalKeys.Add(KeyCode.LShift, (225));
            _normalKeys.Add(KeyCode.LAlt, (226));
            _normalKeys.Add(KeyCode.LWin, (227));
            _normalKeys.Add(KeyCode.RCtrl, (228));
            _normalKeys.Add(KeyCode.RShift, (229));
            _normalKeys.Add(KeyCode.RAlt, (230));
            _normalKeys.Add(KeyCode.RWin, (231));
        }

        /// <summary>
        /// Reads the device state first, then applies the current profile and settings. Unlike most
        /// of the class, these steps call Execute directly instead of queuing with AddCommand.
        /// </summary>
        protected override void InitDevice()
        {
            CMDMSPulsefireCoreColorInfo cmdInfo = new CMDMSPulsefireCoreColorInfo();
            cmdInfo.Execute(this);
            // ColorSkin is taken from the result of the colour info command.
            ColorSkin = cmdInfo.ColorSkin;

            CMDMSPulsefireCoreSetEP3 cmdEP3 = new CMDMSPulsefireCoreSetEP3();
            cmdEP3.Execute(this);

            try
            {
                // Profile 1 is read with a 50 ms delay. When its logo LED mode is 4, the synced
                // profile info is also read, and its preset ID is stored in SyncedPresets[0].
                CMDMSPulsefireCoreGetProfileData cmdGetProfileData = new CMDMSPulsefireCoreGetProfileData();
                cmdGetProfileData.ProfileID = 1;
                cmdGetProfileData.Delay = 50;
                cmdGetProfileData.Execute(this);

                if (cmdGetProfileData.Profile.LogoLEDMode == 4)
                {
                    CMDMSPulsefireCoreGetSyncedProfileInfo cmdGetSyncInfo = new CMDMSPulsefireCoreGetSyncedProfileInfo();
                    cmdGetSyncInfo.ProfileID = 1;
                    cmdGetSyncInfo.Delay = 50;
                    cmdGetSyncInfo.Execute(this);

                    SyncedPresets[0] = cmdGetSyncInfo.PresetID;
                }
            }
            catch (Exception ex)
            {
                // Failures while reading profile 1 propagate to the caller, and the steps below do
                // not run.
                throw ex;
            }


            // A failure while applying the profile is caught and ignored, so the engine start and
            // the basic settings below still run.
            try
            {
                CMDMSPulsefireCoreApplyProfile cmdApplyProfile = new CMDMSPulsefireCoreApplyProfile();
                cmdApplyProfile.ProfileID = CurrentPresetID;
                cmdApplyProfile.Intensity = (byte)Settings.Instance.MouseBrightness;
                cmdApplyProfile.Delay = 50;
                cmdApplyProfile.Execute(this);
            }
            catch (Exception)
            {

            }


            // The effect engine is not started in upgrade mode. ApplyBasicSettings also returns
            // early in that mode.
            if (!UpgradeMode) StartEffectEngine();
            ApplyBasicSettings();
        }

        void SetupKeys()
        {
            // Registers the only lighting zone, the top logo. SetLightings and RenderFrameToDevice
            // read its colour from Keys.
            Keys.Add(new KeyMap(KeyCode.TopLogo, 410, 218, 58, 34));
        }

        /// <summary>
        /// After base.PreStop, this adds a switch back to profile 1 at the current brightness, with
        /// a 100 ms delay. It adds straight to Commands, and it is skipped in upgrade mode or when
        /// newer built-in firmware is pending.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();
            if (!UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                CMDMSPulsefireCoreApplyProfile cmdApplyProfile = new CMDMSPulsefireCoreApplyProfile();
                cmdApplyProfile.ProfileID = 1;
                cmdApplyProfile.Intensity = (byte)Settings.Instance.MouseBrightness;
                cmdApplyProfile.Delay = 100;
                Commands.Add(cmdApplyProfile);
            }
        }

        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
        }

        /// <summary>
        /// Queues the logo command without assigning LogoColor, so the logo gets the command's
        /// default colour.
        /// </summary>
        public override void SetAllLEDOff()
        {
            CMDMSPulsefireCoreSetAPLED cmdLugia = new CMDMSPulsefireCoreSetAPLED();
            AddCommand(cmdLugia);
        }

        /// <summary>
        /// Turns one assignment into the 32-bit value stored in profile.Buttons. The changed flag
        /// tells the caller whether to write it; when it is false, the button keeps its earlier
        /// value. A keyboard key puts its one-byte code in bits 16 to 23: KeyCode.B gives 0x05
        /// &lt;&lt; 16 = 0x00050000. Types not listed here, including Macro, return 0 with changed
        /// false, and InitProfile handles macros itself.
        /// </summary>
        uint GetButtonAssignment(KeyAssignment assignment, out bool changed)
        {
            uint result = 0;
            changed = false;

            switch (assignment.AssignmentType)
            {
                case AssignmentType.KeyboardFunction:
                    // A key missing from _normalKeys leaves changed false, so the button keeps its
                    // previous value instead of becoming 0.
                    if (assignment.KeyboardFunction != KeyCode.Void && _normalKeys.ContainsKey(assignment.KeyboardFunction))
                    {
                        result = _normalKeys[assignment.KeyboardFunction];
                        result <<= 16;
                        changed = true;
                    }
                    break;

                case AssignmentType.MouseFunction:
                    // changed is set before the inner switch and cleared only by its default
                    // branch, so every listed function counts as a change.
                    changed = true;
                    switch (assignment.MouseFunction)
                    {
                        case MouseFunctionType.Left: result = 0x02F00000; break;
                        case MouseFunctionType.Right: result = 0x02F20002; break;
                        case MouseFunctionType.Middle: result = 0x02F10001; break;
                        case MouseFunctionType.Previous: result = 0x02F80003; break;
                        case MouseFunctionType.Forward: result = 0x02F90004; break;
                        case MouseFunctionType.ScrollUp: result = 0x02F40000; break;
                        case MouseFunctionType.ScrollDown: result = 0x02F30000; break;
                        case MouseFunctionType.DPIIncrease: result = 0x71010000; break;
                        case MouseFunctionType.DPIDecrease: result = 0x71020000; break;
                        default:
                            changed = false;
                            break;
                    }
                    break;

                case AssignmentType.Multimedia:
                    changed = true;
                    switch (assignment.Multimedia)
                    {
                        case MultimediaType.VolumeUp: result = 0x040000E9; break;
                        case MultimediaType.VolumeDown: result = 0x040000EA; break;
                        case MultimediaType.MuteVolume: result = 0x040000E2; break;
                        case MultimediaType.PlayPause: result = 0x040000CD; break;
                        case MultimediaType.NextTrack: result = 0x040000B5; break;
                        case MultimediaType.PreviousTrack: result = 0x040000B6; break;
                        case MultimediaType.Stop: result = 0x040000B7; break;
                        case MultimediaType.MicVolumeUp: break;
                        case MultimediaType.MicVolumeDown: break;
                        case MultimediaType.MuteMic: break;
                        case MultimediaType.MuteAll: result = 0; break;
                        default:
                            changed = false;
                            break;
                    }
                    break;

                case AssignmentType.WindowsShortcut:
                    changed = true;
                    switch (assignment.WindowsShortcut)
                    {
                        case WindowsShortcutType.LaunchTaskManager: break;
                        case WindowsShortcutType.OpenSystemUtilitySettingMenu: break;
                        case WindowsShortcutType.ShowDesktop: break;
                        case WindowsShortcutType.CloseApps: break;
                        case WindowsShortcutType.CycleApps: result = 0x23E32B00; break;
                        case WindowsShortcutType.SwitchApps: result = 0x23E22B00; break;
                        case WindowsShortcutType.Cut: result = 0x23E01B00; break;
                        case WindowsShortcutType.Copy: result = 0x23E00600; break;
                        case WindowsShortcutType.Paste: result = 0x23E01900; break;
                        case WindowsShortcutType.Undo: result = 0x23E01D00; break;
                        default:
                            changed = false;
                            break;
                    }
                    break;

                // Open and Disabled both write 0, which is the same value InitProfile gives the
                // empty tenth slot.
                case AssignmentType.Open:
                    result = 0;
                    changed = true;
                    break;

                case AssignmentType.Disabled:
                    changed = true;
                    result = 0;
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Fills the profile from the current Preset, or from the base preset when
        /// UseBaseKeyAssignments is set. It also collects the macros bound to buttons into macros,
        /// keyed by macro ID. If no preset is set, it returns and leaves the profile untouched.
        /// </summary>
        void InitProfile(ProfilePulsefireCore profile, Dictionary<byte, Macro> macros)
        {
            Preset preset = null;
            // Preset is copied to a local under lock(this), the same lock the other methods use
            // around Preset. All later work uses that copy.
            lock (this)
            {
                preset = Preset;
            }

            if (preset == null) return;

            if (preset.Mouse.UseBaseKeyAssignments) preset = Preset.BasePreset;

            //led intensity
            profile.LEDIntensity = (byte)Settings.Instance.MouseBrightness;
            // Brightness above 100 is capped to 100.
            if (profile.LEDIntensity > 100) profile.LEDIntensity = 100;

            //Global Settings
            profile.DPIStage = 0;

            // Each slot is cleared to DPI 0, black and ban 0 before it is filled, so slots past
            // the preset's DPI list stay disabled. Example with 5 slots, 3 preset DPIs and stage
            // 1: slots 0 to 2 get codes, colours and ban 1, slots 3 and 4 stay zero, and DPIStage
            // becomes 1. A stage outside the slot range leaves DPIStage at 0.
            for (int i = 0; i < profile.DPIs.Length; i++)
            {
                profile.DPIs[i] = 0;
                profile.DPIColors[i] = Color.FromRGB(0, 0, 0);
                profile.DPIBans[i] = 0;

                if (preset.Mouse.DPIStage == i) profile.DPIStage = (byte)preset.Mouse.DPIStage;

                if (i < preset.Mouse.DPIs.Count)
                {
                    // The slot stores the byte that GetDPIKey returns for the preset's DPI value,
                    // not the DPI value itself.
                    profile.DPIs[i] = (byte)GetDPIKey(preset.Mouse.DPIs[i].Dpi);
                    profile.DPIColors[i] = preset.Mouse.DPIs[i].Color;
                    profile.DPIBans[i] = 1;
                }
            }

            //report
            profile.ReportRate = preset.Mouse.PollingRate;

            bool changed = false;
            // Preset is read again under the lock for the button section, and the base-preset
            // switch is applied again.
            lock (this)
            {
                preset = Preset;
            }

            if (preset.Mouse.UseBaseKeyAssignments) preset = Preset.BasePreset;
            // Locking the assignments list keeps it steady through both passes below: the foreach,
            // and the FirstOrDefault lookups after it.
            lock (preset.Mouse.Assignments)
            {
                //buttons
                profile.Buttons[0] = 0x02F00000; //left click
                profile.Buttons[1] = 0x02F10001; //middle click
                profile.Buttons[2] = 0x02F20002; //right click
                profile.Buttons[3] = 0x71010000; //dpi+
                profile.Buttons[4] = 0x71020000; //dpi-
                profile.Buttons[5] = 0x02F90004; //forward
                profile.Buttons[6] = 0x02F80003; //backward
                profile.Buttons[7] = 0x02F40000; //scroll up
                profile.Buttons[8] = 0x02F30000; //scroll down
                profile.Buttons[9] = 0; //empty


                foreach (KeyAssignment assignment in preset.Mouse.Assignments)
                {
                    uint r = GetButtonAssignment(assignment, out changed);

                    // Macro assignments are resolved here. The first macro whose ID matches the
                    // assignment's MacroID gives a slot number, and the button value becomes
                    // 0x53000000 OR'd with it; slot 5 gives 0x53000005. If no macro matches,
                    // changed stays false and the button keeps its default.
                    if (assignment.AssignmentType == AssignmentType.Macro)
                    {
                        changed = false;
                        for (int i = 0; i < preset.Mouse.Macros.Count; i++)
                        {
                            if (preset.Mouse.Macros[i].ID.Equals(assignment.MacroID))
                            {
                                byte id = (byte)(assignment.Key - 0x200); // id of macro is 8 bit (unsigned char)
                                // DPI+ and DPI- get the fixed IDs 5 and 6. For other keys the ID
                                // is the KeyCode value minus 0x200, cut to a byte. Only the first
                                // macro for each ID is added to macros, as a clone.
                                if (assignment.Key == KeyCode.MouseButtonDPIPlus) id = 5;
                                if (assignment.Key == KeyCode.MouseButtonDPIMinus) id = 6;
                                if (!macros.ContainsKey(id)) macros.Add(id, preset.Mouse.Macros[i].Clone());

                                r = 0x53000000; //Apply Macro
                                r |= id;

                                changed = true;
                                break;
                            }
                        }
                    }

                    // Only the seven physical buttons are written. An assignment on any other key
                    // is dropped, and slots 7 to 9 keep their defaults.
                    if (changed)
                    {
                        // Left Click
                        if (assignment.Key == KeyCode.MouseButtonLeft) profile.Buttons[0] = r;
                        // Right Click
                        if (assignment.Key == KeyCode.MouseButtonRight) profile.Buttons[2] = r;
                        // Middle Click
                        if (assignment.Key == KeyCode.MouseButtonMiddle) profile.Buttons[1] = r;
                        // Backward
                        if (assignment.Key == KeyCode.MouseButtonBack) profile.Buttons[6] = r;
                        // Forward
                        if (assignment.Key == KeyCode.MouseButtonForward) profile.Buttons[5] = r;
                        // DPI+
                        if (assignment.Key == KeyCode.MouseButtonDPIPlus) profile.Buttons[3] = r;
                        // DPI-
                        if (assignment.Key == KeyCode.MouseButtonDPIMinus) profile.Buttons[4] = r;
                    }
                }

                // Mouse function switch left and right click is setted by preset.Mouse.Assignments, but not equal to 'preset.Mouse.Primarybutton = 0'
                // In this case, need to switch original left and right click
                KeyAssignment replacedLeftClick = preset.Mouse.Assignments.FirstOrDefault(o => o.AssignmentType == AssignmentType.MouseFunction && o.Key == KeyCode.MouseButtonLeft);
                // When the left key has any mouse-function assignment, slots 0 and 2 are both
                // rewritten, overriding what the loop set: a mapping to Right swaps them, and
                // anything else restores both defaults. The right key is checked only when the
                // left key has no such assignment.
                if (replacedLeftClick != null)
                {
                    if (replacedLeftClick.MouseFunction == MouseFunctionType.Right)
                    {
                        profile.Buttons[2] = 0x02F00000; // original left click
                        profile.Buttons[0] = 0x02F20002; // original right click
                    }
                    else
                    {
                        profile.Buttons[0] = 0x02F00000; // original left click
                        profile.Buttons[2] = 0x02F20002; // original right click
                    }
                }
                else
                {
                    KeyAssignment replacedRightClick = preset.Mouse.Assignments.FirstOrDefault(o => o.AssignmentType == AssignmentType.MouseFunction && o.Key == KeyCode.MouseButtonRight);
                    if (replacedRightClick != null)
                    {
                        if (replacedRightClick.MouseFunction == MouseFunctionType.Left)
                        {
                            profile.Buttons[2] = 0x02F00000; // original left click
                            profile.Buttons[0] = 0x02F20002; // original right click
                        }
                        else
                        {
                            profile.Buttons[0] = 0x02F00000; // original left click
                            profile.Buttons[2] = 0x02F20002; // original right click
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues two commands in this order: switch to CurrentPresetID at the current brightness,
        /// then write that profile's data, which InitProfile builds. Nothing is queued when there
        /// is no preset, in upgrade mode, or when newer built-in firmware is pending.
        /// </summary>
        public void ApplyBasicSettings(bool changeBrightness)
        {
            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }

            if (preset == null) return;

            if (UpgradeMode) return;

            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this)) return;

            CMDMSPulsefireCoreApplyProfile cmdLoadPreset = new CMDMSPulsefireCoreApplyProfile();
            cmdLoadPreset.ProfileID = CurrentPresetID;
            cmdLoadPreset.Intensity = (byte)Settings.Instance.MouseBrightness;
            AddCommand(cmdLoadPreset);

            CMDMSPulsefireCoreSetProfileData cmdSetProfileData = new CMDMSPulsefireCoreSetProfileData(InitProfile);
            cmdSetProfileData.ProfileID = CurrentPresetID;
            AddCommand(cmdSetProfileData);
        }

        /// <summary>
        /// Runs the base logic, then repeats the same guards before calling ClearLightingCommands.
        /// Only after that are the profile writes queued through the overload.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();
            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }

            if (preset == null) return;

            if (UpgradeMode) return;

            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this)) return;

            ClearLightingCommands();

            ApplyBasicSettings(false);
        }

        public override void ApplyPreset(Preset preset)
        {
            // Every preset change rewrites the onboard profile through ApplyBasicSettings.
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }

        /// <summary>
        /// Re-applies the current profile so the new brightness takes effect. The intensity sent is
        /// read from Settings.Instance.MouseBrightness, not from the argument.
        /// </summary>
        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);

            CMDMSPulsefireCoreApplyProfile cmdLoadPreset = new CMDMSPulsefireCoreApplyProfile();
            cmdLoadPreset.ProfileID = CurrentPresetID;
            cmdLoadPreset.Intensity = (byte)Settings.Instance.MouseBrightness;
            AddCommand(cmdLoadPreset);
        }

        /// <summary>
        /// Builds one logo command. Only TopLogo entries are used, and if one appears more than
        /// once, the last colour wins. keys is locked while it is read, and the command is queued
        /// even when no TopLogo entry is present.
        /// </summary>
        public override void SetLightings(IList<KeyMap> keys)
        {
            CMDMSPulsefireCoreSetAPLED cmd = new CMDMSPulsefireCoreSetAPLED();
            lock (keys)
            {
                foreach (KeyMap key in keys)
                {
                    if (key.Key == KeyCode.TopLogo) cmd.LogoColor = key.Color;
                }
            }
            AddCommand(cmd);
        }
        #endregion 

        #region override
        /// <summary>
        /// After the base call, each frame is sent as the logo colour held in Keys.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);

            SetLightings(Keys);
        }

        /// <summary>
        /// Packs the frames 3 bytes each (R, G, B), taken from the first item of each frame; a
        /// frame with no items stays black. For example, two frames, the first red and the second
        /// empty, give FF 00 00 00 00 00. The sync writes profile presetId + 1, so presetId 0 goes
        /// to profile 1, and the frames are 40 ms apart at 25 fps.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            byte[] rgbFrames = new byte[frames.Count * 3];
            for (int j = 0; j < frames.Count; j++)
            {
                if (frames[j].Count > 0)
                {
                    rgbFrames[j * 3] = frames[j][0].Color.R;
                    rgbFrames[j * 3 + 1] = frames[j][0].Color.G;
                    rgbFrames[j * 3 + 2] = frames[j][0].Color.B;
                }
            }

            HXCommandCollection<CMDMSPulsefireCoreBase> cmdCollection = new HXCommandCollection<CMDMSPulsefireCoreBase>();
            CMDMSPulsefireCoreSyncProfile cmdSyncProfile = new CMDMSPulsefireCoreSyncProfile(InitProfile, rgbFrames);
            cmdSyncProfile.ProfileID = ((byte)(presetId + 1));
            cmdSyncProfile.Handler = OnUpdateSyncProgress;
            cmdSyncProfile.FrameInterval = (byte)(1000 / FramePerSecond);

            Preset preset = GetSafePreset();
            // With no preset, nothing is queued, and that includes the profile re-apply below.
            if (preset == null) return;
            if (preset.Mouse.UseBaseEffects) preset = Preset.BasePreset;

            MouseEffect effect = preset.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.TriggeredFade);
            MouseEffect loop = preset.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.LoopedBreathing ||
               o.Type == MouseEffectType.LoopedCycle ||
               o.Type == MouseEffectType.LoopedPulse ||
               o.Type == MouseEffectType.LoopedSolid ||
               o.Type == MouseEffectType.LoopedWave
            );
            // A triggered fade is stored only when no looped effect exists. Its speed is clamped
            // to the range MinInterval to MaxInterval, then mapped linearly onto MinInterval / 160
            // to MaxInterval / 160. Example with min 1600, max 16000 and speed 8800: the bounds
            // are 10 and 100, (8800 - 1600) / 14400 = 0.5, so 0.5 * 90 + 10 = 55.
            if (effect != null && loop == null)
            {
                cmdSyncProfile.TriggerEffect = OnboardTriggerEffect.Fade;
                int t = effect.Speed;
                if (t > effect.MaxInterval) t = effect.MaxInterval;
                if (t < effect.MinInterval) t = effect.MinInterval;
                double max = effect.MaxInterval / 160;
                double min = effect.MinInterval / 160;
                double gap = effect.MaxInterval - effect.MinInterval;
                double speed = (t - effect.MinInterval) / gap * (max - min) + min;
                cmdSyncProfile.TriggerSpeed = (byte)speed;
                cmdSyncProfile.TriggerColor = effect.Color;
            }
            cmdSyncProfile.ID = preset.ID;
            cmdCollection.AddCommand(cmdSyncProfile);

            // The current profile is applied again, added to the same collection after the sync
            // command. OnPresetSynced is set as the collection's handler, and the whole collection
            // is queued as one command.
            CMDMSPulsefireCoreApplyProfile cmdLoadPreset = new CMDMSPulsefireCoreApplyProfile();
            cmdLoadPreset.ProfileID = CurrentPresetID;
            cmdLoadPreset.Intensity = (byte)Settings.Instance.MouseBrightness;
            cmdCollection.AddCommand(cmdLoadPreset);

            cmdCollection.Handler = OnPresetSynced;
            AddCommand(cmdCollection);
        }
        #endregion
    }
}
