/*
 * Drives one HID mouse model. It maps keys and lighting zones, opens the device or flags it as
 * being in firmware upgrade mode, and turns preset settings into queued device commands. Requests
 * and replies are paired through shared state: SetOutputReport records the command byte of each
 * outgoing report, Device_InputReportReceived copies the matching reply into inputBuffer and
 * signals the acknowledgement, and GetInputReport waits for that signal before returning a copy.
 * The same input handler also decodes event reports for button presses, DPI stage changes and
 * sensor resets. Live effects go out one frame at a time through SetLightings, while
 * FlushSyncFramesToDevice packs a whole animation into a single sync command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Model;
using ValriRex.Effects;
using ValriRex.Effects.Mouse;

namespace ValriRex.Devices.Mouse
{
    public class MousePulsefireFPSProCD : SelviTecMouseDevice<CMDMSPulsefireFPSPro2Base, CMDMSPulsefireFPSPro2ShowLighting>
    {
        /// <summary>
        /// Both key tables are filled here, before any device is opened. DPIToggleButtons is
        /// created at the end because OpenDevice clears it and would throw on a null list.
        /// </summary>
        public MousePulsefireFPSProCD()
        {
            Model = SelviTecDeviceModel.MousePulsefireFPSProCD;

            CapLowBatteryThreshold = true;
            CapMacros = true;
            CapSensorDPIs = true;
            CapKeyAssignments = true;
            CapPollingRate = true;

            UpdateDeviceList.Add(0x9511729);
            UpdateDeviceList.Add(0x951172a);

            // This rate also sets the sync frame interval in FlushSyncFramesToDevice: 1000 / 20 /
            // 2 gives 25.
            FramePerSecond = 20;
            MaxSyncFrameCount = 120;

            InitNormalKeys();
            SetupKeys();

            Engine.DeviceModel = Model;

            CurrentPresetID = 0;

            DPIToggleButtons = new List<byte>();
        }

        /// <summary>
        /// Holds the button bit values whose press makes the input handler advance the DPI stage.
        /// OpenDevice resets it to the DPI button alone, and ApplyKeyAssignments rebuilds it from
        /// the preset.
        /// </summary>
        public List<byte> DPIToggleButtons { get; private set; }

        /// <summary>
        /// Maps KeyCode values to USB HID keyboard usage IDs, for example A to 0x04 and left
        /// control to 0xE0. Dictionary.Add throws on a repeated key, so InitNormalKeys must run
        /// only once, which the constructor ensures.
        /// </summary>
        private readonly Dictionary<KeyCode, byte> _normalKeys = new Dictionary<KeyCode, byte>();
        /// <summary>
        /// Command byte (second byte) of the last report sent. Only an input report with the same
        /// second byte is treated as its reply.
        /// </summary>
        private byte outputCommand = 0;
        /// <summary>
        /// 0x41 is 65 bytes, the same size CreateBuffer returns. It keeps the last matched reply
        /// until GetInputReport copies it out.
        /// </summary>
        private byte[] inputBuffer = new byte[0x41];

        protected override void InitDevice()
        {
            // Activates the onboard profile with the current preset ID, using a 50 delay on the
            // command.
            var cmd = new CMDMSPulsefireFPSPro2ApplyProfile();
            cmd.ProfileID = CurrentPresetID;
            cmd.Delay = 50;
            cmd.Execute(this);
        }

        public override void OpenDevice(string deviceId)
        {
            // Until ApplyKeyAssignments runs, only the DPI button bit 0x20 cycles DPI stages.
            DPIToggleButtons.Clear();
            DPIToggleButtons.Add(0x20);

            Model = SelviTecDeviceModel.MousePulsefireFPSProCD;

            try
            {
                // The vendor and product IDs are parsed from the device path. A parse failure
                // lands in the catch below, which marks the device disconnected and closes it.
                Utils.ParseVIDPID(deviceId, out ushort vid, out ushort pid);
                VendorID = vid;
                ProductID = pid;

                DeviceID = deviceId;

                // 检查固件是否处于升级模式
                // Bootloader Argon VID:0x0951 PID:0x172A
                // Bootloader Fennetro VID:0x03f0 PID:0x0793
                if (Utils.IsCultureInvariantMatch(deviceId, "HID#VID_0951&PID_172A", "HID#VID_03F0&PID_0793"))
                {
                    UpgradeMode = true;
                    DeviceID = deviceId;
                }
                else
                    base.OpenDevice(deviceId);

                // Input events, device setup and the effect engine start only for a normally
                // opened device. A device in upgrade mode, or one whose firmware is older than the
                // built-in image, stays without them.
                if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                {
                    UpdateID();

                    // The handler is attached before SetupDevice, so replies to any requests sent
                    // during setup can be matched.
                    Device.InputReportReceived += Device_InputReportReceived;
                    SetupDevice();
                    FramePerSecond = 20;
                    StartEffectEngine();
                }
            }
            catch (Exception)
            {
                Connected = false;
                CloseDevice();
            }
        }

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

        private void SetupKeys()
        {
            // Registers the two lighting zones. SetLightings later reads TopLed1 as the wheel
            // color and TopLogo as the logo color.
            Keys.Add(new KeyMap(KeyCode.TopLed1, 0x1b1, 0x17, 0x18, 0x2e));
            Keys.Add(new KeyMap(KeyCode.TopLogo, 0x19b, 0xd5, 0x3f, 0x20, 1));
        }

        public override void SetOutputReport(int cmd, byte[] buffer)
        {
            // The command byte is stored and RequestAck is called before the report is written. A
            // reply that arrives straight after the write can then still be matched against
            // outputCommand.
            outputCommand = buffer[1];
            RequestAck();

            base.SetOutputReport(buffer);
        }

        public override byte[] GetInputReport(int cmd)
        {
            // Blocks until the input handler calls EchoAck for a matching reply. It then returns a
            // copy, so later replies that overwrite inputBuffer do not change what the caller
            // holds.
            WaitAck();

            byte[] temp = new byte[inputBuffer.Length];
            Array.Copy(inputBuffer, temp, inputBuffer.Length);

            return temp;
        }

        private void Device_InputReportReceived(HidDevice sender, byte[] buffer)
        {
            // A report whose second byte is 0xFF and third byte is 0x07 is an event report. Its
            // fields are decoded below. Every report, including events, then goes through the
            // reply check at the end.
            Preset prest = GetSafePreset();

            // 处理事件
            if (buffer[1] == 0xff && buffer[2] == 0x07)
            {
                // Operate OK
                if (Busy && buffer[4] == 0x00)
                    Busy = false;

                // DPI change
                if (DPIToggleButtons.Count > 0 && prest != null && DPIToggleButtons.Contains(buffer[8]))
                {
                    // Byte 3 holds the current stage, and the next stage wraps to 0. With four DPI
                    // levels and byte 3 equal to 3, the result 4 becomes 0. OnMouseDPILevelChanged
                    // fires only when this differs from the preset's stage.
                    int newDPIStage = buffer[3] + 1;

                    if (newDPIStage >= prest.Mouse.DPIs.Count) newDPIStage = 0;
                    if (newDPIStage != prest.Mouse.DPIStage) OnMouseDPILevelChanged(newDPIStage);
                }

                // Sensor reset
                if (buffer[7] == 0x01 && prest != null)
                {
                    // Byte 7 equal to 1 resets the preset's mouse settings. Updated is set so the
                    // change is noticed elsewhere.
                    prest.Mouse.Reset();
                    prest.Updated = true;
                }


                // Key pressed
                if (buffer[8] != 0)
                {
                    // Byte 8 is a bitmask with one bit per button. Several set bits raise several
                    // OnKeyReceived calls in this fixed order.
                    if ((buffer[8] & 0x01) != 0)
                        OnKeyReceived(KeyCode.MouseButtonLeft, 1);

                    if ((buffer[8] & 0x02) != 0)
                        OnKeyReceived(KeyCode.MouseButtonRight, 1);

                    if ((buffer[8] & 0x04) != 0)
                        OnKeyReceived(KeyCode.MouseButtonMiddle, 1);

                    if ((buffer[8] & 0x08) != 0)
                        OnKeyReceived(KeyCode.MouseButtonBack, 1);

                    if ((buffer[8] & 0x10) != 0)
                        OnKeyReceived(KeyCode.MouseButtonForward, 1);

                    if ((buffer[8] & 0x20) != 0)
                        OnKeyReceived(KeyCode.MouseButtonDPI, 1);
                }
            }

            try
            {
                // When the second byte matches the last sent command, the reply is stored and the
                // waiting GetInputReport is released. Array.Copy throws for a report longer than
                // inputBuffer, and the empty catch then drops it without acknowledging.
                if (buffer[1] == outputCommand)
                {
                    Array.Copy(buffer, inputBuffer, buffer.Length);
                    EchoAck();
                }
            }
            catch (Exception)
            {
            }
        }

        public override void PreStop()
        {
            base.PreStop();
        }

        public override void SetAllLEDOff()
        {
            var cmd = new CMDMSPulsefireFPSPro2ShowLighting();

            // Queues a lighting command without assigning any colors or brightness to it here.
            AddCommand(cmd);
        }

        public override byte[] CreateBuffer()
        {
            return new byte[0x41];
        }

        public override void ApplyKeyAssignments()
        {
            base.ApplyKeyAssignments();

            Preset preset;
            // Preset is read once under the lock so the rest of the method works on one preset,
            // even if Preset is replaced meanwhile.
            lock (this) preset = Preset;
            if (preset == null) return;

            if (preset.Mouse.UseBaseKeyAssignments) preset = Preset.BasePreset;

            bool hasCustomDpiBtn = false;

            // 更新需要触发DPI更改的按键
            List<byte> alterDPIButtons = new List<byte>();
            // Collects the bit of every button assigned the DPI function. Scanning stops at the
            // first assignment on the DPI button that IsValidKeyAssignment accepts, so assignments
            // after it are not examined.
            foreach (KeyAssignment ka in preset.Mouse.Assignments)
            {
                if (ka.AssignmentType == AssignmentType.MouseFunction &&
                    ka.MouseFunction == MouseFunctionType.DPI)
                {
                    if (ka.Key == KeyCode.MouseButtonMiddle)
                        alterDPIButtons.Add(0x04);
                    if (ka.Key == KeyCode.MouseButtonForward)
                        alterDPIButtons.Add(0x10);
                    if (ka.Key == KeyCode.MouseButtonBack)
                        alterDPIButtons.Add(0x08);
                    if (ka.Key == KeyCode.MouseButtonDPI)
                        alterDPIButtons.Add(0x20);
                }

                if (ka.Key == KeyCode.MouseButtonDPI)
                {
                    bool isValid = Utils.IsValidKeyAssignment(ka, preset.Mouse.Macros);
                    if (isValid)
                    {
                        hasCustomDpiBtn = true;
                        break;
                    }
                }
            }

            // With no valid custom assignment on the DPI button, that button keeps cycling DPI. An
            // extra 0x20 already in the list does not change the Contains check.
            if (!hasCustomDpiBtn)
                alterDPIButtons.Add(0x20);

            // The list is cleared and refilled in two calls, not replaced, so the property keeps
            // the same list instance.
            DPIToggleButtons.Clear();
            DPIToggleButtons.AddRange(alterDPIButtons);

            // 发送自定义键值
            var cmd = new CMDMSPulsefireFPSPro2ApplyKeyAssignment();
            cmd.Setting = preset.Mouse;

            AddCommand(cmd);
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            Preset preset;
            lock (this) preset = Preset;
            if (preset == null) return;

            // Nothing is sent in upgrade mode or when newer built-in firmware is pending, matching
            // the guard in OpenDevice.
            if (UpgradeMode) return;
            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this)) return;

            // Pending lighting commands are cleared first, then key assignments, macros and DPI
            // settings are queued in that order.
            ClearLightingCommands();
            ApplyKeyAssignments();
            ApplyMacros();
            ApplySensorDPIs();
        }

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);

            // Polling rate is applied here rather than in ApplyBasicSettings, so it is sent with a
            // full preset apply. It is queued after the basic settings, and unlike them it has no
            // upgrade-mode or firmware guard.
            ApplyBasicSettings();
            ApplyPollingRate();
        }

        public override void ApplyMacros()
        {
            base.ApplyMacros();
        }

        public override void ApplySensorDPIs()
        {
            base.ApplySensorDPIs();

            Preset preset;
            lock (this) preset = Preset;
            if (preset == null) return;

            var cmd = new CMDMSPulsefireFPSPro2ApplyDPISettings();
            cmd.Setting = preset.Mouse;

            AddCommand(cmd);
        }

        public override void ApplyPollingRate()
        {
            base.ApplyPollingRate();

            Preset preset;
            lock (this) preset = Preset;
            if (preset == null) return;

            var cmd = new CMDMSPulsefireFPSPro2SetPollingRate();
            // Preset values 8, 4, 2 and 1 map to device codes 0, 1, 2 and 3. Any other value
            // leaves PollingRate unassigned here.
            if (preset.Mouse.PollingRate == 8) cmd.PollingRate = 0;
            if (preset.Mouse.PollingRate == 4) cmd.PollingRate = 1;
            if (preset.Mouse.PollingRate == 2) cmd.PollingRate = 2;
            if (preset.Mouse.PollingRate == 1) cmd.PollingRate = 3;

            AddCommand(cmd);
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            var cmd = new CMDMSPulsefireFPSPro2ShowLighting();

            // Brightness comes from the global mouse setting, not from the preset.
            cmd.Brightness = (byte)Settings.Instance.MouseBrightness;

            // set LEDs color from calculated effect result
            lock (keys)
                foreach (KeyMap key in keys)
                {
                    if (key.Key == KeyCode.TopLed1) cmd.WheelColor = key.Color;
                    if (key.Key == KeyCode.TopLogo) cmd.LogoColor = key.Color;
                }

            AddCommand(cmd);
        }

        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);

            // Each rendered frame becomes one queued lighting command built from Keys.
            SetLightings(Keys);
        }
        protected override void OnUpdateSyncProgress(HXCommandBase cmd, object info)
        {
            base.OnUpdateSyncProgress(cmd, info);

            // Only a progress value of exactly 10000 raises OnPresetSynced. Every other value goes
            // only to the base handler.
            if ((int)info == 10000)
                OnPresetSynced(cmd, null);
        }

        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            if (frames.Count == 0) return;

            Preset prest = GetSafePreset();
            if (prest == null) return;

            byte profileIndex = (byte)presetId;

            // Each frame takes 6 bytes: wheel R, G, B, then logo R, G, B. With three frames the
            // buffer is 18 bytes, and the third frame's logo sits at offsets 15 to 17. A frame
            // with no item at Y 0 or Y 1 leaves those bytes zero.
            byte[] frameData = new byte[6 * frames.Count];
            for (int i = 0; i < frames.Count; i++)
            {
                if (frames[i].Count > 0)
                {
                    // Items with Y equal to 0 feed the wheel and items with Y equal to 1 feed the
                    // logo. Only the first match for each is used.
                    var wheel = frames[i].FirstOrDefault(o => o.Y == 0);
                    if (wheel != null)
                    {
                        frameData[i * 6] = wheel.Color.R;
                        frameData[i * 6 + 1] = wheel.Color.G;
                        frameData[i * 6 + 2] = wheel.Color.B;
                    }
                    var logo = frames[i].FirstOrDefault(o => o.Y == 1);
                    if (logo != null)
                    {
                        frameData[i * 6 + 3] = logo.Color.R;
                        frameData[i * 6 + 4] = logo.Color.G;
                        frameData[i * 6 + 5] = logo.Color.B;
                    }
                }
            }

            CMDMSPulsefireFPSPro2Sync sync = new CMDMSPulsefireFPSPro2Sync(prest.Mouse, frameData);
            sync.Handler = OnUpdateSyncProgress;
            sync.ProfileID = profileIndex;
            sync.ID = Preset.ID;
            // With FramePerSecond at 20 this is 25. At a rate above 1000, integer division gives
            // 0.
            sync.FrameInterval = (byte)(1000 / FramePerSecond / 2);

            // The sync command is built from the original preset's mouse data. Only the trigger
            // effect lookup below switches to the base preset.
            if (prest.Mouse.UseBaseEffects) prest = Preset.BasePreset;

            // Find base effect of mouse
            var curEffect = prest.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.TriggeredFade);
            var baseEffect = prest.Mouse.Effects.FirstOrDefault(o => 
                o.Type == MouseEffectType.LoopedBreathing || o.Type == MouseEffectType.LoopedCycle || 
                o.Type == MouseEffectType.LoopedPulse || o.Type == MouseEffectType.LoopedSolid || 
                o.Type == MouseEffectType.LoopedWave);

            // An onboard fade trigger is set only when a TriggeredFade effect exists and no looped
            // effect does.
            if (curEffect != null && baseEffect == null)
            {
                sync.TriggerEffect = OnboardTriggerEffect.Fade;

                // Speed is scaled from the MinInterval..MaxInterval range onto 0..64. For example,
                // with Speed 30, MinInterval 10 and MaxInterval 110, the fraction 20 / 100 is 0.2,
                // and 0.2 × 64 gives 12.8, stored as 12. A speed below the minimum becomes 0.
                float curSpeed = curEffect.Speed - curEffect.MinInterval;
                float maxSpeed = curEffect.MaxInterval - curEffect.MinInterval;

                if (curSpeed < 0)
                    curSpeed = 0;
                curSpeed = curSpeed / maxSpeed;
                curSpeed *= 64;

                sync.TriggerSpeed = (byte)curSpeed;
                // A speed above MaxInterval gives a fraction above 1. For example, 1.5 × 64 gives
                // 96, which this clamps to 64.
                if (sync.TriggerSpeed > 64)
                    sync.TriggerSpeed = 64;

                sync.TriggerColor = curEffect.Color;
            }

            // Sync progress comes back through OnUpdateSyncProgress, which was set as the Handler
            // above.
            AddCommand(sync);
        }
    }
}
