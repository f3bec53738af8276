using ValriRex.Common;
using ValriRex.Model;
using ValriRex.Model.Keyboard;
using System.Collections.Generic;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Alloy Origins Core: tenkeyless keyboard on one interface, driven with output and input
    /// reports. Keys and LEDs share the 96 slots of its remap table (8 per column, the order of
    /// CMDKBAlloyOriginsCoreSetKeyMatrix); a frame is one R, G, B triplet per slot, sent in 380
    /// bytes.
    /// </summary>
    public sealed class KeyboardAlloyOriginsCore : SelviTecKeyboardDevice<CMDKBAlloyOriginsCoreBase, CMDKBAlloyOriginsCoreShowLighting>
    {
        /// <summary>
        /// 96 slots of 3 bytes use 288 bytes. The remaining bytes of the frame stay zero.
        /// </summary>
        const int FrameSize = 380;

        /// <summary>
        /// Slot order of the remap table; Void marks the slots that hold no key.
        /// </summary>
        static readonly KeyCode[] Slots =
        {
            KeyCode.Escape, KeyCode.Tilde, KeyCode.Tab, KeyCode.Caps, KeyCode.LShift, KeyCode.LCtrl, KeyCode.F12, KeyCode.Plus,
            KeyCode.F1, KeyCode.Digit_1, KeyCode.Q, KeyCode.A, KeyCode.K45, KeyCode.LWin, KeyCode.Print, KeyCode.K14,
            KeyCode.F2, KeyCode.Digit_2, KeyCode.W, KeyCode.S, KeyCode.Z, KeyCode.LAlt, KeyCode.Scroll, KeyCode.Backspace,
            KeyCode.F3, KeyCode.Digit_3, KeyCode.E, KeyCode.D, KeyCode.X, KeyCode.K131, KeyCode.Pause, KeyCode.Delete,
            KeyCode.F4, KeyCode.Digit_4, KeyCode.R, KeyCode.F, KeyCode.C, KeyCode.Space, KeyCode.Insert, KeyCode.End,
            KeyCode.F5, KeyCode.Digit_5, KeyCode.T, KeyCode.G, KeyCode.V, KeyCode.K132, KeyCode.Home, KeyCode.PageDown,
            KeyCode.F6, KeyCode.Digit_6, KeyCode.Y, KeyCode.H, KeyCode.B, KeyCode.Void, KeyCode.PageUp, KeyCode.RShift,
            KeyCode.F7, KeyCode.Digit_7, KeyCode.U, KeyCode.J, KeyCode.N, KeyCode.RAlt, KeyCode.BracketClose, KeyCode.RCtrl,
            KeyCode.F8, KeyCode.Digit_8, KeyCode.I, KeyCode.K, KeyCode.M, KeyCode.Fn, KeyCode.Backslash, KeyCode.Up,
            KeyCode.F9, KeyCode.Digit_9, KeyCode.O, KeyCode.L, KeyCode.Comma, KeyCode.App, KeyCode.K42, KeyCode.Left,
            KeyCode.F10, KeyCode.Digit_0, KeyCode.P, KeyCode.Semicolon, KeyCode.Dot, KeyCode.Void, KeyCode.Enter, KeyCode.Down,
            KeyCode.F11, KeyCode.Minus, KeyCode.BracketOpen, KeyCode.SingleQuote, KeyCode.Slash, KeyCode.Void, KeyCode.K56, KeyCode.Right,
        };

        public KeyboardAlloyOriginsCore()
        {
            Model = SelviTecDeviceModel.KeyboardAlloyOriginsCore;
            UpdateDeviceList.Add(0x095116E6);
            UpdateDeviceList.Add(0x03F0098F);
            // Profile 0 takes the live settings. FlushSyncFramesToDevice writes other profiles and
            // then switches back to it.
            CurrentPresetID = 0;
            FramePerSecond = 20;
            MaxSyncFrameCount = 120;
            Engine.DeviceModel = Model;
        }

        /// <summary>
        /// This is the inverse of SetupKeyboard. LWin is slot 13, so X is 5 and Y is 1, which gives
        /// 1 * 8 + 5 = 13.
        /// </summary>
        static int SlotIndex(KeyMap key)
        {
            return key.LEDMatrix.Y * 8 + key.LEDMatrix.X;
        }

        void SetupKeyboard(List<KeyMap> keys)
        {
            var layout = KeyboardLayouts.CreateTenkeyless();
            foreach (var key in layout)
            {
                // The key and its LED share one slot, so KeyMatrix and LEDMatrix get the same X
                // and Y.
                int slot = System.Array.IndexOf(Slots, key.Key);
                key.LEDMatrix.X = key.KeyMatrix.X = (byte)(slot % 8);
                key.LEDMatrix.Y = key.KeyMatrix.Y = (byte)(slot / 8);
            }
            // Swapped under the list's lock, so readers that take the same lock never see a
            // half-filled list.
            lock (keys)
            {
                keys.Clear();
                keys.AddRange(layout);
            }
        }

        /// <summary>
        /// The slot colours of keys (or of a sync frame) as the 380-byte frame.
        /// </summary>
        byte[] ToFrame(IList<KeyMap> keys, List<LightingItem> frame)
        {
            var colors = KeyboardLayouts.ToColors(keys, frame, Slots.Length, SlotIndex);
            var data = new byte[FrameSize];
            for (int i = 0; i < colors.Length; i++)
            {
                // Slot i fills bytes 3i to 3i+2. For example, slot 95 fills bytes 285 to 287.
                System.Array.Copy(colors[i], 0, data, i * 3, 3);
            }
            return data;
        }

        public override void SetupSimulator()
        {
            // The simulator uses a fixed country code, since no device is there to report one.
            CountryCode = 104;
            SetupKeyboard(Keys);
            base.SetupSimulator();
        }

        /// <summary>
        /// Reads the device info, builds the layout, switches the board to per-key lighting,
        /// starts the engine and queues the basic settings.
        /// </summary>
        protected override void InitDevice()
        {
            var info = new CMDKBAlloyOriginsCoreGetDeviceInfo();
            info.Execute(this);
            // The country code is read before the layout is built.
            CountryCode = info.CountryCode;

            SetupKeyboard(Keys);

            Engine.DeviceModel = Model;
            StartEffectEngine();
            // Per-key lighting is switched on after the engine starts. PreStop switches it back
            // off.
            AddCommand(new CMDKBAlloyOriginsCoreSetPerKeyLightingStatus(true));
            ApplyBasicSettings();
        }

        /// <summary>
        /// Game mode and the shortcut locks of the preset chosen by UseBaseKeyAssignments, for
        /// profileId.
        /// </summary>
        CMDKBAlloyOriginsCoreSetGameModeInfo CreateGameModeInfo(KeyboardPreset keyboard, byte profileId)
        {
            return new CMDKBAlloyOriginsCoreSetGameModeInfo
            {
                ProfileID = profileId,
                GameMode = keyboard.GameMode,
                AltTab = keyboard.DisableAltTab,
                AltF4 = keyboard.DisableAltF4,
                ShiftTab = keyboard.DisableShiftTab,
                CtrlEsc = keyboard.DisableCtrlEsc,
            };
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            // Nothing is queued without a preset or in upgrade mode.
            if (preset == null || UpgradeMode)
            {
                return;
            }

            // Pending lighting commands are dropped so the settings do not wait behind them.
            ClearLightingCommands();
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                // Game mode and key assignments come from the base preset when
                // UseBaseKeyAssignments is set.
                preset = Preset.BasePreset;
            }
            AddCommand(CreateGameModeInfo(preset.Keyboard, CurrentPresetID));
            AddCommand(new CMDKBAlloyOriginsCoreSetBrightness { Brightness = (byte)Settings.Instance.KeyboardBrightness });
            ApplyKeyAssignments(preset.Keyboard.Assignments);
        }

        public override void ApplyPreset(Preset preset)
        {
            // GameMode is set before base.ApplyPreset runs.
            GameMode = preset.Keyboard.GameMode;
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }

        public override void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments)
        {
            base.ApplyKeyAssignments(keyAssignments);
            var cmd = CreateKeyMatrix(keyAssignments, CurrentPresetID);
            if (cmd != null)
            {
                AddCommand(cmd);
            }
        }

        /// <summary>
        /// The remap table (and the macros it needs) of profileId for these assignments, with the
        /// macros of the preset chosen by UseBaseKeyAssignments. Null in upgrade mode.
        /// </summary>
        CMDKBAlloyOriginsCoreSetKeyMatrix CreateKeyMatrix(IEnumerable<KeyAssignment> keyAssignments, byte profileId)
        {
            if (UpgradeMode)
            {
                return null;
            }
            var preset = GetSafePreset();
            // The macros come from the chosen preset, whatever assignments are passed in.
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }

            var setting = new KeyboardPreset();
            setting.Assignments.AddRange(keyAssignments);
            setting.Macros.AddRange(preset.Keyboard.Macros);
            return new CMDKBAlloyOriginsCoreSetKeyMatrix { ProfileID = profileId, Setting = setting };
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            if (UpgradeMode)
            {
                return;
            }
            AddCommand(new CMDKBAlloyOriginsCoreShowLighting(ToFrame(keys, null)));
        }

        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            SetLightings(Keys);
        }

        public override void SetAllLEDOff()
        {
            lock (Keys)
            {
                foreach (var key in Keys)
                {
                    key.Reset();
                }
            }
            SetLightings(Keys);
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            ClearLightingCommands();
            AddCommand(new CMDKBAlloyOriginsCoreSetBrightness { Brightness = (byte)Settings.Instance.KeyboardBrightness });
        }

        /// <summary>
        /// Writes game mode, remap table and frames (with the preset ID and the first reactive
        /// effect) into board profile presetId, then switches the board back to CurrentPresetID.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            // One 380-byte frame per sync frame, built from the current key positions.
            var data = new byte[frames.Count][];
            for (int i = 0; i < frames.Count; i++)
            {
                data[i] = ToFrame(Keys, frames[i]);
            }

            var preset = GetSafePreset();
            var effects = preset.Keyboard.UseBaseEffects ? Preset.BasePreset.Keyboard.Effects : preset.Keyboard.Effects;
            var keyboard = preset.Keyboard.UseBaseKeyAssignments ? Preset.BasePreset.Keyboard : preset.Keyboard;

            var cmds = new HXCommandCollection<CMDKBAlloyOriginsCoreBase>();
            cmds.AddCommand(CreateGameModeInfo(keyboard, (byte)presetId));
            var keyMatrix = CreateKeyMatrix(keyboard.Assignments, (byte)presetId);
            if (keyMatrix != null)
            {
                cmds.AddCommand(keyMatrix);
            }

            var sync = new CMDKBAlloyOriginsCoreSync(data);
            sync.ProfileID = (byte)presetId;
            // Milliseconds per frame: at 20 frames per second this is 1000 / 20 = 50.
            sync.FrameInterval = 1000 / FramePerSecond;
            sync.ID = preset.ID;
            sync.Handler = OnUpdateSyncProgress;
            byte speed;
            ColorItem color;
            sync.TriggerEffect = KeyboardLayouts.GetTriggerEffect(effects, out speed, out color);
            sync.TriggerSpeed = speed;
            sync.TriggerColor = color;
            cmds.AddCommand(sync);

            // Runs last, after profile presetId is written. OnPresetSynced runs once the whole
            // collection has run.
            cmds.AddCommand(new CMDKBAlloyOriginsCoreSetProfile { ProfileID = CurrentPresetID });
            cmds.Handler = OnPresetSynced;
            AddCommand(cmds);
        }

        /// <summary>
        /// Hands the lighting back to the board's own effects, the reverse of InitDevice.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();
            // Skipped in upgrade mode or when newer built-in firmware exists. The queue is locked
            // because Commands is shared.
            if (!UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                lock (Commands)
                {
                    Commands.Add(new CMDKBAlloyOriginsCoreSetPerKeyLightingStatus(false));
                }
            }
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            UpdateID();
            // Setup runs only on an open, ready device outside upgrade mode and without newer
            // built-in firmware.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
            {
                SetupDevice();
            }
        }
    }
}
