using ValriRex.Common;
using ValriRex.Devices.Headset.Cloud2CoreWireless;
using ValriRex.Devices.Headset.DTS;
using ValriRex.Model;
using ValriRex.Model.Headset;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// Wireless headset with DTS APO audio effects over the Cloud II Core Wireless commands: byte
    /// 1 of each report is the code (0x01..0x0F set, 0x81..0x8F get) and each reply is read back
    /// at once. Link, battery, charge and mic mute are polled; sidetone level runs from -5 to 5.
    /// </summary>
    public class HeadsetCloud2CoreWireless : HeadsetDTSHeadset<CMDHSCloud2CoreWirelessBase, CMDHSCloud2CoreWirelessShowLighting>
    {
        private const int PollInterval = 10;

        private Timer _timer;

        public HeadsetCloud2CoreWireless()
        {
            Model = SelviTecDeviceModel.Headset_Cloud2CoreWireless;
            this.Engine.DeviceModel = Model;
            LowBatteryThreshold = 10;
        }

        public override bool UpgradeMode
        {
            get
            {
                // Upgrade mode also reads true when the product needs an update.
                return base.UpgradeMode || ProductNeedUpdate;
            }
            protected set
            {
                base.UpgradeMode = value;
            }
        }

        public override void OpenDevice(string deviceId)
        {
            DeviceID = deviceId;
            AddCommand(new CMDHSCloud2CoreWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.Initialize });
            SendDiscordCertificateDeviceNotificationAsync(null);
            Connected = false;
            Sleeping = true;
            base.OpenDevice(deviceId);
            if (IsOpened)
            {
                UpdateID();
                SetupDevice();
            }
        }

        protected override void InitDevice()
        {
            base.InitDevice();
            // Run at once so Connected and Sleeping match the headset before anything is queued.
            var dongle = new CMDHSCloud2CoreWirelessGetDongleStatus();
            dongle.Execute(this);
            Connected = dongle.Connected == true;
            Sleeping = !Connected;
            if (Connected) GetBasicInfo();
        }

        private void OnCommandExecuted(HXCommandBase cmd, object info)
        {
            // Each branch copies a value only when the command read one.
            if (cmd is CMDHSCloud2CoreWirelessGetDongleStatus dongle && dongle.Connected.HasValue && dongle.Connected.Value != Connected)
            {
                Connected = dongle.Connected.Value;
                Sleeping = !Connected;
                if (Connected) GetBasicInfo();
                OnSleepingStatusChanged(Sleeping);
            }
            if (cmd is CMDHSCloud2CoreWirelessGetBatteryLevel battery && battery.Level.HasValue)
            {
                Battery = battery.Level.Value;
                CheckBatteryNotification();
            }
            if (cmd is CMDHSCloud2CoreWirelessGetChargerState charger && charger.ChargerState.HasValue)
            {
                ChargingStatus = charger.ChargerState.Value;
            }
            if (cmd is CMDHSCloud2CoreWirelessGetMicMuteState mic && mic.Muted.HasValue && mic.Muted.Value != MicrophoneMuted)
            {
                MicrophoneMuted = mic.Muted.Value;
                OnAudioDeviceMuted(AudioDeviceType.Microphone, MicrophoneMuted, true);
            }
            if (cmd is CMDHSCloud2CoreWirelessGetPlaybackMuteState playback && playback.Muted.HasValue)
            {
                SoundMuted = playback.Muted.Value;
            }
            if (cmd is CMDHSCloud2CoreWirelessGetSidetone sidetone && sidetone.IsOn.HasValue)
            {
                SidetoneMuted = !sidetone.IsOn.Value;
            }
            if (cmd is CMDHSCloud2CoreWirelessGetPowerAutoOffTiming timing && timing.Timing.HasValue)
            {
                AutoPowerOff = (byte)timing.Timing.Value;
            }
            if (cmd is CMDHSCloud2CoreWirelessDTSAPO apo)
            {
                HandleAPOCommand(apo.Action, info);
            }
            if (cmd is HXCommandCollection<CMDHSCloud2CoreWirelessBase>)
            {
                SelviTecCenter.Center.RefreshDevice(this);
            }
        }

        private void GetBasicInfo()
        {
            var cmds = new HXCommandCollection<CMDHSCloud2CoreWirelessBase>();
            cmds.Handler = OnCommandExecuted;
            cmds.AddCommand(new CMDHSCloud2CoreWirelessGetBatteryLevel { Handler = OnCommandExecuted });
            cmds.AddCommand(new CMDHSCloud2CoreWirelessGetChargerState { Handler = OnCommandExecuted });
            cmds.AddCommand(new CMDHSCloud2CoreWirelessGetSidetone { Handler = OnCommandExecuted });
            cmds.AddCommand(new CMDHSCloud2CoreWirelessGetMicMuteState { Handler = OnCommandExecuted });
            cmds.AddCommand(new CMDHSCloud2CoreWirelessGetPlaybackMuteState { Handler = OnCommandExecuted });
            cmds.AddCommand(new CMDHSCloud2CoreWirelessGetPowerAutoOffTiming { Handler = OnCommandExecuted });
            AddCommand(cmds);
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

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();
            EqualizerPreset eq = preset.Headset.Equalizers.FirstOrDefault(o => o.Selected);
            ApplyEQBands(eq?.Bands);
        }

        /// <summary>
        /// Sidetone on/off and level from the preset; the level 0..1 maps to the device's -5..5.
        /// </summary>
        public override void ApplySidetoneSettings()
        {
            base.ApplySidetoneSettings();
            Preset preset = GetSafePreset();
            if (preset == null) return;
            SidetoneMuted = preset.Headset.SidetoneMuted;
            AddCommand(new CMDHSCloud2CoreWirelessSetSidetone { IsOn = !preset.Headset.SidetoneMuted });
            AddCommand(new CMDHSCloud2CoreWirelessSetSidetoneVolume { Volume = (int)Math.Round(preset.Headset.SidetoneVolume * 10) - 5 });
        }

        public override void ChangeMicrophoneMuteStatus(bool muted)
        {
            base.ChangeMicrophoneMuteStatus(muted);
            AddCommand(new CMDHSCloud2CoreWirelessSetMicMuteState { Muted = muted });
        }

        /// <summary>
        /// Minutes 0 (never), 10, 20 or 30; other values are not sent.
        /// </summary>
        public override void ChangeAutoPowerOff(int autoPowerOff)
        {
            base.ChangeAutoPowerOff(autoPowerOff);
            if (Enum.IsDefined(typeof(Cloud2CoreWirelessPowerAutoOffTiming), autoPowerOff))
            {
                AddCommand(new CMDHSCloud2CoreWirelessSetPowerAutoOffTiming { PowerAutoOffTiming = (Cloud2CoreWirelessPowerAutoOffTiming)autoPowerOff });
            }
        }

        public override void ChangeEQStatus(bool enabled)
        {
            base.ChangeEQStatus(enabled);
            AddCommand(new CMDHSCloud2CoreWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableEQ, Info = enabled });
        }

        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();
            Preset preset = GetSafePreset();
            if (preset == null) return;
            bool surround = preset.Headset.DSPMode != HeadsetDSPMode.None;
            SurroundSound = surround;
            AddCommand(new CMDHSCloud2CoreWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableSurroundSound, Info = surround });
        }

        public override void ChangeSpatialStatus(bool enabled)
        {
            base.ChangeSpatialStatus(enabled);
            SetSpatialEnabled(enabled);
        }

        public override void ApplyEQSettings(List<EQSetting> settings)
        {
            ApplyEQBands(settings);
        }

        public override void PreStop()
        {
            AddCommand(new CMDHSCloud2CoreWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.Deinitialize });
            base.PreStop();
        }

        private void TimerTicked(object state)
        {
            // The link is always polled; battery, charge and mic mute only while connected.
            AddCommand(new CMDHSCloud2CoreWirelessGetDongleStatus { Handler = OnCommandExecuted });
            if (Connected)
            {
                AddCommand(new CMDHSCloud2CoreWirelessGetBatteryLevel { Handler = OnCommandExecuted });
                AddCommand(new CMDHSCloud2CoreWirelessGetChargerState { Handler = OnCommandExecuted });
                AddCommand(new CMDHSCloud2CoreWirelessGetMicMuteState { Handler = OnCommandExecuted });
            }
        }

        public override void Start()
        {
            base.Start();
            _timer = new Timer(TimerTicked, null, TimeSpan.FromSeconds(PollInterval), TimeSpan.FromSeconds(PollInterval));
        }

        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void ApplyEQBands(List<EQSetting> settings)
        {
            // Fewer than 10 bands: a flat curve of 10 bands from 32 Hz to 16 kHz.
            if (settings == null || settings.Count < 10)
            {
                settings = new List<EQSetting>();
                int[] frequencies = { 32, 64, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 };
                for (int i = 0; i < frequencies.Length; i++)
                {
                    settings.Add(new EQSetting() { BandID = i, Frequency = frequencies[i], Gain = 0 });
                }
            }
            int[] bands = new int[settings.Count];
            foreach (EQSetting setting in settings)
            {
                if (setting.BandID >= 10) return;
                bands[setting.BandID] = (int)(setting.Gain * 100);
            }
            AddCommand(new CMDHSCloud2CoreWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.UpdateEQ, Info = bands });
        }
    }
}
