using ValriRex.Common;
using ValriRex.Devices.Keyboard.MKW100;
using ValriRex.Model;
using System.Collections.Generic;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Alloy MK-W100: full-size keyboard without live per-key lighting. Its lighting is the effect
    /// list written by CMDKBAlloyMKW100Sync, with one per-key frame (144 keys in the shared LED
    /// map order, index Y * 8 + X) for a leading solid effect. Applying effects or brightness
    /// therefore syncs the current preset.
    /// </summary>
    public sealed class KeyboardAlloyMKW100 : SelviTecKeyboardDevice<CMDKBAlloyMKW100Base, CMDKBAlloyMKW100Sync>
    {
        const int LedCount = 144;

        public KeyboardAlloyMKW100()
        {
            Model = SelviTecDeviceModel.KeyboardAlloyMKW100;
            UpdateDeviceList.Add(0x09511756);
            UpdateDeviceList.Add(0x03F00B8F);
            UpdateDeviceList.Add(0x03F00C8F);
            CurrentPresetID = 0;
            FramePerSecond = 20;
            // The device stores a single frame.
            MaxSyncFrameCount = 1;
            Engine.DeviceModel = Model;
        }

        static int LedIndex(KeyMap key)
        {
            return key.LEDMatrix.Y * 8 + key.LEDMatrix.X;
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

        protected override void InitDevice()
        {
            CountryCode = 104;
            SetupKeyboard(Keys);

            Engine.DeviceModel = Model;
            StartEffectEngine();
        }

        /// <summary>
        /// The engine shows the effects in the app; the keyboard gets them written by a sync of
        /// the current preset.
        /// </summary>
        public override void ApplyEffects()
        {
            base.ApplyEffects();
            if (!UpgradeMode && Keys.Count > 0)
            {
                SyncPreset(CurrentPresetID);
            }
        }

        /// <summary>
        /// The brightness goes out with the effects, so the preset is synced again.
        /// </summary>
        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            if (!UpgradeMode && Keys.Count > 0)
            {
                SyncPreset(CurrentPresetID);
            }
        }

        public override void ApplyPreset(Preset preset)
        {
            GameMode = preset.Keyboard.GameMode;
            base.ApplyPreset(preset);
        }

        /// <summary>
        /// Queues a sync carrying the visible effects, the first frame and the first reactive
        /// effect. OnPresetSynced follows it.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            var preset = GetSafePreset();
            var effects = preset.Keyboard.UseBaseEffects ? Preset.BasePreset.Keyboard.Effects : preset.Keyboard.Effects;

            byte[][][] rgb = null;
            if (frames.Count > 0)
            {
                rgb = new byte[1][][];
                rgb[0] = KeyboardLayouts.ToColors(Keys, frames[0], LedCount, LedIndex);
            }

            var sync = new CMDKBAlloyMKW100Sync(rgb);
            sync.ProfileID = (byte)presetId;
            sync.FrameInterval = 1000 / FramePerSecond;
            sync.ID = preset.ID;
            sync.KeyboardEffects = effects.FindAll(o => o.Visible);
            byte speed;
            ColorItem color;
            sync.TriggerEffect = KeyboardLayouts.GetTriggerEffect(effects, out speed, out color);
            sync.TriggerSpeed = speed;
            sync.TriggerColor = color;

            var cmds = new HXCommandCollection<CMDKBAlloyMKW100Base>();
            cmds.AddCommand(sync);
            cmds.Handler = OnPresetSynced;
            AddCommand(cmds);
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
    }
}
