using ValriRex.Common;
using ValriRex.Model;
using System.Collections.Generic;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Alloy Elite II: full-size keyboard on the Origins protocol, laid out and numbered like
    /// KeyboardAlloyOrigins (144 LEDs, 144 four-byte key entries). Its profile record is built
    /// from the preset when queued.
    /// </summary>
    public sealed class KeyboardAlloyEliteII : SelviTecKeyboardDevice<CMDKBAlloyEliteIIBase, CMDKBAlloyEliteIIShowLighting>
    {
        const int LedCount = 144;

        public KeyboardAlloyEliteII()
        {
            Model = SelviTecDeviceModel.KeyboardAlloyElite_II;
            UpdateDeviceList.Add(0x09511711);
            UpdateDeviceList.Add(0x03F0058F);
            CurrentPresetID = 3;
            FramePerSecond = 20;
            MaxSyncFrameCount = 120;
            Engine.DeviceModel = Model;
        }

        static int LedIndex(KeyMap key)
        {
            return key.LEDMatrix.Y * 8 + key.LEDMatrix.X;
        }

        static int KeyIndex(KeyMap key)
        {
            return key.KeyMatrix.X + key.KeyMatrix.Y * 10;
        }

        void SetupKeyboard(List<KeyMap> keys)
        {
            var layout = KeyboardLayouts.CreateFullSize();
            KeyboardLayouts.NumberByMatrixTables(layout);
            lock (keys)
            {
                keys.Clear();
                keys.AddRange(layout);
            }
        }

        public override void SetupSimulator()
        {
            CountryCode = 104;
            SetupKeyboard(Keys);
            base.SetupSimulator();
        }

        /// <summary>
        /// Reads the device info, builds the layout, starts the engine and queues the profile and
        /// key tables.
        /// </summary>
        protected override void InitDevice()
        {
            var info = new CMDKBAlloyEliteIIGetDeviceInfo();
            info.Execute(this);
            CountryCode = info.CountryCode;
            ColorSkin = info.ColorSkin;

            SetupKeyboard(Keys);

            Engine.DeviceModel = Model;
            StartEffectEngine();
            ApplyBasicSettings();
        }

        /// <summary>
        /// The profile record for profileId in the given mode; the flags follow
        /// UseBaseKeyAssignments and the brightness the saved setting, as on the Alloy Elite.
        /// </summary>
        ProfileAlloyEliteII CreateProfile(byte profileId, ProfileAlloyEliteII.ProfileMode mode)
        {
            var profile = new ProfileAlloyEliteII { ProfileID = profileId, Mode = mode };
            profile.Brightness = (byte)Settings.Instance.KeyboardBrightness;

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null)
            {
                return profile;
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
            return profile;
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
            AddCommand(new CMDKBAlloyEliteIISetProfile(CreateProfile(CurrentPresetID, ProfileAlloyEliteII.ProfileMode.AP)));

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
            var cmds = new HXCommandCollection<CMDKBAlloyEliteIIBase>();
            AddKeyAssignments(keyAssignments, CurrentPresetID, cmds);
            AddCommand(cmds);
        }

        /// <summary>
        /// Appends the macros the assignments use and the key table of profileId to cmds. Nothing
        /// in upgrade mode or before a layout is loaded.
        /// </summary>
        void AddKeyAssignments(IEnumerable<KeyAssignment> keyAssignments, byte profileId, HXCommandCollection<CMDKBAlloyEliteIIBase> cmds)
        {
            if (UpgradeMode || Keys.Count == 0)
            {
                return;
            }
            var preset = GetSafePreset();
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }

            var macros = new CMDKBAlloyEliteIISetMacro { ProfileID = profileId };
            var table = KeyboardLayouts.BuildKeyTable(Keys, keyAssignments, preset.Keyboard.Macros, macros.Macros, 144, 4, KeyIndex);
            cmds.AddCommand(macros);
            cmds.AddCommand(new CMDKBAlloyEliteIISetKeyMatrix(table) { ProfileID = profileId });
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            if (UpgradeMode)
            {
                return;
            }
            AddCommand(new CMDKBAlloyEliteIIShowLighting(KeyboardLayouts.ToColors(keys, null, LedCount, LedIndex)));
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

        /// <summary>
        /// The brightness goes out in the profile record, read from the saved setting.
        /// </summary>
        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            ClearLightingCommands();
            AddCommand(new CMDKBAlloyEliteIISetProfile(CreateProfile(CurrentPresetID, ProfileAlloyEliteII.ProfileMode.AP)));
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

            var cmds = new HXCommandCollection<CMDKBAlloyEliteIIBase>();
            cmds.AddCommand(new CMDKBAlloyEliteIISetProfile(CreateProfile((byte)presetId, (ProfileAlloyEliteII.ProfileMode)presetId)));
            AddKeyAssignments(keyboard.Assignments, (byte)presetId, cmds);

            var sync = new CMDKBAlloyEliteIISync(rgb);
            sync.ProfileID = (byte)presetId;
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
                AddCommand(new CMDKBAlloyEliteIIResetToDefault());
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
            if (buffer[0] == 0x05 && buffer[1] == 0xAC && buffer[2] == 0xAC && buffer[3] == 0xAC)
            {
                EchoAck();
            }
        }

        protected override bool DeviceIsReady
        {
            get { return Device != null && NotificationDevice != null; }
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            UpdateID();
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
            {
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
