using ValriRex.Common;
using ValriRex.Devices.Keyboard.Origins60;
using ValriRex.Model;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Alloy Origins 60: 61-key keyboard on the Origins protocol. Its LEDs are numbered in layout
    /// order (80 slots, 5 reports of 16) and its key table holds 144 eight-byte entries at index
    /// Y * 6 + X, the main keys first and the Fn layer (FnKeys) after them.
    /// </summary>
    public sealed class KeyboardAlloyOrigins60 : SelviTecKeyboardDevice<CMDKBAlloyOrigins60Base, CMDKBAlloyOrigins60ShowLighting>
    {
        /// <summary>
        /// 80 LED slots, 5 rows of 16.
        /// </summary>
        const int LedCount = 80;

        public KeyboardAlloyOrigins60()
        {
            Model = SelviTecDeviceModel.KeyboardAlloyOrigins60;
            UpdateDeviceList.Add(0x09511734);
            UpdateDeviceList.Add(0x03F00C8E);
            // Profile 3 takes the live settings.
            CurrentPresetID = 3;
            FramePerSecond = 20;
            MaxSyncFrameCount = 120;
            Engine.DeviceModel = Model;
        }

        static int LedIndex(KeyMap key)
        {
            // For example, X 3 and Y 2 give 2 * 16 + 3 = 35. Every index has to stay below
            // LedCount.
            return key.LEDMatrix.Y * 16 + key.LEDMatrix.X;
        }

        static int KeyIndex(KeyMap key)
        {
            // For example, X 2 and Y 10 give 10 * 6 + 2 = 62. The key table holds 144 entries,
            // indexes 0 to 143.
            return key.KeyMatrix.Y * 6 + key.KeyMatrix.X;
        }

        void SetupKeyboard()
        {
            var layout = KeyboardLayouts.CreateSixty();
            // The Fn layer is derived from the main layout before either list is replaced.
            var fnLayer = KeyboardLayouts.NumberSequentially(layout);
            lock (Keys)
            {
                Keys.Clear();
                Keys.AddRange(layout);
            }
            lock (FnKeys)
            {
                FnKeys.Clear();
                FnKeys.AddRange(fnLayer);
            }
        }

        /// <summary>
        /// The main keys and the Fn layer, the keys the key table is built from.
        /// </summary>
        List<KeyMap> AllKeys()
        {
            // Copies each list under its own lock, so callers can iterate without holding either
            // lock.
            var keys = new List<KeyMap>();
            lock (Keys)
            {
                keys.AddRange(Keys);
            }
            lock (FnKeys)
            {
                keys.AddRange(FnKeys);
            }
            return keys;
        }

        public override void SetupSimulator()
        {
            CountryCode = 104;
            SetupKeyboard();
            base.SetupSimulator();
        }

        protected override void InitDevice()
        {
            var info = new CMDKBAlloyOrigins60GetDeviceInfo();
            info.Execute(this);
            CountryCode = info.CountryCode;
            ColorSkin = info.ColorSkin;
            // The presets the onboard profiles were last synced from.
            for (int i = 0; i < info.SyncIds.Length; i++)
            {
                // An empty ID leaves that SyncedPresets entry as it was.
                if (info.SyncIds[i] != System.Guid.Empty)
                {
                    SyncedPresets[i] = info.SyncIds[i];
                }
            }

            SetupKeyboard();

            Engine.DeviceModel = Model;
            StartEffectEngine();
            ApplyBasicSettings();
        }

        /// <summary>
        /// Fill callback for CMDKBAlloyOrigins60SetProfile, from the preset chosen by
        /// UseBaseKeyAssignments and the saved brightness. The function-lock switch follows the
        /// preset's function-lock key.
        /// </summary>
        void InitProfile(ProfileAlloyOrigins60 profile)
        {
            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            // With no preset the callback returns and fills nothing.
            if (preset == null)
            {
                return;
            }
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }

            profile.GameMode = preset.Keyboard.GameMode;
            profile.DisableAltTab = preset.Keyboard.DisableAltTab;
            profile.DisableAltF4 = preset.Keyboard.DisableAltF4;
            profile.DisableShiftTab = preset.Keyboard.DisableShiftTab;
            profile.DisableCtrlEsc = preset.Keyboard.DisableCtrlEsc;
            profile.Brightness = (byte)Settings.Instance.KeyboardBrightness;

            var lockKey = AllKeys().FirstOrDefault(o => o.Key == preset.Keyboard.FunctionLockKey);
            // The switch is on only when a key matches FunctionLockKey. Otherwise the key and
            // colour fields are left as they are.
            profile.FunctionLockSwitch = lockKey != null;
            if (lockKey != null)
            {
                // Stored as a byte. Table indexes go up to 143, so they fit.
                profile.FunctionLockKey = (byte)KeyIndex(lockKey);
                profile.FunctionLockColor = preset.Keyboard.FunctionLockColor;
            }
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null || UpgradeMode)
            {
                return;
            }

            ClearLightingCommands();
            // The profile record is queued before the key assignments. Both use CurrentPresetID.
            AddCommand(new CMDKBAlloyOrigins60SetProfile(InitProfile) { ProfileID = CurrentPresetID });

            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }
            ApplyKeyAssignments(preset.Keyboard.Assignments);
        }

        public override void ApplyPreset(Preset preset)
        {
            GameMode = preset.Keyboard.GameMode;
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }

        public override void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments)
        {
            base.ApplyKeyAssignments(keyAssignments);
            // Macros and key table are queued in one collection, so they are queued together.
            var cmds = new HXCommandCollection<CMDKBAlloyOrigins60Base>();
            AddKeyAssignments(keyAssignments, CurrentPresetID, cmds);
            AddCommand(cmds);
        }

        /// <summary>
        /// Appends the macros the assignments use and the key table of profileId to cmds. A
        /// function-lock assignment goes into the table as its own entry (type 0x07).
        /// </summary>
        void AddKeyAssignments(IEnumerable<KeyAssignment> keyAssignments, byte profileId, HXCommandCollection<CMDKBAlloyOrigins60Base> cmds)
        {
            // Nothing is added before the layout exists or in upgrade mode.
            if (UpgradeMode || Keys.Count == 0)
            {
                return;
            }
            var preset = GetSafePreset();
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }

            var macros = new CMDKBAlloyOrigins60SetMacro { ProfileID = profileId };
            // Builds 144 entries of 8 bytes, indexed by KeyIndex. Macros from the chosen preset
            // are filled into macros.Macros.
            var table = KeyboardLayouts.BuildKeyTable(AllKeys(), keyAssignments, preset.Keyboard.Macros, macros.Macros, 144, 8, KeyIndex);
            cmds.AddCommand(macros);
            cmds.AddCommand(new CMDKBAlloyOrigins60SetKeyMatrix(table) { ProfileID = profileId });
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            if (UpgradeMode)
            {
                return;
            }
            AddCommand(new CMDKBAlloyOrigins60ShowLighting(KeyboardLayouts.ToColors(keys, null, LedCount, LedIndex)));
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
            AddCommand(new CMDKBAlloyOrigins60SetProfile(InitProfile) { ProfileID = CurrentPresetID, ChangeBrightness = true });
        }

        /// <summary>
        /// Writes profile presetId (record, macros, key table), then the frames with the preset ID
        /// and the first reactive effect. OnPresetSynced follows the whole collection.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            var rgb = new byte[frames.Count][][];
            for (int i = 0; i < frames.Count; i++)
            {
                rgb[i] = KeyboardLayouts.ToColors(Keys, frames[i], LedCount, LedIndex);
            }

            var preset = GetSafePreset();
            var effects = preset.Keyboard.UseBaseEffects ? Preset.BasePreset.Keyboard.Effects : preset.Keyboard.Effects;
            var keyboard = preset.Keyboard.UseBaseKeyAssignments ? Preset.BasePreset.Keyboard : preset.Keyboard;

            var cmds = new HXCommandCollection<CMDKBAlloyOrigins60Base>();
            // Order: profile record, macros, key table, then the frames.
            cmds.AddCommand(new CMDKBAlloyOrigins60SetProfile(InitProfile) { ProfileID = (byte)presetId, APMode = false });
            AddKeyAssignments(keyboard.Assignments, (byte)presetId, cmds);

            var sync = new CMDKBAlloyOrigins60Sync(rgb);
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

            cmds.Handler = OnPresetSynced;
            AddCommand(cmds);
        }

        /// <summary>
        /// The device reset is queued only when setup could run; the base reset always runs.
        /// </summary>
        public override void ResetToDefault()
        {
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                AddCommand(new CMDKBAlloyOrigins60ResetToDefault());
            }
            base.ResetToDefault();
        }

        /// <summary>
        /// The notification endpoint acknowledges a report with 05 AC AC AC, as on the mice and
        /// mouse pads of this protocol (MousePulsefireHaste, MousepadFURYUltra).
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // Reads bytes 0 to 3 of the report.
            if (buffer[0] == 0x05 && buffer[1] == 0xAC && buffer[2] == 0xAC && buffer[3] == 0xAC)
            {
                EchoAck();
            }
        }

        protected override bool DeviceIsReady
        {
            // Ready only when both interfaces are open. OpenDevice and OpenNotification both try
            // setup, so whichever opens last runs it.
            get { return Device != null && NotificationDevice != null; }
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            UpdateID();
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
            {
                // Same conditions as in OpenNotification, so setup runs from whichever open
                // completes the pair.
                SetupDevice();
            }
        }

        public override void OpenNotification(string deviceId)
        {
            base.OpenNotification(deviceId);
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
            {
                SetupDevice();
            }
        }
    }
}
