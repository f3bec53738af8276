/*
 * Drives a wireless headset over HID. Status reads are queued at setup, and unsolicited input
 * reports update the connection, sleep, battery, charging, sidetone and auto-off state. Settings
 * changes go out as queued commands. Audio processing (initialize, EQ, surround, teardown) is sent
 * as a separate APO command whose completion comes back through OnCommandExecuted into
 * HandleAPOCommand. OpenDevice subscribes to input reports and calls SetupDevice only when the
 * device is open, not in upgrade mode, and has no newer built-in firmware. Start begins a
 * one-second timer, Stop disposes it, and PreStop queues APO deinitialization before the base
 * stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using ValriRex.Devices.Headset.DTS;
using ValriRex.Model.Headset;
using ValriRex.Devices.Headset.Generic.Command;
using ValriRex.Model;
using ValriRex.Common;
using ValriRex.Devices.Headset.CloudStinger2Wireless;
using Microsoft.Win32;
using ValriRex.Common.Devices;

namespace ValriRex.Devices.Headset
{
    public class HeadsetCloudStinger2Wireless : HeadsetDTSHeadset<CMDHSCloudStinger2WirelessBase, CMDHSCloudStinger2WirelessShowLighting>
    #region members and properties
    {
        private const int PROP_AUTO_SHUT_OFF = 100;
        /// <summary>
        /// Key in ExtraProperties that backs SidetoneMuted. It is also the only key that
        /// ApplyExtraProperty turns into a device command.
        /// </summary>
        private const int PROP_SIDETONE_MUTED = 101;
        private const int PROP_SIDETONE_VALUE = 102;

        private System.Threading.Timer _timer;

        /// <summary>
        /// The value lives in ExtraProperties rather than in a field. A value written by
        /// ApplyExtraProperty and one written from an input report are therefore the same entry,
        /// which this getter reads back.
        /// </summary>
        override public bool SidetoneMuted
        {
            get { return ExtraPropertyUtils.Boolean(ExtraProperties[PROP_SIDETONE_MUTED]); }
            set { ExtraProperties[PROP_SIDETONE_MUTED] = ExtraPropertyUtils.ExtraPropertyValue(value); }
        }
        #endregion
        #region constructor
        public HeadsetCloudStinger2Wireless() : base()
        {
            Model = SelviTecDeviceModel.Headset_CloudStinger2Wireless;
            // Gives the sidetone entry an initial unmuted value before any sidetone report has
            // been received.
            SidetoneMuted = false;
        }

        /// <summary>
        /// Ready means only that the HID handle is open. OpenDevice checks this before it attaches
        /// the report handler.
        /// </summary>
        protected override bool DeviceIsReady => IsOpened;
        #endregion
        #region InitDevice
        /// <summary>
        /// Queues reads for connection, battery, charge, sidetone state and volume, and
        /// auto-shutdown ahead of the base initialization. The report handler re-runs this method
        /// whenever the headset goes from disconnected to connected.
        /// </summary>
        protected override void InitDevice()
        {
            AddCommand(new CMDHSCloudStinger2WirelessGetStatus());
            AddCommand(new CMDHSCloudStinger2WirelessGetBatteryLevel());
            AddCommand(new CMDHSCloudStinger2WirelessGetChargeStatus());
            AddCommand(new CMDHSCloudStinger2WirelessGetSidetoneStatus());
            AddCommand(new CMDHSCloudStinger2WirelessGetSidetoneVolume());
            AddCommand(new CMDHSCloudStinger2WirelessGetAutoShutdownTime());
            base.InitDevice();
        }
        #endregion
        #region OpenDevice
        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            UpdateID();
            // Starts disconnected and asleep. Connected is raised below only on full setup, and a
            // later connection report sets both flags.
            Connected = false;
            Sleeping = true;
            
            // APO initialization is queued before the IsOpened check, so it is requested even when
            // the handle failed to open. Its result returns through OnCommandExecuted.
            AddCommand(new CMDHSCloudStinger2WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.Initialize });
            // Fire-and-forget; the returned task is discarded and never awaited.
            _ = SendDiscordCertificateDeviceNotificationAsync();
            if (!IsOpened)
                return;
            // In upgrade mode, or when newer built-in firmware exists, Connected stays false and
            // no report handler is attached.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
            {
                Connected = true;
                Device.InputReportReceived += Device_InputReportReceived;
                SetupDevice();
            }
        }
        #endregion
        #region InputReportReceived
        /// <summary>
        /// The log line reads bytes 0 to 7, so a report must hold at least eight bytes. Only
        /// reports that start 06 FF BB are handled, and byte 3 selects which field the report
        /// carries.
        /// </summary>
        private void Device_InputReportReceived(HidDevice device, byte[] buffer)
        {
            Logger.WriteLine($"{buffer[0]:X2} {buffer[1]:X2} {buffer[2]:X2} {buffer[3]:X2} {buffer[4]:X2} {buffer[5]:X2} {buffer[6]:X2} {buffer[7]:X2} ");
            if (buffer[0] != 0x06 || buffer[1] != 0xFF || buffer[2] != 0xBB)
                return;
            if (buffer[3] == 0x01)
            {
                // A byte 4 of 0x01 or 0x04 means connected. For example, 06 FF BB 01 04 counts as
                // connected and 06 FF BB 01 02 as disconnected.
                bool wasConnected = buffer[4] == 0x01 || buffer[4] == 0x04;
                if(wasConnected != Connected)
                {
                    // On a change to connected, the status reads are queued again through
                    // InitDevice before Connected is set.
                    if (wasConnected)
                        InitDevice();
                    Connected = wasConnected;
                }
                // Keeps Sleeping as the inverse of the reported connection and writes it only when
                // it would change.
                if (Sleeping == wasConnected)
                    Sleeping = !wasConnected;
            }
            if(buffer[3]==0x02)
            {
                // The battery level is taken from byte 7, not from byte 4 like the other fields.
                Battery = buffer[7];
            }
            if(buffer[3]==0x03)
            {
                // Any byte 4 value not listed, including 0x00, maps to NoCharging.
                switch(buffer[4])
                {
                    case 0x01: ChargingStatus = ChargingStatus.WireCharging; break;
                    case 0x02: ChargingStatus = ChargingStatus.FullCharged; break;
                    case 0x03: ChargingStatus = ChargingStatus.ChargeError; break;
                    default: ChargingStatus = ChargingStatus.NoCharging; break;
                }
            }
            if (buffer[3] == 0x06)
            {
                // A byte 4 of 0x00 means sidetone off, so muted; any other value means on.
                // Listeners are notified only when the state changes.
                bool muted = buffer[4] == 0x00;
                if(muted != SidetoneMuted)
                {
                    SidetoneMuted = muted;
                    SelviTecCenter.Center.OnDeviceUpdated(this);
                }
            }
            if (buffer[3] == 0x07)
            {
                // Byte 4 is stored as the auto-off value unchanged, and listeners are notified
                // only when it differs from the current value.
                if(AutoPowerOff != buffer[4])
                {
                    AutoPowerOff = buffer[4];
                    SelviTecCenter.Center.OnDeviceUpdated(this);
                }
            }
        }
        #endregion        
        #region OnCommandExecuted
        /// <summary>
        /// Completion callback passed to every APO command. Callbacks for other command types are
        /// ignored.
        /// </summary>
        private void OnCommandExecuted(HXCommandBase cmd, object info)
        {
            if (cmd is CMDHSCloudStinger2WirelessDTSAPO)
            {
                var cmdApo = cmd as CMDHSCloudStinger2WirelessDTSAPO;
                HandleAPOCommand(cmdApo.Action, info);
            }
        }
        #endregion
        #region ApplyExtendProperty
        public override bool ApplyExtraProperty(int key, long value)
        {
            bool result = base.ApplyExtraProperty(key, value);
            // A sidetone command is sent only when the base apply succeeded for the sidetone-mute
            // key. Its On flag is the inverse of the muted value that was just stored.
            if(result && key == PROP_SIDETONE_MUTED)
            {
                var cmd = new CMDHSCloudStinger2WirelessSetSidetoneStatus();
                cmd.On = !SidetoneMuted;
                AddCommand(cmd);
            }
            return result;
        }
        #endregion
        #region ApplyBasicSettings and ApplyPreset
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
            // The first equalizer marked Selected is used. When none is selected,
            // ApplyEQBands(null) falls back to a flat ten-band curve.
            var equalizer = preset.Headset.Equalizers.FirstOrDefault(o => o.Selected == true);
            if (equalizer == null)
            {
                ApplyEQBands(null);
                return;
            }
            ApplyEQBands(equalizer.Bands);
        }
        #endregion
        #region ApplyGameEQ

        public override void ApplyGameEQ(KnownGames game)
        {
            base.ApplyGameEQ(game);
        }
        #endregion
        #region ChangeEQStatus
        public override void ChangeEQStatus(bool enabled)
        {
            base.ChangeEQStatus(enabled);
            AddCommand(new CMDHSCloudStinger2WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableEQ, Info = enabled });
        }
        #endregion
        #region ChangeAutoShutdownTime
        public override void ChangeAutoPowerOff(int autoPowerOff)
        {
            base.ChangeAutoPowerOff(autoPowerOff);
            var cmd = new CMDHSCloudStinger2WirelessSetAutoShutdownTime();
            // The cast keeps only the low byte, so for example 300 is sent as 44.
            cmd.AutoOffTiming = (byte)autoPowerOff;
            AddCommand(cmd);
        }
        #endregion
        #region ApplySurroundSettings
        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();
            Preset pr = null;
            // Preset is read under the lock and then used outside it.
            lock (this)
            {
                pr = Preset;
            }
            if (pr == null)
                return;
            // Any nonzero DSPMode turns surround on. SurroundSound is set and the APO command is
            // sent on every call, even when nothing changed.
            bool sc = pr.Headset.DSPMode == 0 ? false : true;
            SurroundSound = sc;
            AddCommand(new CMDHSCloudStinger2WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.EnableSurroundSound, Info = sc });
        }
        #endregion
        #region ApplyEQSettings
        public override void ApplyEQSettings(List<EQSetting> settings)
        {
            // Goes through ApplyEQBands, so a list with fewer than ten bands is replaced by the
            // flat default.
            ApplyEQBands(settings);
        }
        #endregion
        #region ChangeSpatialStatus

        public override void ChangeSpatialStatus(bool enabled)
        {
            base.ChangeSpatialStatus(enabled);
            SetSpatialEnabled(enabled);
        }
        #endregion
        #region DTS Timer ticked
        private void TimerTicked(object state)
        {
            var connected = Connected;
        }
        #endregion
        #region PreStop
        public override void PreStop()
        {
            AddCommand(new CMDHSCloudStinger2WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.Deinitialize });
            base.PreStop();
        }
        #endregion
        #region Start and Stop

        public override void Start()
        {
            base.Start();
            // The first tick runs immediately, then one tick per second until Stop disposes the
            // timer.
            _timer = new Timer(TimerTicked, null, TimeSpan.Zero, new TimeSpan(0, 0, 1));
        }

        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
            // The null check lets Stop run when Start never created a timer, or when the timer is
            // already disposed.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
        #endregion
        #region ApplyEQBands
        /// <summary>
        /// Converts each gain to an integer in hundredths, stores it by BandID, and queues all of
        /// them as one UpdateEQ command. A null list or one with fewer than ten entries becomes ten
        /// flat bands from 32 Hz to 16 kHz. Any BandID of 10 or more aborts without sending. For
        /// example, gain 3.5 on band 2 gives bands[2] = 350, and -1.257 gives -125 because the cast
        /// truncates toward zero. Band slots that are not listed stay 0.
        /// </summary>
        private void ApplyEQBands(List<EQSetting> settings)
        {
            if (settings == null || settings.Count < 10)
            {
                settings = new List<EQSetting>();
                settings.Add(new EQSetting { BandID = 0, Frequency = 32, Gain = 0 });
                settings.Add(new EQSetting { BandID = 1, Frequency = 64, Gain = 0 });
                settings.Add(new EQSetting { BandID = 2, Frequency = 125, Gain = 0 });
                settings.Add(new EQSetting { BandID = 3, Frequency = 250, Gain = 0 });
                settings.Add(new EQSetting { BandID = 4, Frequency = 500, Gain = 0 });

                settings.Add(new EQSetting { BandID = 5, Frequency = 1000, Gain = 0 });
                settings.Add(new EQSetting { BandID = 6, Frequency = 2000, Gain = 0 });
                settings.Add(new EQSetting { BandID = 7, Frequency = 4000, Gain = 0 });
                settings.Add(new EQSetting { BandID = 8, Frequency = 8000, Gain = 0 });
                settings.Add(new EQSetting { BandID = 9, Frequency = 16000, Gain = 0 });
            }
            int[] bands = new int[settings.Count];
            foreach (var setting in settings)
            {
                if (setting.BandID >= 10)
                    return;
                bands[setting.BandID] = (int)(setting.Gain * 100);
            }
            AddCommand(new CMDHSCloudStinger2WirelessDTSAPO(OnCommandExecuted) { Action = DTSAPOCommand.UpdateEQ, Info = bands });
        }
        #endregion

        public override List<string> CheckDrivers()
        {
            List<DriverInfo> driverInfos = new List<DriverInfo>();
            string appPath = Utils.InstalledLocation;
            // Both .inf files are resolved under the install folder, and the base CheckDrivers
            // reports on them.
            AddDriverInfo(driverInfos, Path.Combine(appPath, "Assets\\Native\\AudioDTS\\dtshpxv2_selvitec_ext.inf"));
            AddDriverInfo(driverInfos, Path.Combine(appPath, "Assets\\Native\\AudioDTS\\dtsapo4xhpxv2x64.inf"));


            return CheckDrivers(driverInfos);
        }
    }
}
