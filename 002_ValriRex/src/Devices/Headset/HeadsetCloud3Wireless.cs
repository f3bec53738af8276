using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Devices.Headset.Cloud3Wireless;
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
    /// Wireless headset with DTS APO audio effects over the Cloud III Wireless commands, the
    /// protocol of the Cloud II Core Wireless: byte 1 of each report is the code (0x01..0x0F set,
    /// 0x81..0x8F get). The get commands only ask; the headset answers, and reports changes by
    /// itself, with input reports carrying the get code in byte 1 and the value from byte 2.
    /// Sidetone level runs from -5 to 5.
    /// </summary>
    public class HeadsetCloud3Wireless : HeadsetDTSHeadset<CMDHSCloud3WirelessBase, CMDHSCloud3WirelessShowLighting>
    {
        /// <summary>
        /// Seconds between polls. The first poll comes one interval after Start.
        /// </summary>
        private const int PollInterval = 10;

        private Timer _timer;

        /// <summary>
        /// LowBatteryThreshold is the level CheckBatteryNotification compares against.
        /// </summary>
        public HeadsetCloud3Wireless()
        {
            Model = SelviTecDeviceModel.Headset_Cloud3Wireless;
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
            AddCommand(new CMDHSCloud3WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.Initialize });
            SendDiscordCertificateDeviceNotificationAsync(null);
            // Starts unlinked and asleep, so the first link report of 1 counts as a change and
            // fetches the headset's state.
            Connected = false;
            Sleeping = true;
            base.OpenDevice(deviceId);
            if (IsOpened)
            {
                OpenNotificationTunnel();
                UpdateID();
                SetupDevice();
            }
        }

        protected override void InitDevice()
        {
            base.InitDevice();
            // The answers arrive as input reports; the link answer fetches the rest.
            AddCommand(new CMDHSCloud3WirelessGetDongleStatus());
        }

        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // Shorter reports are dropped because the battery case reads up to byte 4.
            if (buffer.Length < 5) return;
            byte value = buffer[2];
            switch (buffer[1])
            {
                case 0x82:
                    // Only value 1 counts as linked; a change fetches the headset's state.
                    bool connected = value == 1;
                    if (connected != Connected)
                    {
                        Connected = connected;
                        Sleeping = !Connected;
                        if (Connected) GetBasicInfo();
                        OnSleepingStatusChanged(Sleeping);
                    }
                    break;
                case 0x84:
                    // Sidetone is on only when the value is 1. Any other value reads as muted.
                    SidetoneMuted = value != 1;
                    SelviTecCenter.Center.OnDeviceUpdated(this);
                    break;
                case 0x85:
                    AutoPowerOff = value;
                    SelviTecCenter.Center.OnDeviceUpdated(this);
                    break;
                case 0x86:
                    MicrophoneMuted = value == 1;
                    OnAudioDeviceMuted(AudioDeviceType.Microphone, MicrophoneMuted, true);
                    break;
                case 0x87:
                    SoundMuted = value == 1;
                    SelviTecCenter.Center.OnDeviceUpdated(this);
                    break;
                case 0x89:
                    // The level is in byte 4 and valid when byte 2 or 3 is nonzero.
                    if (buffer[2] != 0 || buffer[3] != 0)
                    {
                        Battery = buffer[4];
                        CheckBatteryNotification();
                    }
                    break;
                case 0x8A:
                    // Only 1 means wire charging. Every other value means no charging.
                    ChargingStatus = value == 1 ? ChargingStatus.WireCharging : ChargingStatus.NoCharging;
                    SelviTecCenter.Center.OnDeviceUpdated(this);
                    break;
                case 0x8F:
                    // A value outside ColorSkins leaves the current skin as it is.
                    if (Enum.IsDefined(typeof(ColorSkins), (int)value))
                    {
                        ColorSkin = (ColorSkins)value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only the DTS APO commands report back. Their action and result go to HandleAPOCommand.
        /// </summary>
        private void OnCommandExecuted(HXCommandBase cmd, object info)
        {
            if (cmd is CMDHSCloud3WirelessDTSAPO apo)
            {
                HandleAPOCommand(apo.Action, info);
            }
        }

        /// <summary>
        /// Only asks for the state. Each answer arrives later as an input report and is handled in
        /// OnDeviceInputReportReceived.
        /// </summary>
        private void GetBasicInfo()
        {
            AddCommand(new CMDHSCloud3WirelessGetBatteryLevel());
            AddCommand(new CMDHSCloud3WirelessGetChargeStatus());
            AddCommand(new CMDHSCloud3WirelessGetSidetone());
            AddCommand(new CMDHSCloud3WirelessGetSidetoneVolume());
            AddCommand(new CMDHSCloud3WirelessGetMicMuteState());
            AddCommand(new CMDHSCloud3WirelessGetPlaybackMuteState());
            AddCommand(new CMDHSCloud3WirelessGetPowerAutoOff());
            AddCommand(new CMDHSCloud3WirelessGetColor());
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
        /// Basic settings go first, then the selected equalizer. With none selected the bands are
        /// null, and ApplyEQBands sends a flat curve.
        /// </summary>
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
            AddCommand(new CMDHSCloud3WirelessSetSidetone { IsOn = !preset.Headset.SidetoneMuted });
            // Maps 0..1 to -5..5. For example, 0.5 gives 5 - 5 = 0 and 1 gives 10 - 5 = 5.
            // Math.Round rounds halves to even, so 0.25 gives 2 - 5 = -3.
            AddCommand(new CMDHSCloud3WirelessSetSidetoneVolume { Volume = (int)Math.Round(preset.Headset.SidetoneVolume * 10) - 5 });
        }

        public override void ChangeMicrophoneMuteStatus(bool muted)
        {
            base.ChangeMicrophoneMuteStatus(muted);
            AddCommand(new CMDHSCloud3WirelessSetMicMuteState { Muted = muted });
        }

        /// <summary>
        /// Minutes 0 (never), 10, 20 or 30; other values are not sent.
        /// </summary>
        public override void ChangeAutoPowerOff(int autoPowerOff)
        {
            base.ChangeAutoPowerOff(autoPowerOff);
            if (Enum.IsDefined(typeof(Cloud3WirelessPowerAutoOffTiming), autoPowerOff))
            {
                AddCommand(new CMDHSCloud3WirelessSetPowerAutoOff { PowerAutoOffTiming = (Cloud3WirelessPowerAutoOffTiming)autoPowerOff });
            }
        }

        public override void ChangeEQStatus(bool enabled)
        {
            base.ChangeEQStatus(enabled);
            // The EQ switch goes to the DTS APO, not to the headset.
            AddCommand(new CMDHSCloud3WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableEQ, Info = enabled });
        }

        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();
            Preset preset = GetSafePreset();
            if (preset == null) return;
            // Any DSP mode other than None turns surround on.
            bool surround = preset.Headset.DSPMode != HeadsetDSPMode.None;
            SurroundSound = surround;
            AddCommand(new CMDHSCloud3WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableSurroundSound, Info = surround });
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
            // Deinitialize is queued before the base stop steps run.
            AddCommand(new CMDHSCloud3WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.Deinitialize });
            base.PreStop();
        }

        private void TimerTicked(object state)
        {
            // The link is always asked for; battery and charge only while connected.
            AddCommand(new CMDHSCloud3WirelessGetDongleStatus());
            if (Connected)
            {
                AddCommand(new CMDHSCloud3WirelessGetBatteryLevel());
                AddCommand(new CMDHSCloud3WirelessGetChargeStatus());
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
            // Stop may run without a timer, or a second time. The null check covers both cases.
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
            // Gains are sent in hundredths, so a gain of 1.5 becomes 150. The array has one slot
            // per setting.
            int[] bands = new int[settings.Count];
            foreach (EQSetting setting in settings)
            {
                // A band ID of 10 or more ends the update and sends nothing.
                if (setting.BandID >= 10) return;
                bands[setting.BandID] = (int)(setting.Gain * 100);
            }
            AddCommand(new CMDHSCloud3WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.UpdateEQ, Info = bands });
        }
    }
}
