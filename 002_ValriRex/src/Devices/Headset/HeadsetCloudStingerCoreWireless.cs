/*
 * Drives a wireless headset through HID commands, with audio processing handled by an APO.
 * InitDevice runs the connectivity and battery reads directly. After Start, a two-second timer
 * queues the same reads with callbacks that update Sleeping, Battery and ChargingStatus. A change
 * away from a charging state is accepted only after repeated matching reads, tracked in
 * _lastChargingStatus and _chargingStatusCounter. Audio settings go straight to the APO as in the
 * wired variant, and each buffer is 64 bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices.Headset.Generic.Command;
using ValriRex.Model;
using ValriRex.Model.Headset;

namespace ValriRex.Devices.Headset
{
    public abstract class CMDHSCloudStingerCoreWirelessBase : HXCommandBase
    {
        public bool IsDongle(SelviTecDevice device)
        {
            // True only when the device's product ID is 0x170B.
            return device.ProductID == 0x170B;
        }
    }

    public class CMDHSCloudStingerCoreWirelessShowLighting : CMDHSCloudStingerCoreWirelessBase
    {
    }

    public class HeadsetCloudStingerCoreWireless : SelviTecHeadsetDevice<CMDHSCloudStingerCoreWirelessBase, CMDHSCloudStingerCoreWirelessShowLighting>
    {

        private Timer _timer;
        public HeadsetCloudStingerCoreWireless()
        {
            Model = SelviTecDeviceModel.Headset_StingerCoreWireless;
        }       
        
        /// <summary>
        /// Executes both reads directly instead of queueing them, so Sleeping and, when the read is
        /// available, the battery fields are set before this method returns.
        /// </summary>
        protected override void InitDevice()
        {
            base.InitDevice();
            CMDHSCloudStingerCoreWirelessCheckConnectivity cmd = new CMDHSCloudStingerCoreWirelessCheckConnectivity();
            cmd.Execute(this);
            Sleeping = !cmd.Connected;
            CMDHSCloudStingerCoreWirelessGetBattery gb = new CMDHSCloudStingerCoreWirelessGetBattery();
            gb.Execute(this);
            if(gb.Available)
            {
                ChargingStatus = gb.ChargingStatus;
                Battery = gb.Battery;
            }
        }
        /// <summary>
        /// The status that must repeat before it replaces a charging status, and how many matching
        /// repeats have been seen so far.
        /// </summary>
        private ChargingStatus _lastChargingStatus;
        private int _chargingStatusCounter;

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            _ = SendDiscordCertificateDeviceNotificationAsync();
            // Identification, setup and APO initialization happen only when the device is open and
            // not in upgrade mode.
            if (IsOpened && !UpgradeMode)
            {
                UpdateID();
                Connected = true;
                SetupDevice();
                InitAPOAsync();
            }
        }

        public override async Task<bool> InitAPOAsync()
        {
            if (string.IsNullOrEmpty(APODeviceId))
                APODeviceId = HXAudio.Instance.APOInitAsync(this);
            return !string.IsNullOrEmpty(APODeviceId);
        }
        /// <summary>
        /// The same sequence as the wired variant's default profile with different EQ values, and
        /// band 0 uses filter type 1. EQ is turned off and then on before the reverb values are
        /// sent.
        /// </summary>
        private async void SetDefaultSettingsAsync()
        {
            AudioFunctions.APOSetProcessingMode(4, APODeviceId, 1);
            AudioFunctions.APOEnableVirtualSurround(true, APODeviceId, 1);
            AudioFunctions.APOEnableEnvReverb(false, APODeviceId, 1);
            AudioFunctions.APOEnableEQ(false, APODeviceId, 1);
            AudioFunctions.APOEnableEQ(true, APODeviceId, 1);
            AudioFunctions.APOSetEnvReverbVolume(-12, APODeviceId, 1);
            AudioFunctions.APOSetEnvReverbSize(0.01f, APODeviceId, 1);

            AudioFunctions.APOSetSpeakerAngle(new int[] { 330, 30, 0, -1, 210, 150, 270, 90 }, APODeviceId, 1);
            AudioFunctions.APOSetSpeakerGain(new float[] { -12, -12, -12, 0, -12, -12, -12, -12 }, APODeviceId, 1);
            List<EQSetting> eqSettings = new List<EQSetting>();
            // Q values work out to 0.3, 2.0, 1.0, 3.0, 3.0, 5.0, 1.0, 3.5, 2.0 and 0.7.
            eqSettings.Add(new EQSetting { BandID = 0, FilterType = 1, Frequency = 50, QFactor = new decimal(3, 0, 0, false, 1), Gain = 4f });
            eqSettings.Add(new EQSetting { BandID = 1, FilterType = 0, Frequency = 100, QFactor = new decimal(20, 0, 0, false, 1), Gain = 5f });
            eqSettings.Add(new EQSetting { BandID = 2, FilterType = 0, Frequency = 300, QFactor = new decimal(10, 0, 0, false, 1), Gain = 4f });
            eqSettings.Add(new EQSetting { BandID = 3, FilterType = 0, Frequency = 700, QFactor = new decimal(30, 0, 0, false, 1), Gain = 4f });
            eqSettings.Add(new EQSetting { BandID = 4, FilterType = 0, Frequency = 800, QFactor = new decimal(30, 0, 0, false, 1), Gain = 5f });
            eqSettings.Add(new EQSetting { BandID = 5, FilterType = 0, Frequency = 1000, QFactor = new decimal(50, 0, 0, false, 1), Gain = 3f });
            eqSettings.Add(new EQSetting { BandID = 6, FilterType = 0, Frequency = 4000, QFactor = new decimal(10, 0, 0, false, 1), Gain = 1f });
            eqSettings.Add(new EQSetting { BandID = 7, FilterType = 0, Frequency = 6000, QFactor = new decimal(35, 0, 0, false, 1), Gain = 2f });
            eqSettings.Add(new EQSetting { BandID = 8, FilterType = 0, Frequency = 8000, QFactor = new decimal(20, 0, 0, false, 1), Gain = 5f });
            eqSettings.Add(new EQSetting { BandID = 9, FilterType = 2, Frequency = 16000, QFactor = new decimal(7, 0, 0, false, 1), Gain = 5f });
            ApplyEQSettings(eqSettings);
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
            SetDefaultSettingsAsync();
        }

        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();
            Preset pr = null;
            lock (this)
            {
                pr = Preset;
            }
            if (pr == null)
                return;
            // Any nonzero DSPMode counts as surround. OnDSPModeChanged fires only on a change, but
            // the APO calls below run on every call.
            bool sc = pr.Headset.DSPMode == 0 ? false : true;
            if (sc != SurroundSound)
            {
                SurroundSound = sc;
                OnDSPModeChanged(sc);
            }

            AudioFunctions.APOSetDSP(sc, APODeviceId, 1);
            AudioFunctions.APOEnableVirtualSurround(true, APODeviceId, 1);
            AudioFunctions.APOEnableEnvReverb(false, APODeviceId, 1);
            AudioFunctions.APOEnableEQ(sc, APODeviceId, 1);
        }
        public override byte[] GetFeatureReport()
        {
            try
            {
                // Reads feature report 0xFF. A missing Device or any exception yields null.
                return Device?.GetFeatureReport(0xFF);
            }
            catch (Exception ex)
            {
            }
                
            
            return null;
        }
        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }
        public override void ApplyGameEQ(KnownGames game)
        {
            base.ApplyGameEQ(game);
        }
        public override void ApplyEQSettings(List<EQSetting> settings)
        {
            AudioFunctions.APOSetEQBand(settings, APODeviceId, 1);
        }
        public override void Start()
        {
            base.Start();
            // The first tick runs immediately, then one tick every two seconds until Stop disposes
            // the timer.
            _timer = new Timer(TimerTicked, null, TimeSpan.Zero, new TimeSpan(0, 0, 2));
        }

        public override byte[] CreateBuffer()
        {
            //The HS Wireless stinger core will send back 64bytes report.
            //64 bytes buffers will cause error if we send back incomplete report 32/40
            //we should not not use the default crate buffer function
            return new byte[64];
        }
        /// <summary>
        /// Callback for a queued connectivity check. The info argument carries the connected flag,
        /// and Sleeping is set to its inverse.
        /// </summary>
        private void CheckConnectivity(HXCommandBase cmd, object info)
        {
            var connected = (bool)info;
            Sleeping = !connected;
        }

        private void CheckBatteryInfo(HXCommandBase cmd, object info)
        {
            var cmdInfo = (CMDHSCloudStingerCoreWirelessGetBattery)cmd;
            if(cmdInfo.Available)
            {
                // While Battery is still 0, the first nonzero reading is taken as it is, together
                // with its charging status, and the counter is reset.
                if(Battery==0 && cmdInfo.Battery!=0)
                {
                    ChargingStatus = cmdInfo.ChargingStatus;
                    Battery = cmdInfo.Battery;
                    _chargingStatusCounter = 0;
                    return;
                }
                // In WireCharging or FullCharged, a different status must keep repeating before it
                // is accepted. For example, reading NoCharging while WireCharging: the first read
                // records it and resets the counter to 0, and the next three raise the counter to
                // 1, 2 and 3. Only at 3 does the status switch. Until then Battery is not updated,
                // and a different status in between restarts the count.
                if(ChargingStatus == ChargingStatus.WireCharging || ChargingStatus == ChargingStatus.FullCharged)
                {//if in charging stuff change require repeated updates
                    if(cmdInfo.ChargingStatus!=ChargingStatus)
                    {
                        if(cmdInfo.ChargingStatus == _lastChargingStatus)
                        {
                            _chargingStatusCounter++;
                            if(_chargingStatusCounter>2)
                            {
                                ChargingStatus = cmdInfo.ChargingStatus;
                                if (cmdInfo.Battery != Battery)
                                    Battery = cmdInfo.Battery;
                            }
                        }
                        else
                        {
                            _lastChargingStatus = cmdInfo.ChargingStatus;
                            _chargingStatusCounter = 0;
                        }
                        
                    }
                    else
                        Battery = cmdInfo.Battery;
                        
                }
                else if(cmdInfo.ChargingStatus!= ChargingStatus) //if no charging
                {
                    // Outside the charging states, a new status is accepted at once and becomes
                    // the tracked status with its counter reset.
                    _lastChargingStatus = cmdInfo.ChargingStatus;
                    _chargingStatusCounter = 0;
                    ChargingStatus = _lastChargingStatus;
                    if(cmdInfo.Battery!=Battery)
                        Battery = cmdInfo.Battery;
                }else
                    Battery = cmdInfo.Battery;

            }            
        }
        private void TimerTicked(object state)
        {
            // Connectivity is checked on every tick while connected, and the battery only when the
            // headset is not marked as sleeping.
            if(Connected)
            {//check dongle is connected to headset
                var cmdHSCheck = new CMDHSCloudStingerCoreWirelessCheckConnectivity();
                cmdHSCheck.Handler = CheckConnectivity;
                AddCommand(cmdHSCheck);
                if(!Sleeping)
                {//if not sleeping, check battery status
                    var cmd = new CMDHSCloudStingerCoreWirelessGetBattery();
                    cmd.Handler = CheckBatteryInfo;
                    AddCommand(cmd);
                }
            }
        }

        public override void PreStop()
        {
            DisableDSPAsync();
            base.PreStop();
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
        private async void DisableDSPAsync()
        {
            // Virtual surround is left enabled and the DSP turned off, and this happens before the
            // base stop runs.
            AudioFunctions.APOEnableVirtualSurround(true, APODeviceId, 1);
            AudioFunctions.APOSetDSP(false, APODeviceId, 1);
        }
    }
}
