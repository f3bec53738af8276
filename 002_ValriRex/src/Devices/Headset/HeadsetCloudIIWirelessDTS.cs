/*
 * Drives a wireless headset over HID. Output reports carry a fixed three-byte header, and input
 * reports with the same header update connection, mute, battery, charging and auto-power-off
 * state. Queries and settings are sent as command objects. InitDevice reads wireless state and
 * pairing synchronously, and GetBasicInfo queues a batch of queries whose results come back
 * through OnCommandExecuted. Start runs a 30-second timer that polls battery and charging while
 * connected, and Stop disposes it. Presets become sidetone, surround and EQ commands, with
 * surround, EQ and the audio processing object's lifecycle going through APO commands.
 */
using ValriRex.Devices;
using ValriRex.Common;
using ValriRex.Model;
using ValriRex.Devices.Headset.CloudIIWirelessDTS;
using System;
using ValriRex.Devices.Headset;
using System.Threading;
using ValriRex.Devices.Headset.DTS;
using System.Collections.Generic;
using ValriRex.Model.Headset;
using System.Linq;
namespace ValriRex.Devices.Headset
{
    public class HeadsetCloudIIWirelessDTS: HeadsetDTSHeadset<CMDHSCloudIIWirelessDTSBase, CMDHSCloudIIWirelessDTSShowLighting>
    {
        /// <summary>
        /// Created in Start and disposed and set to null in Stop, so it is null whenever the device
        /// is not started.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Every output report starts with 0x06, 0xFF, 0xBB, the same header
        /// OnDeviceInputReportReceived checks. The remaining bytes are zero, and the array is as
        /// long as the device's output report.
        /// </summary>
        public override byte[] CreateBuffer()
        {
            byte[] buffer = new byte[Device.OutputReportByteLength];
            buffer[0] = 0x06;
            buffer[1] = 0xFF;
            buffer[2] = 0xBB;
            return buffer;
        }
        public override byte[] GetInputReport()
        {
            if (Device != null)
            {
                try
                {
                    // Pauses before asking for report 0x21 with a 1000 timeout. Any exception is
                    // swallowed and yields null, the same as having no device, so callers must
                    // handle null.
                    Thread.Sleep(20);
                    byte[] buf = Device.ReadInputReport(0x21, 1000);
                    return buf;
                }
                catch (Exception) { }
            }
            return null;
        }
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // Reports without the 0x06 0xFF 0xBB header are dropped after the base class has seen
            // them. Byte 3 then selects which field the report carries, and each of the following
            // checks is independent.
            if (buffer[0] != 0x06 || buffer[1] != 0xFF || buffer[2] != 0xBB) return;
            // Polarity differs per device: for sidetone (33) a 0x00 in byte 4 means muted, while
            // for the microphone (32) a 0x01 means muted.
            if (buffer[3] == 33)
            {
                OnAudioDeviceMuted(AudioDeviceType.Sidetone, buffer[4] == 0x00, true);
            }
            if (buffer[3] == 32)
            {
                OnAudioDeviceMuted(AudioDeviceType.Microphone, buffer[4] == 0x01, true);
            }
            // Byte 4 of 0x01 or 0x04 counts as connected. Only a change of state acts, so repeated
            // reports don't requery; a reconnect marks the headset awake and queues the full info
            // batch.
            if (buffer[3] == 0x01)
            {
                //Battery Info
                bool connected = buffer[4] == 0x01|| buffer[4]==0x04; 
                if (connected != Connected)
                {
                    Connected = connected;
                    Sleeping = !Connected;
                    if (Connected) GetBasicInfo();
                }
            }
            // A type 0x02 report holds the battery level in byte 7, while a 0x25 report holds it
            // in byte 4.
            if (buffer[3] == 0x02)
            {
                Battery = buffer[7];
                CheckBatteryNotification();
            }
            if (buffer[3] == 0x25)
            {
                //From wireless to wire
                Battery = buffer[4];
                CheckBatteryNotification();
            }
            if (buffer[3] == 0x03)
            {
                // Byte 4 values outside 0 to 3 leave ChargingStatus unchanged.
                switch (buffer[4])
                {
                    case 0:
                        ChargingStatus = ChargingStatus.NoCharging;
                        break;
                    case 1:
                        ChargingStatus = ChargingStatus.WireCharging;
                        break;
                    case 2:
                        ChargingStatus = ChargingStatus.FullCharged;
                        break;
                    case 3:
                        ChargingStatus = ChargingStatus.ChargeError;
                        break;
                }
            }
            if (buffer[3] == 0x07)
            {
                // The device list is refreshed only when the reported duration differs from the
                // stored one.
                if (buffer[4] != AutoPowerOff)
                {
                    AutoPowerOff = (byte)buffer[4];
                    SelviTecCenter.Center.RefreshDevice(this);
                }
            }
        }
        /// <summary>
        /// Reports upgrade mode when either the base flag is set or ProductNeedUpdate is true; the
        /// setter writes only the base flag.
        /// </summary>
        public override bool UpgradeMode
        {
            get
            {
                return base.UpgradeMode||ProductNeedUpdate;
            }
            protected set
            {
                base.UpgradeMode = value;
            }
        }
        public HeadsetCloudIIWirelessDTS()
        {
            Model = SelviTecDeviceModel.Headset_CloudIIWirelessDTS;
            // The engine is given the same model so both agree on which device this is.
            this.Engine.DeviceModel = Model;
            LowBatteryThreshold = 10;
        }
        /// <summary>
        /// Unlike AddCommand, Execute runs the commands here directly. The pair ID is stored
        /// whether or not the headset is connected, but basic info is queried only when it is.
        /// </summary>
        protected override void InitDevice()
        {
            base.InitDevice();
            //Get Connected Status
            CMDHSCloudIIWirelessDTSGetWirelessState wl = new CMDHSCloudIIWirelessDTSGetWirelessState();
            wl.Execute(this);
            Connected = wl.Connected;
            Sleeping = !wl.Connected;
            //Get Pair ID
            CMDHSCloudIIWirelessDTSGetPairingInfo pair = new CMDHSCloudIIWirelessDTSGetPairingInfo();
            pair.Execute(this);
            this.PairID = pair.PairID;
            if (wl.Connected) GetBasicInfo();
        }
        /// <summary>
        /// Shared callback for single queries, their collection and APO commands. Each branch
        /// copies a value only when the command produced one (HasValue), so a failed query keeps
        /// the previous state. Sidetone reports On, so it is inverted into SidetoneMuted. A
        /// finished collection triggers one device refresh.
        /// </summary>
        private void OnCommandExecuted(HXCommandBase cmd, object info)
        {
            if (cmd is CMDHSCloudIIWirelessDTSGetBatteryInfo)
            {
                CMDHSCloudIIWirelessDTSGetBatteryInfo c = (CMDHSCloudIIWirelessDTSGetBatteryInfo)cmd;
                if (c.Battery.HasValue)
                {
                    Battery = c.Battery.Value;
                    CheckBatteryNotification();
                }
            }
            if (cmd is CMDHSCloudIIWirelessDTSGetChargeStatus)
            {
                CMDHSCloudIIWirelessDTSGetChargeStatus c = (CMDHSCloudIIWirelessDTSGetChargeStatus)cmd;
                if (c.Status.HasValue)
                {
                    ChargingStatus = c.Status.Value;
                }
            }
            if (cmd is CMDHSCloudIIWirelessDTSGetSidetoneStatus)
            {
                CMDHSCloudIIWirelessDTSGetSidetoneStatus c = (CMDHSCloudIIWirelessDTSGetSidetoneStatus)cmd;
                if (c.On.HasValue)
                {
                    SidetoneMuted = !c.On.Value;
                }
            }
            if (cmd is CMDHSCloudIIWirelessDTSGetMicMute)
            {
                CMDHSCloudIIWirelessDTSGetMicMute c = (CMDHSCloudIIWirelessDTSGetMicMute)cmd;
                if (c.Muted.HasValue)
                {
                    MicrophoneMuted = c.Muted.Value;
                }
            }
            if (cmd is CMDHSCloudIIWirelessDTSGetAutoShutdown)
            {
                CMDHSCloudIIWirelessDTSGetAutoShutdown c = (CMDHSCloudIIWirelessDTSGetAutoShutdown)cmd;
                if (c.Duration.HasValue)
                {
                    AutoPowerOff = c.Duration.Value;
                }
            }
            if (cmd is CMDHSCloudIIWirelessDTSGetVoicePromptStatus)
            {
                CMDHSCloudIIWirelessDTSGetVoicePromptStatus c = (CMDHSCloudIIWirelessDTSGetVoicePromptStatus)cmd;
                if (c.On.HasValue)
                {
                    VoicePrompt = c.On.Value;
                }
            }
            if (cmd is CMDHSCloudIIWirelessDTSGetAutoShutdown)
            {
                CMDHSCloudIIWirelessDTSGetAutoShutdown c = (CMDHSCloudIIWirelessDTSGetAutoShutdown)cmd;
                if (c.Duration.HasValue)
                {
                    AutoPowerOff = c.Duration.Value;
                }
            }
            if (cmd is CMDHSCloudIIWirelessDTSAPO)
            {
                CMDHSCloudIIWirelessDTSAPO cAPO = (CMDHSCloudIIWirelessDTSAPO)cmd;
                HandleAPOCommand(cAPO.Action, info);
            }
            if (cmd is HXCommandCollection<CMDHSCloudIIWirelessDTSBase>)
            {
                SelviTecCenter.Center.RefreshDevice(this);
            }
        }
        /// <summary>
        /// Queues six queries as one collection. Each child and the collection share
        /// OnCommandExecuted, so every result is applied as it arrives and the collection's own
        /// callback refreshes the device once.
        /// </summary>
        private void GetBasicInfo()
        {
            HXCommandCollection<CMDHSCloudIIWirelessDTSBase> cmds = new HXCommandCollection<CMDHSCloudIIWirelessDTSBase>();
            cmds.Handler = OnCommandExecuted;
            //Battery Level
            CMDHSCloudIIWirelessDTSGetBatteryInfo batLevel = new CMDHSCloudIIWirelessDTSGetBatteryInfo();
            batLevel.Handler = OnCommandExecuted;
            cmds.AddCommand(batLevel);

            //Charging Status
            CMDHSCloudIIWirelessDTSGetChargeStatus chargeStatus = new CMDHSCloudIIWirelessDTSGetChargeStatus();
            chargeStatus.Handler = OnCommandExecuted;
            cmds.AddCommand(chargeStatus);

            //Sidetone Status
            CMDHSCloudIIWirelessDTSGetSidetoneStatus sidetone = new CMDHSCloudIIWirelessDTSGetSidetoneStatus();
            sidetone.Handler = OnCommandExecuted;
            cmds.AddCommand(sidetone);

            // Mic Mute
            CMDHSCloudIIWirelessDTSGetMicMute mic = new CMDHSCloudIIWirelessDTSGetMicMute();
            mic.Handler = OnCommandExecuted;
            cmds.AddCommand(mic);

            // AutoPowerOff
            CMDHSCloudIIWirelessDTSGetAutoShutdown apo = new CMDHSCloudIIWirelessDTSGetAutoShutdown();
            apo.Handler = OnCommandExecuted;
            cmds.AddCommand(apo);

            //Voice Prompt
            CMDHSCloudIIWirelessDTSGetVoicePromptStatus vp = new CMDHSCloudIIWirelessDTSGetVoicePromptStatus();
            vp.Handler = OnCommandExecuted;
            cmds.AddCommand(vp);
            AddCommand(cmds);
        }
        /// <summary>
        /// Queues the APO initialize before the base opens the device, then resets state to
        /// disconnected and sleeping until InitDevice or a type 0x01 report says otherwise. Tunnel,
        /// ID and setup run only if the open succeeded.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            DeviceID = deviceId;
            AddCommand(new CMDHSCloudIIWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.Initialize });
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
            // Each Apply step reads the current preset itself, so calling them in this order only
            // sequences the queued commands.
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
            //no game eq support
            ApplyBasicSettings();

            // Uses the bands of the selected equalizer; with none selected, ApplyEQBands falls
            // back to a flat curve.
            EqualizerPreset eq = preset.Headset.Equalizers.FirstOrDefault(o => o.Selected);
            if (eq == null) ApplyEQBands(null);
            else ApplyEQBands(eq.Bands);
        }
        public override void ApplyGameEQ(KnownGames game)
        {
            base.ApplyGameEQ(game);
            //no Game Eq support
        }
        public override void ChangeEQStatus(bool enabled)
        {
            base.ChangeEQStatus(enabled);
            // The base records the flag, and the APO command applies it to the audio processing.
            AddCommand(new CMDHSCloudIIWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableEQ, Info = enabled });
        }
        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();
            Preset preset=null;
            // The preset is read under a lock on this object, and the local copy is used for the
            // rest of the method.
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null) return;
            // Surround is on for any DSP mode other than None, and both the property and the APO
            // are updated.
            bool surround = preset.Headset.DSPMode != HeadsetDSPMode.None;
            SurroundSound = surround;
            AddCommand(new CMDHSCloudIIWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableSurroundSound, Info = surround });
        }
        public override void ChangeAutoPowerOff(int autoPowerOff)
        {
            base.ChangeAutoPowerOff(autoPowerOff);
            CMDHSCloudIIWirelessDTSSetAutoShutdown cmd = new CMDHSCloudIIWirelessDTSSetAutoShutdown();
            // The cast keeps only the low byte, so 300 would be sent as 44.
            cmd.Duration = (byte)autoPowerOff;
            AddCommand(cmd);
        }
        public override void ApplySidetoneSettings()
        {
            base.ApplySidetoneSettings();
            Preset preset = GetSafePreset();
            if (preset == null) return;
            // A command is sent only when the preset differs from the current state. It carries
            // On, the inverse of the preset's muted flag.
            if (SidetoneMuted != preset.Headset.SidetoneMuted)
            {
                SidetoneMuted = preset.Headset.SidetoneMuted;
                CMDHSCloudIIWirelessDTSSetSidetoneStatus sideToneCommand = new CMDHSCloudIIWirelessDTSSetSidetoneStatus();
                sideToneCommand.On = !preset.Headset.SidetoneMuted;
                AddCommand(sideToneCommand);
            }
        }
        public override void ChangeVoicePrompt(bool enabled)
        {
            base.ChangeVoicePrompt(enabled);
            CMDHSCloudIIWirelessDTSSetVoicePromptStatus cmd = new CMDHSCloudIIWirelessDTSSetVoicePromptStatus();
            cmd.On = enabled;
            AddCommand(cmd);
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
            // Deinitialize is queued before the base stop runs.
            AddCommand(new CMDHSCloudIIWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.Deinitialize });
            base.PreStop();
        }
        public override void EnterPairMode()
        {
            base.EnterPairMode();
        }
        /// <summary>
        /// Runs on a thread-pool thread every 30 seconds. It polls only battery and charge, and
        /// nothing is queued while disconnected.
        /// </summary>
        private void TimerTicked(object state)
        {
            if (Connected)
            {
                //Battery Level
                CMDHSCloudIIWirelessDTSGetBatteryInfo batLevel = new CMDHSCloudIIWirelessDTSGetBatteryInfo();
                batLevel.Handler = OnCommandExecuted;
                AddCommand(batLevel);

                //Charging Status
                CMDHSCloudIIWirelessDTSGetChargeStatus chargeStatus = new CMDHSCloudIIWirelessDTSGetChargeStatus();
                chargeStatus.Handler = OnCommandExecuted;
                AddCommand(chargeStatus);
            }
        }
        public override void Start()
        {
            base.Start();
            // A due time of zero makes the first poll happen immediately.
            _timer = new Timer(new TimerCallback(TimerTicked), null, new TimeSpan(0), new TimeSpan(0, 0, 30));
        }
        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
            // The timer is disposed after the base stop.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
        /// <summary>
        /// With null or fewer than ten settings, a flat ten-band curve from 32 Hz to 16 kHz with
        /// zero gain is used. Gains are sent in hundredths at index BandID, so a gain of 3.5 on
        /// band 2 becomes bands[2] = 350.
        /// </summary>
        private void ApplyEQBands(List<EQSetting> settings)
        {
            if (settings == null || settings.Count<10)
            {
                settings = new List<EQSetting>();
                settings.Add(new EQSetting() { BandID = 0, Frequency = 32, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 1, Frequency = 64, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 2, Frequency = 125, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 3, Frequency = 250, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 4, Frequency = 500, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 5, Frequency = 1000, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 6, Frequency = 2000, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 7, Frequency = 4000, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 8, Frequency = 8000, Gain = 0 });
                settings.Add(new EQSetting() { BandID = 9, Frequency = 16000, Gain = 0 });
            }
            int[] bands = new int[settings.Count];
            foreach (EQSetting setting in settings)
            {
                // Any band ID of 10 or more abandons the whole update without sending a command.
                if (setting.BandID >= 10) return;
                bands[setting.BandID] = (int)(setting.Gain * 100);
            }
            AddCommand(new CMDHSCloudIIWirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.UpdateEQ, Info = bands });
        }
    }
}
