/*
 * Runs a DTS-based headset by combining HID commands with HandleAPOCommand calls to the audio
 * engine. InitDevice reads the sidetone and color state through a shared handler. OpenDevice
 * stores the id, opens the device, then runs UpdateID and SetupDevice. ApplyPreset pushes the
 * basic settings, initializes the EQ engine on the first preset only, and sends the selected
 * equalizer's bands; PreStop deinitializes the engine. The device also counts as being in upgrade
 * mode while ProductNeedUpdate is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Devices.Headset.CloudIII;
using ValriRex.Devices.Headset.DTS;
using ValriRex.Model;
using ValriRex.Model.Headset;

namespace ValriRex.Devices.Headset
{
    public class HeadsetCloudIII : HeadsetDTSHeadset<HXCommandBase, HXCommandBase>
    {
        public HeadsetCloudIII()
        {
            Model = SelviTecDeviceModel.Headset_CloudIII;
            Engine.DeviceModel = Model;
            LowBatteryThreshold = 10;
        }

        public override bool UpgradeMode
        {
            get
            {
                // The setter only writes the base flag, so setting it to false still reads true
                // while ProductNeedUpdate holds.
                return base.UpgradeMode || ProductNeedUpdate;
            }
            protected set
            {
                base.UpgradeMode = value;
            }
        }

        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
        }

        protected override void InitDevice()
        {
            base.InitDevice();
            GetBasicInfo();
        }

        private void OnCommandExecuted(HXCommandBase cmd, object info)
        {
            // The sidetone reply is cast to bool and inverted into SidetoneMuted. The color reply
            // is converted to a byte and cast to ColorSkins, so a reply of another type would make
            // these casts throw.
            if (cmd is CMDHSCloudIIIGetSidetoneStatus)
            {
                SidetoneMuted = !((bool) info);
            }
            else if (cmd is CMDHSCloudIIIGetColorCode)
            {
                ColorSkin = (ColorSkins) Convert.ToByte(info);
            }
        }

        private void GetBasicInfo()
        {
            var cmd = new CMDHSCloudIIIGetSidetoneStatus();
            cmd.Handler = OnCommandExecuted;
            // Both queries are executed directly on this device during InitDevice rather than
            // queued through AddCommand.
            cmd.Execute(this);

            var cmdcolor = new CMDHSCloudIIIGetColorCode();
            cmdcolor.Handler = OnCommandExecuted;
            cmdcolor.Execute(this);
        }


        public override void OpenDevice(string deviceId)
        {
            // Assigned before opening, so DeviceID holds the id even if the open fails.
            DeviceID = deviceId;

            base.OpenDevice(deviceId);

            if (IsOpened)
            {
                // We want to retrieve the device id.
                UpdateID();

                // Setup the device.
                SetupDevice();
            }
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            ApplyVolumeSettings();
            ApplyMicrophoneSettings();
            ApplySidetoneSettings();
            ApplySurroundSettings();
            ApplyGamechatSettings();
            ApplyKeyAssignments();
        }

        /// <summary>
        /// Becomes true after the first Initialize and stays true for the life of the instance, so
        /// later presets skip the Initialize call.
        /// </summary>
        private bool _isEQInitialization = false;

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();

            if (!_isEQInitialization)
            {
                // Enable equalizer engine.
                HandleAPOCommand(DTSAPOCommand.Initialize, null);
                _isEQInitialization = true;
            }

            // Uses the first equalizer marked Selected. With none selected, null is passed, which
            // falls back to ten flat bands.
            var eq = preset.Headset.Equalizers.FirstOrDefault(o => o.Selected);
            if (eq == null)
            {
                ApplyEQBands(null);
            }
            else
            {
                ApplyEQBands(eq.Bands);
            }
        }


        public override void ApplyGameEQ(KnownGames game)
        {
            base.ApplyGameEQ(game);
        }

        public override void ChangeEQStatus(bool enabled)
        {
            base.ChangeEQStatus(enabled);

            HandleAPOCommand(DTSAPOCommand.EnableEQ, enabled);
        }

        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();

            Preset preset = null;
            // Takes a snapshot of Preset under the lock, then works on that local copy outside the
            // lock.
            lock (this)
            {
                preset = Preset;
            }

            if (preset == null) return;

            // Any non-zero DSPMode turns surround on, both in SurroundSound and in the engine.
            var enabled = preset.Headset.DSPMode != 0;
            SurroundSound = enabled;
            HandleAPOCommand(DTSAPOCommand.EnableSurroundSound, enabled);
        }

        public override void PreStop()
        {
            base.PreStop();
            // Disable equalizer engine.
            HandleAPOCommand(DTSAPOCommand.Deinitialize, null);
        }

        public override void ApplySidetoneSettings()
        {
            base.ApplySidetoneSettings();

            var preset = GetSafePreset();
            if (preset == null) return;

            // Sends a command only when the preset differs from the current state. The command
            // takes the enabled flag, which is the inverse of muted.
            if (SidetoneMuted != preset.Headset.SidetoneMuted)
            {
                SidetoneMuted = preset.Headset.SidetoneMuted;
                AddCommand(new CMDHSCloudIIISetSidetoneStatus(!SidetoneMuted));
            }
        }

        public override void ChangeVoicePrompt(bool enabled)
        {
            base.ChangeVoicePrompt(enabled);
        }

        public override void ChangeSpatialStatus(bool enabled)
        {
            base.ChangeSpatialStatus(enabled);

            SetSpatialEnabled(enabled);
        }

        public override byte[] CreateBuffer()
        {
            // Sized to the feature report length, with 0x20 already in byte 0 for every command
            // that uses this buffer.
            var buffer = new byte[Device.FeatureReportByteLength];
            buffer[0] = 0x20;
            return buffer;
        }

        public override void ApplyEQSettings(List<EQSetting> settings)
        {
            ApplyEQBands(settings);
        }

        private void ApplyEQBands(List<EQSetting> settings)
        {
            // A null list or one with fewer than ten entries is replaced by ten flat bands from 32
            // Hz to 16 kHz.
            if (settings == null || settings.Count < 10)
            {
                // init with some default value.
                settings = new List<EQSetting>() {
                    new EQSetting(){ BandID = 0, Frequency = 32, Gain = 0.0f },
                    new EQSetting(){ BandID = 1, Frequency = 64, Gain = 0.0f },
                    new EQSetting(){ BandID = 2, Frequency = 125, Gain = 0.0f },
                    new EQSetting(){ BandID = 3, Frequency = 250, Gain = 0.0f },
                    new EQSetting(){ BandID = 4, Frequency = 500, Gain = 0.0f },
                    new EQSetting(){ BandID = 5, Frequency = 1000, Gain = 0.0f },
                    new EQSetting(){ BandID = 6, Frequency = 2000, Gain = 0.0f },
                    new EQSetting(){ BandID = 7, Frequency = 4000, Gain = 0.0f },
                    new EQSetting(){ BandID = 8, Frequency = 8000, Gain = 0.0f },
                    new EQSetting(){ BandID = 9, Frequency = 16000, Gain = 0.0f }
                };
            }
            // The array has one slot per setting, so a list of 12 settings yields 12 slots, filled
            // only at the indices given by BandID.
            var bands = new int[settings.Count];
            foreach (var setting in settings)
            {
                // Any BandID of 10 or more abandons the whole update without sending anything. A
                // negative BandID would throw on the index below.
                if (setting.BandID >= 10)
                {
                    return;
                }
                // Gain is scaled by 100 and truncated toward zero, so 3.456 becomes 345 and -1.5
                // becomes -150.
                bands[setting.BandID] = (int) (setting.Gain*100);
            }
            HandleAPOCommand(DTSAPOCommand.UpdateEQ, bands);
        }
    }
}
