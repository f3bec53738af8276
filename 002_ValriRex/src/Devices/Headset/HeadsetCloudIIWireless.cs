/*
 * Drives the wireless headset in two directions. Preset and setting changes become command objects
 * queued through AddCommand, and incoming input reports update connection, pairing, battery,
 * charging, mute, sidetone, surround, game/chat balance and firmware-update state. InitDevice runs
 * the state query synchronously and copies its results into the device flags. While Connected, a
 * two-second timer started in Start queues battery and charge queries. A connect report queues a
 * state query and runs ConnectDevice on a separate task, which queues further queries and
 * reapplies settings and the preset.
 */
using ValriRex.Common;
using ValriRex.Model;
using ValriRex.Model.Headset;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ValriRex.Devices.Headset
{
    public class HeadsetCloudIIWireless : SelviTecHeadsetDevice<CMDHSCloudIIWirelessBase, CMDHSCloudIIWirelessShowLighting>
    {
        /// <summary>
        /// Created in Start and disposed and cleared in Stop; it fires TimerTicked immediately and
        /// then every two seconds.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Set for the length of ConnectDevice so that an overlapping call returns early. It is
        /// cleared after the try/catch even when an exception was swallowed.
        /// </summary>
        private bool initializing;
        private bool sleeped;
        /// <summary>
        /// Byte 2 of the last 0x0A report; its bit 0x02 is read as the surround state.
        /// </summary>
        private byte dspStatus;

        /// <summary>
        /// Each call returns a new zero-filled 62-byte array, so any byte a command does not set is
        /// sent as zero.
        /// </summary>
        public override byte[] CreateBuffer()
        {
            return new byte[62];
        }

        /// <summary>
        /// Reads report ID 6 from the underlying Device. It returns null when Device is null or
        /// when the read throws, since every exception is swallowed.
        /// </summary>
        public override byte[] GetInputReport()
        {
            if (Device != null)
            {
                try
                {
                    return Device.GetInputReport(6);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Reads as true whenever the base is in upgrade mode or ProductNeedUpdate is set, and the
        /// firmware-version report handler sets ProductNeedUpdate.
        /// </summary>
        public override bool UpgradeMode
        {
            protected set
            {
                base.UpgradeMode = value;
            }
            get
            {
                return base.UpgradeMode || ProductNeedUpdate;
            }
        }

        public HeadsetCloudIIWireless() :
            base()
        {
            Model = SelviTecDeviceModel.Headset_CloudIIWireless;
            Engine.DeviceModel = Model;
            LowBatteryThreshold = 15;
            CapKeyAssignments = true;
            // Builds the three minimum firmware versions (main, RF host, RF client) into a single
            // '|'-separated string, whose middle field the firmware report handler may later
            // replace.
            RequiredVersions = string.Format("{0}|{1}|{2}",
                SelviTecCenter.Center.GetMinimunMainFirmwareVersion((uint)ProductModel.Headset_CloudIIWireless),
                SelviTecCenter.Center.GetMinimunRFHostFirmwareVersion((uint)ProductModel.Headset_CloudIIWireless),
                SelviTecCenter.Center.GetMinimunRFClientFirmwareVersion((uint)ProductModel.Headset_CloudIIWireless));
        }

        /// <summary>
        /// After the base open, the headset is marked disconnected and sleeping. The notification
        /// tunnel, ID update and setup run only if the open succeeded. Connected becomes true only
        /// later, from a connect report or ConnectDevice.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            SendDiscordCertificateDeviceNotificationAsync(null);
            Connected = false;
            Sleeping = true;

            if (IsOpened)
            {
                OpenNotificationTunnel();
                UpdateID();
                SetupDevice();
            }
        }

        /// <summary>
        /// Queues a sidetone command only when the current SidetoneMuted differs from the preset.
        /// Enabled is the inverse of the muted flag stored in the preset. Without a preset, only
        /// the base work runs.
        /// </summary>
        public override void ApplySidetoneSettings()
        {
            base.ApplySidetoneSettings();

            Preset preset = GetSafePreset();
            if (preset == null)
                return;

            if (SidetoneMuted != preset.Headset.SidetoneMuted)
            {
                CMDHSCloudIIWirelessSetSidetone cmd = new CMDHSCloudIIWirelessSetSidetone();
                cmd.Enabled = !preset.Headset.SidetoneMuted;
                AddCommand(cmd);
            }
        }

        /// <summary>
        /// Whenever a preset exists, a DSP command is queued without comparing to the current
        /// state; Enabled is false only for HeadsetDSPMode.None.
        /// </summary>
        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();

            Preset preset = GetSafePreset();
            if (preset == null)
                return;

            CMDHSCloudIIWirelessSetDSPMode cmd = new CMDHSCloudIIWirelessSetDSPMode();
            cmd.Mode = (byte)preset.Headset.DSPMode;
            cmd.Enabled = preset.Headset.DSPMode != HeadsetDSPMode.None;
            AddCommand(cmd);
        }

        /// <summary>
        /// The cast to byte wraps in C#'s default unchecked context, so 300 is sent as 44 and -1 as
        /// 255.
        /// </summary>
        public override void ChangeAutoPowerOff(int autoPowerOff)
        {
            base.ChangeAutoPowerOff(autoPowerOff);

            CMDHSCloudIIWirelessSetAutoPowerOff cmd = new CMDHSCloudIIWirelessSetAutoPowerOff();
            cmd.AutoPowerOff = (byte)autoPowerOff;
            AddCommand(cmd);
        }

        public override void ApplyGameEQ(Common.KnownGames game)
        {
            // Do not apply game equalizer
        }

        protected override void EnableEQAutoOptimize()
        {
            // Do not support auto optimized equilizer
        }

        /// <summary>
        /// All settings go into one TuneEQ command. An empty list queues a command that does
        /// nothing, and a null list makes AddRange throw ArgumentNullException.
        /// </summary>
        public override void ApplyEQSettings(System.Collections.Generic.List<EQSetting> settings)
        {
            base.ApplyEQSettings(settings);

            CMDHSCloudIIWirelessTuneEQ cmd = new CMDHSCloudIIWirelessTuneEQ();
            cmd.EQs.AddRange(settings);
            AddCommand(cmd);
        }

        /// <summary>
        /// The current preset is read before the base call, and the two presets are compared by
        /// reference.
        /// </summary>
        public override void ApplyPresetAndEffects(Preset preset)
        {
            Preset oldpreset = GetSafePreset();
            base.ApplyPresetAndEffects(preset);

            // && binds tighter than ||, so this is (Connected && preset changed && preset not
            // null) || sleeped. A true sleeped forces the reapply whatever the connection state,
            // and it is cleared afterwards in every case.
            if (Connected && oldpreset != preset && preset != null || sleeped)
            {
                // Surround is reapplied when "the preset wants some DSP mode" disagrees with the
                // current SurroundSound flag.
                if ((preset?.Headset.DSPMode != HeadsetDSPMode.None) != SurroundSound)
                {
                    ApplySurroundSettings();
                }
                if (preset.Headset.SidetoneMuted != SidetoneMuted)
                {
                    ApplySidetoneSettings();
                }
            }

            sleeped = false;
        }

        /// <summary>
        /// Byte 0 selects the report kind. 0x0A carries DSP status and game/chat levels. 0x0B
        /// carries replies whose kind is given by byte 3 when byte 2 is 0xBB.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);

            // battery and charging reports arrive periodically, so skip logging them
            if (buffer[2] != 0xBB || (buffer[3] != 0x02 && buffer[3] != 0x03))
            {
                Trace.WriteLine(string.Format("Cloud II Wireless: {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2} {8:X2}", buffer[0], buffer[1], buffer[2], buffer[3], buffer[4], buffer[5], buffer[6], buffer[7], buffer[8]));
            }

            Preset preset = GetSafePreset();

            if (buffer[0] == 0x0A)
            {
                // sideToneStatus holds bit 0x02 of this byte, and it is compared with
                // SurroundSound and drives the DSP mode.
                dspStatus = buffer[2];

                bool sideToneStatus = (dspStatus & 0x02) == 0x02;
                if (SurroundSound != sideToneStatus)
                {
                    if (preset != null)
                    {
                        // A change made on the headset is written back into the preset as
                        // Synaptics71 or None, and the preset is marked Updated.
                        preset.Headset.DSPMode = sideToneStatus ? HeadsetDSPMode.Synaptics71 : HeadsetDSPMode.None;
                        preset.Updated = true;
                    }
                    OnDSPModeChanged(sideToneStatus);
                }

                // Game and chat levels are Q8.8 values at offsets 6 and 10, and each becomes a
                // step from -8 to 0 through Db2Level. For example, game -2.5 dB gives -1 and chat
                // -12 dB gives -4, so the balance is -1 - (-4) = 3. The balance range is -8 to 8.
                var game = Utils.Bytes2Q8_8Float(buffer, 6);
                var chat = Utils.Bytes2Q8_8Float(buffer, 10);
                game = Db2Level(game);
                chat = Db2Level(chat);
                game -= chat;
                var balance = (int)game;
                if (balance != GameChatBalance)
                {
                    OnGameChatBalanceChanged(balance);
                }
            }
            if (buffer[0] == 0x0B)
            {
                // connect
                if (buffer[2] == 0xBB && buffer[3] == 0x01)
                {
                    // State 0x01 or 0x04 counts as connected. State 0x02 sets Pairing and counts
                    // as not connected.
                    var connected = buffer[4] == 0x01 || buffer[4] == 0x04;
                    if (buffer[4] == 0x02)
                    {
                        Pairing = true;
                    }
                    // Work happens only when the state changes, so repeated connect reports do not
                    // rerun ConnectDevice. Running ConnectDevice on a task lets this handler
                    // return without waiting for it.
                    if (connected != Connected)
                    {
                        Connected = connected;
                        Sleeping = !Connected;

                        if (Connected)
                        {
                            CMDHSCloudIIWirelessGetDeviceState cmd = new CMDHSCloudIIWirelessGetDeviceState();
                            AddCommand(cmd);
                            Task.Factory.StartNew(() =>
                            {
                                ConnectDevice();
                            });
                        }
                    }
                }
                // battery level
                if (buffer[2] == 0xBB && buffer[3] == 0x02)
                {
                    Battery = buffer[7];
                    CheckBatteryNotification();
                }
                // charging status
                if (buffer[2] == 0xBB && buffer[3] == 0x03)
                {
                    // Any byte 4 value outside 0x00 to 0x03 leaves the status at NoCharging.
                    ChargingStatus status = ChargingStatus.NoCharging;
                    if (buffer[4] == 0x00)
                        status = ChargingStatus.NoCharging;
                    if (buffer[4] == 0x01)
                        status = ChargingStatus.WireCharging;
                    if (buffer[4] == 0x02)
                        status = ChargingStatus.FullCharged;
                    if (buffer[4] == 0x03)
                        status = ChargingStatus.ChargeError;
                    this.ChargingStatus = status;
                }
                // mic muted
                if (buffer[2] == 0xBB && buffer[3] == 0x08)
                {
                    bool muted = buffer[4] == 0x01;
                    OnAudioDeviceMuted(AudioDeviceType.Microphone, muted, true);
                }
                // firmware version
                if (buffer[2] == 0xBB && buffer[3] == 0x11)
                {
                    // The four bytes at offsets 4 to 7 become major, minor, build and revision.
                    Version version = new Version(buffer[4], buffer[5], buffer[6], buffer[7]);

                    // check if update is available
                    Version target = SelviTecCenter.Center.GetMinimunRFHostFirmwareVersion((uint)ProductModel.Headset_CloudIIWireless);
                    ProductNeedUpdate = version.CompareTo(target) < 0;

                    if (!ProductNeedUpdate)
                    {
                        var vers = RequiredVersions.Split(new char[] { '|' });
                        RequiredVersions = vers[0] + "|0.0.0.0|" + vers[2];
                    }

                    // The update notification needs UpgradeMode, which includes ProductNeedUpdate,
                    // plus both notification settings.
                    if (UpgradeMode && Settings.Instance.ShowNotifications && Settings.Instance.NotifyFirmwareUpdateAvailable)
                    {
                        NotifyFirmwareUpdate();
                    }
                }
                // sidetone
                if (buffer[2] == 0xBB && buffer[3] == 0x19)
                {
                    // Any value other than 0x01 is reported as sidetone disabled, that is, muted.
                    bool disabled = buffer[4] != 0x01;
                    OnAudioDeviceMuted(AudioDeviceType.Sidetone, disabled, true);
                }
                // Auto power off
                if (buffer[2] == 0xBB && buffer[3] == 0x1A)
                {
                    AutoPowerOff = buffer[4];
                }
            }
        }

        /// <summary>
        /// Maps a dB value to a step from -8 to 0 using strict less-than thresholds. Exactly -1.0
        /// gives 0, exactly -40.0 gives -7, and -40.5 gives -8. NaN fails every comparison and
        /// gives 0.
        /// </summary>
        private float Db2Level(float db)
        {
            if (db < -40.0)
            {
                return -8f;
            }
            if (db < -30.0)
            {
                return -7f;
            }
            if (db < -20.0)
            {
                return -6f;
            }
            if (db < -14.0)
            {
                return -5f;
            }
            if (db < -10.0)
            {
                return -4f;
            }
            if (db < -6.0)
            {
                return -3f;
            }
            if (db < -3.0)
            {
                return -2f;
            }
            if (db < -1.0)
            {
                return -1f;
            }
            return 0f;
        }

        /// <summary>
        /// Reads and discards one input report, then runs the state query synchronously twice and
        /// uses only the second run's results. SidetoneMuted is the inverse of the reported
        /// Sidetone bit.
        /// </summary>
        protected override void InitDevice()
        {
            base.InitDevice();
            GetInputReport();

            // Get Status
            CMDHSCloudIIWirelessGetDeviceState cmd = new CMDHSCloudIIWirelessGetDeviceState();
            cmd.Execute(this);
            cmd = new CMDHSCloudIIWirelessGetDeviceState();
            cmd.Execute(this);
            SidetoneMuted = !cmd.Sidetone;
            MicrophoneMuted = cmd.MicMute;
            SurroundSound = cmd.SurroundSound;
        }

        /// <summary>
        /// Queues the battery, charge and auto power off queries, applies the basic settings,
        /// raises the sleeping-status change, then reapplies the current preset if one exists. Any
        /// exception is swallowed.
        /// </summary>
        private void ConnectDevice()
        {
            try
            {
                if (initializing)
                {
                    return;
                }
                initializing = true;
                Connected = true;
                Sleeping = false;

                CMDHSCloudIIWirelessGetBatteryInfo cmd = new CMDHSCloudIIWirelessGetBatteryInfo();
                AddCommand(cmd);
                CMDHSCloudIIWirelessGetChargeStatus cmd2 = new CMDHSCloudIIWirelessGetChargeStatus();
                AddCommand(cmd2);
                CMDHSCloudIIWirelessGetAutoPowerOff cmd3 = new CMDHSCloudIIWirelessGetAutoPowerOff();
                AddCommand(cmd3);

                ApplyBasicSettings();
                OnSleepingStatusChanged(Sleeping);

                var preset = GetSafePreset();
                if (preset != null)
                {
                    ApplyPresetAndEffects(preset);
                }
            }
            catch (Exception e)
            {
            }
            initializing = false;
        }

        public override void Start()
        {
            base.Start();
            // System.Threading.Timer runs TimerTicked on a thread-pool thread, first with zero
            // delay and then every two seconds, until Stop disposes it.
            _timer = new Timer(TimerTicked, null, new TimeSpan(0), new TimeSpan(0, 0, 2));
        }

        /// <summary>
        /// Does nothing while disconnected. Each tick queues one battery query and one charge
        /// query, and the report handler leaves their replies out of the log.
        /// </summary>
        private void TimerTicked(object state)
        {
            if (Connected)
            {
                // Battery
                CMDHSCloudIIWirelessGetBatteryInfo cmd = new CMDHSCloudIIWirelessGetBatteryInfo();
                AddCommand(cmd);
                // Charging
                CMDHSCloudIIWirelessGetChargeStatus cmd2 = new CMDHSCloudIIWirelessGetChargeStatus();
                AddCommand(cmd2);
            }
        }

        /// <summary>
        /// The built-in firmware check is skipped while UpgradeMode is true.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();
            if (!UpgradeMode)
            {
                SelviTecCenter.Center.HasNewerBuiltinFirmware(this);
            }
        }

        /// <summary>
        /// The null check makes Stop harmless before Start or when it is called twice.
        /// </summary>
        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Only queues the command; its Execute blocks for five seconds before it sends anything.
        /// </summary>
        public override void EnterPairMode()
        {
            CMDHSCloudIIWirelessEnterPairMode cmd = new CMDHSCloudIIWirelessEnterPairMode();
            AddCommand(cmd);
        }
    }
}
