using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Devices.Headset.CloudAlphaWireless;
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
    /// Wireless headset with DTS APO audio effects, built like HeadsetCloudIIWirelessDTS over the
    /// Cloud Alpha Wireless commands: they write 21 BB code value themselves, and every reply or
    /// status report carries the code in byte 2 and the value in byte 3.
    /// </summary>
    public class HeadsetCloudAlphaWireless : HeadsetDTSHeadset<CMDHSCloudAlphaWirelessBase, CMDHSCloudAlphaWirelessShowLighting>
    {
        private Timer _timer;

        public override byte[] CreateBuffer()
        {
            // Sized to the output report; the commands fill the header themselves.
            return new byte[Device.OutputReportByteLength];
        }

        public override byte[] GetInputReport()
        {
            if (Device != null)
            {
                try
                {
                    Thread.Sleep(20);
                    // Replies come back as report 0x21; a failed read gives null.
                    return Device.ReadInputReport(0x21, 1000);
                }
                catch (Exception) { }
            }
            return null;
        }

        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // Only 21 BB reports belong to this headset.
            if (buffer.Length < 4 || buffer[0] != 0x21 || buffer[1] != 0xBB) return;
            switch (buffer[2])
            {
                case 3:
                    // The link counts as connected when the value is 2, as GetWirelessState reads it.
                    bool connected = buffer[3] == 2;
                    if (connected != Connected)
                    {
                        Connected = connected;
                        Sleeping = !Connected;
                        if (Connected) GetBasicInfo();
                        OnSleepingStatusChanged(Sleeping);
                    }
                    break;
                case 5:
                    OnAudioDeviceMuted(AudioDeviceType.Sidetone, buffer[3] != 1, true);
                    break;
                case 7:
                    if (buffer[3] != AutoPowerOff)
                    {
                        AutoPowerOff = buffer[3];
                        SelviTecCenter.Center.RefreshDevice(this);
                    }
                    break;
                case 10:
                    OnAudioDeviceMuted(AudioDeviceType.Microphone, buffer[3] == 1, true);
                    break;
                case 11:
                    Battery = buffer[3];
                    CheckBatteryNotification();
                    break;
                case 12:
                    ChargingStatus = buffer[3] == 1 ? ChargingStatus.WireCharging : ChargingStatus.NoCharging;
                    break;
            }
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

        public HeadsetCloudAlphaWireless()
        {
            Model = SelviTecDeviceModel.Headset_CloudAlphaWireless;
            this.Engine.DeviceModel = Model;
            LowBatteryThreshold = 10;
        }

        protected override void InitDevice()
        {
            base.InitDevice();
            // Runs at init so Connected and Sleeping match the device before anything is queued.
            var wl = new CMDHSCloudAlphaWirelessGetWirelessState();
            wl.Execute(this);
            Connected = wl.Connected;
            Sleeping = !wl.Connected;

            var pair = new CMDHSCloudAlphaWirelessGetPairingInfo();
            pair.Execute(this);
            this.PairID = pair.PairID;
            if (wl.Connected) GetBasicInfo();
        }

        private void OnCommandExecuted(HXCommandBase cmd, object info)
        {
            // Each branch copies a value only when the command returned one.
            if (cmd is CMDHSCloudAlphaWirelessGetBatteryInfo battery && battery.Battery.HasValue)
            {
                Battery = battery.Battery.Value;
                CheckBatteryNotification();
            }
            if (cmd is CMDHSCloudAlphaWirelessGetChargeStatus charge && charge.Status.HasValue)
            {
                ChargingStatus = charge.Status.Value;
            }
            if (cmd is CMDHSCloudAlphaWirelessGetSidetoneStatus sidetone && sidetone.On.HasValue)
            {
                SidetoneMuted = !sidetone.On.Value;
            }
            if (cmd is CMDHSCloudAlphaWirelessGetMicMute mic && mic.Muted.HasValue)
            {
                MicrophoneMuted = mic.Muted.Value;
            }
            if (cmd is CMDHSCloudAlphaWirelessGetAutoShutdown shutdown && shutdown.Duration.HasValue)
            {
                AutoPowerOff = shutdown.Duration.Value;
            }
            if (cmd is CMDHSCloudAlphaWirelessGetVoicePromptStatus prompt && prompt.On.HasValue)
            {
                VoicePrompt = prompt.On.Value;
            }
            if (cmd is CMDHSCloudAlphaWirelessAPO apo)
            {
                HandleAPOCommand(apo.Action, info);
            }
            // The batch refreshes the desktop app once.
            if (cmd is HXCommandCollection<CMDHSCloudAlphaWirelessBase>)
            {
                SelviTecCenter.Center.RefreshDevice(this);
            }
        }

        private void GetBasicInfo()
        {
            var cmds = new HXCommandCollection<CMDHSCloudAlphaWirelessBase>();
            cmds.AddCommand(new CMDHSCloudAlphaWirelessGetBatteryInfo { Handler = OnCommandExecuted });
            cmds.AddCommand(new CMDHSCloudAlphaWirelessGetChargeStatus { Handler = OnCommandExecuted });
            cmds.AddCommand(new CMDHSCloudAlphaWirelessGetSidetoneStatus { Handler = OnCommandExecuted });
            cmds.AddCommand(new CMDHSCloudAlphaWirelessGetMicMute { Handler = OnCommandExecuted });
            // The two commands below call no handler, so the batch handler reads their values.
            var shutdown = new CMDHSCloudAlphaWirelessGetAutoShutdown();
            cmds.AddCommand(shutdown);
            var color = new CMDHSCloudAlphaWirelessGetProductColor();
            cmds.AddCommand(color);
            cmds.AddCommand(new CMDHSCloudAlphaWirelessGetVoicePromptStatus { Handler = OnCommandExecuted });
            cmds.Handler = (c, i) =>
            {
                if (shutdown.Duration.HasValue) AutoPowerOff = shutdown.Duration.Value;
                if (Enum.IsDefined(typeof(ColorSkins), (int)color.Color)) ColorSkin = (ColorSkins)color.Color;
                OnCommandExecuted(c, i);
            };
            AddCommand(cmds);
        }

        public override void OpenDevice(string deviceId)
        {
            DeviceID = deviceId;
            // The APO initialize is queued first; the headset starts disconnected and sleeping
            // until InitDevice or a status report says otherwise.
            AddCommand(new CMDHSCloudAlphaWirelessAPO(OnCommandExecuted) { Action = DTSAPOCommand.Initialize });
            SendDiscordCertificateDeviceNotificationAsync(null);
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

            // Only the first selected equalizer is used; with none selected a flat curve is sent.
            EqualizerPreset eq = preset.Headset.Equalizers.FirstOrDefault(o => o.Selected);
            ApplyEQBands(eq?.Bands);
        }

        public override void ChangeEQStatus(bool enabled)
        {
            base.ChangeEQStatus(enabled);
            AddCommand(new CMDHSCloudAlphaWirelessAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableEQ, Info = enabled });
        }

        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();
            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null) return;
            // Any DSP mode other than None turns surround on.
            bool surround = preset.Headset.DSPMode != HeadsetDSPMode.None;
            SurroundSound = surround;
            AddCommand(new CMDHSCloudAlphaWirelessAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableSurroundSound, Info = surround });
        }

        public override void ChangeAutoPowerOff(int autoPowerOff)
        {
            base.ChangeAutoPowerOff(autoPowerOff);
            AddCommand(new CMDHSCloudAlphaWirelessSetAutoShutdown { Duration = (byte)autoPowerOff });
        }

        public override void ApplySidetoneSettings()
        {
            base.ApplySidetoneSettings();
            Preset preset = GetSafePreset();
            if (preset == null) return;
            // A command is sent only when the preset differs from the cached state.
            if (SidetoneMuted != preset.Headset.SidetoneMuted)
            {
                SidetoneMuted = preset.Headset.SidetoneMuted;
                AddCommand(new CMDHSCloudAlphaWirelessSetSidetoneStatus { On = !preset.Headset.SidetoneMuted });
            }
        }

        public override void ChangeMicrophoneMuteStatus(bool muted)
        {
            base.ChangeMicrophoneMuteStatus(muted);
            AddCommand(new CMDHSCloudAlphaWirelessSetMicMute { Muted = muted });
        }

        public override void ChangeVoicePrompt(bool enabled)
        {
            base.ChangeVoicePrompt(enabled);
            AddCommand(new CMDHSCloudAlphaWirelessSetVoicePromptStatus { On = enabled });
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
            AddCommand(new CMDHSCloudAlphaWirelessAPO(OnCommandExecuted) { Action = DTSAPOCommand.Deinitialize });
            base.PreStop();
        }

        private void TimerTicked(object state)
        {
            // Polls only while connected.
            if (Connected)
            {
                AddCommand(new CMDHSCloudAlphaWirelessGetBatteryInfo { Handler = OnCommandExecuted });
                AddCommand(new CMDHSCloudAlphaWirelessGetChargeStatus { Handler = OnCommandExecuted });
            }
        }

        public override void Start()
        {
            base.Start();
            // The first tick fires at once, then every 30 seconds.
            _timer = new Timer(new TimerCallback(TimerTicked), null, new TimeSpan(0), new TimeSpan(0, 0, 30));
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
                // A band ID of 10 or above abandons the update.
                if (setting.BandID >= 10) return;
                // Gains go in hundredths, truncated toward zero.
                bands[setting.BandID] = (int)(setting.Gain * 100);
            }
            AddCommand(new CMDHSCloudAlphaWirelessAPO(OnCommandExecuted) { Action = DTSAPOCommand.UpdateEQ, Info = bands });
        }
    }
}
