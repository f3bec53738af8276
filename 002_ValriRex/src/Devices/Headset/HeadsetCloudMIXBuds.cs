/*
 * Drives a wireless earbuds headset on top of the DTS headset base. The main and notification
 * interfaces can open in either order, and setup runs only once both are open and the device is
 * not in upgrade mode. After Start, a one-second timer queues connection and battery queries, and
 * the results come back through OnCommandExecuted, which updates state and starts a firmware check
 * when the buds connect. EQ, surround and spatial changes become DTS APO commands. Re-pairing
 * reads the master bud address from the case and writes it to the dongle through short-lived
 * command objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ValriRex.Common;
using ValriRex.Devices.Headset.CloudMIXBuds;
using ValriRex.Devices.Headset.DTS;
using ValriRex.Model;
using ValriRex.Model.Headset;

namespace ValriRex.Devices.Headset
{
    using System.Linq;
    using Sentry;
    using System.Threading;
    using System.Threading.Tasks;
    using Windows.Foundation;

    public class HeadsetCloudMIXBuds : HeadsetDTSHeadset<CMDHSCloudMIXBudsBase, CMDHSCloudMIXBudsShowLighting>, IPairing
    {
        #region private member
        
        /// <summary>
        /// Created in Start and disposed and cleared in Stop; while it lives, TimerTicked runs on a
        /// thread-pool thread.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Counts timer ticks so that battery is polled on every 11th tick, about every 11 seconds.
        /// </summary>
        private int _battery_counter;
        /// <summary>
        /// Set only when the agent bud reports a version; it is then lowered to the partner version
        /// if that one is older.
        /// </summary>
        private Version _minBudsVersion;
        /// <summary>
        /// Live only during pairing; every failure path and Pairing's finally block dispose it and
        /// set it to null.
        /// </summary>
        private CaseCommands _caseCommand;
        private DongleCommands _dongleCommand;

#region check buds version
        /// <summary>
        /// Static, so one setting covers every instance; when true, neither InitDevice nor the
        /// connect transition runs the firmware check.
        /// </summary>
        public static bool IsSkipBudsUpdate { get; set; }
        #endregion

        #endregion

        #region public
        public HeadsetCloudMIXBuds()
        {
            Model = SelviTecDeviceModel.Headset_CloudMIXBuds;
            Engine.DeviceModel = Model;
        }

        /// <summary>
        /// Setup needs both the main and the notification interface, which is why both open paths
        /// test this before calling SetupDevice.
        /// </summary>
        protected override bool DeviceIsReady => Device != null && NotificationDevice != null;
        /// <summary>
        /// Counts as opened once a notification id is recorded, even before the main device exists.
        /// </summary>
        public override bool IsOpened => base.IsOpened || !string.IsNullOrEmpty(NotificationDeviceID);
        
        public override void OpenNotification(string deviceId)
        {
            // With no main device yet, only the id is stored; OpenDevice opens the notification
            // interface later from it.
            if (Device != null)
            {
                base.OpenNotification(deviceId);
            }
            else
            {
                NotificationDeviceID = deviceId;
            }

            // Setup is skipped in upgrade mode and when the center holds newer built-in firmware,
            // so an outdated device is not configured.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
            {
                SetupDevice();
            }
        }

        public override void OpenDevice(string deviceId)
        {
            // UpdateID runs right after the base open and before any command is queued.
            base.OpenDevice(deviceId);
            UpdateID();

            // Initialize DTSAPO before getting connected status.
            AddCommand(new CMDHSCloudMIXBudsAPO(OnCommandExecuted)
            {
                Action = DTSAPOCommand.Initialize
            });

            // Send certificate every time the device is opened manually. e.g. leaving and entering firmware upgrade mode
            // will result in sending the certificate.
            SendDiscordCertificateDeviceNotificationAsync(null);

            if (IsOpened)
            {
                if (UpgradeMode)
                {
                    // In upgrade mode the id is kept as the firmware-update target.
                    DFUDeviceID = deviceId;
                }

                // Opens a notification interface that arrived before the main device and was only
                // recorded.
                if (!UpgradeMode && NotificationDevice == null && !string.IsNullOrEmpty(NotificationDeviceID))
                {
                    base.OpenNotification(NotificationDeviceID);
                }

                if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
                {
                    SetupDevice();
                }
            }
        }

        /// <summary>
        /// Only the battery-change report is handled; other input reports are ignored.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            // Bytes 3 and 4 carry the left and right bud levels.
            if (buffer[0] == 0x0D && buffer[1] == 0x3E && buffer[2] == 0xF1)  // Battery status change
            {
                LeftBattery = buffer[3];
                RightBattery = buffer[4];
                Battery = Battery;
            }


        }

        #region check buds version
        /// <summary>
        /// Runs on the BackgroundWorker thread that InitDevice starts, so the blocking retries stay
        /// off the caller.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CheckBudsFirmwareVersion();
        }

        #region 
        /// <summary>
        /// Reads the agent bud version with up to 30 tries and the partner version with up to 5,
        /// keeps the older one, and compares it with the center's minimum for this vendor and
        /// product id. A lower bud version sets UpgradeMode and raises the update notice.
        /// Exceptions are only logged, and the dongle command object is disposed in every case.
        /// </summary>
        private void CheckBudsFirmwareVersion()
        {
            var dongleCmd = new DongleCommands();
            Version agentVersion;
            Version partnerVersion;

            // Retries run back to back with no pause between attempts.
            int trytime_agent = 30;
            int trytime_partner = 5;
            int retry_counter = 0;
            try
            {
#region Get version from device
                // Try to get buds version from dongle
                do
                {
                    dongleCmd.GetAgentFWVersion(out agentVersion);
                    retry_counter++;
                }while(agentVersion == null && retry_counter < trytime_agent);

                // The counter is reset so the partner gets its own five tries.
                retry_counter = 0;
                if(agentVersion != null)
                {
                    Logger.WriteLine($"Got version from agent: {agentVersion}");
                    _minBudsVersion = agentVersion;

                    // The partner is queried only if the agent answered; with no partner answer,
                    // the agent version stands.
                    do
                    {
                        dongleCmd.GetPartnerFWVersion(out partnerVersion);
                        retry_counter++;
                    } while (partnerVersion == null && retry_counter < trytime_partner);

                    if (partnerVersion != null)
                    {
                        Logger.WriteLine($"Got version from partner: {partnerVersion}");
                        // A positive result means the agent is newer, so the partner holds the
                        // minimum; for example, agent 1.2.0 and partner 1.1.5 give 1.1.5.
                        if(agentVersion.CompareTo(partnerVersion) > 0)
                        {
                            _minBudsVersion = partnerVersion;
                            Logger.WriteLine($"Partner version is lower than agnet, set min buds version to : {_minBudsVersion}");
                        }
                    }
                }
#endregion

                //Check if this version is too low
                if (_minBudsVersion == null)
                {
                    return;
                }

                // Packs VendorID into the high 16 bits and ProductID into the low 16; for example,
                // 0x1234 and 0x5678 give 0x12345678.
                uint id = VendorID;
                id = id << 16;
                id |= ProductID;
                Version targetVer = SelviTecCenter.Center.GetMinimunRFClientFirmwareVersion(id);
                Logger.WriteLine($"Target version: {targetVer}, the min FW version we got from earbuds: {_minBudsVersion}");
                
                // A null target means no minimum is known; upgrade starts only when the target is
                // strictly newer than the buds.
                if (targetVer != null && targetVer.CompareTo(_minBudsVersion) > 0)
                {
                    // go to firmware upgrade mode.
                    UpgradeMode = true;
                    NotifyFirmwareUpdate();
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e);
            }
            finally
            {
                if (dongleCmd != null)
                    dongleCmd.Dispose();
            }
        }
#endregion

        #endregion

        /// <summary>
        /// Queries connection synchronously. When the buds are connected it starts the firmware
        /// check in the background unless skipped and reads the three battery levels. Connected and
        /// Sleeping are set either way before the center is told of the update.
        /// </summary>
        protected override void InitDevice()
        {
            base.InitDevice();
           
            var cmd = new CMDHSCloudMIXBudsGetLowLatency();
            cmd.Execute(this);

            if (cmd.Connected)
            {
                if (!IsSkipBudsUpdate)
                {
                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
                    backgroundWorker.RunWorkerAsync();
                }

                // Battery is not set here; the periodic path in OnCommandExecuted copies
                // CaseBattery into it.
                var cmd2 = new CMDHSCloudMIXBudsGetBatteryInfo();
                cmd2.Execute(this);
                LeftBattery = cmd2.LeftBattery;
                RightBattery = cmd2.RightBattery;
                CaseBattery = cmd2.CaseBattery;                
            }

            Sleeping = !cmd.Connected;
            Connected = cmd.Connected;
            SelviTecCenter.Center.OnDeviceUpdated(this);
        }

        /// <summary>
        /// Callback for queued commands; it routes each result by command type, and one call can
        /// match at most one branch.
        /// </summary>
        private void OnCommandExecuted(HXCommandBase cmd, object info)
        {
            if (cmd is CMDHSCloudMIXBudsAPO ca)
            {
                HandleAPOCommand(ca.Action, info);
            }

            if (cmd is CMDHSCloudMIXBudsGetBatteryInfo batteryInfoCMD)
            {
                // State is written only on a change, and Battery mirrors the case level.
                if (LeftBattery != batteryInfoCMD.LeftBattery || RightBattery != batteryInfoCMD.RightBattery || CaseBattery != batteryInfoCMD.CaseBattery)
                {
                    LeftBattery = batteryInfoCMD.LeftBattery;
                    RightBattery = batteryInfoCMD.RightBattery;
                    CaseBattery = batteryInfoCMD.CaseBattery;
                    Battery = CaseBattery;
                }
            }

            if (cmd is CMDHSCloudMIXBudsGetLowLatency lowLatencyCmd)
            {
                // Acting only on a change stops the one-second poll from restarting the firmware
                // check on every tick.
                if (Connected != lowLatencyCmd.Connected)
                {
                    Sleeping = !lowLatencyCmd.Connected;
                    Connected = lowLatencyCmd.Connected;
                    if (lowLatencyCmd.Connected)
                    {
                        // The check blocks through its retries, so it runs on the thread pool
                        // instead of the callback thread.
                        Task.Run(() => {
                            if (!IsSkipBudsUpdate)
                            {
                                CheckBudsFirmwareVersion();
                            }
                        });
                    }

                    // Passes true when the buds have just disconnected.
                    OnSleepingStatusChanged(!Connected);
                }
            }
        }

        /// <summary>
        /// Re-sends each setting group in this order after the base settings, with key assignments
        /// last.
        /// </summary>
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

            // With no selected equalizer, null makes ApplyEQBands send a flat ten-band curve.
            var selected = preset.Headset.Equalizers.FirstOrDefault(o => o.Selected);
            if (selected == null)
            {
                ApplyEQBands(null);
            }
            else
            {
                ApplyEQBands(selected.Bands);
            }
        }

        public override void ApplyGameEQ(KnownGames game)
        {
            base.ApplyGameEQ(game);
        }

        public override void ChangeEQStatus(bool enabled)
        {
            base.ChangeEQStatus(enabled);
            AddCommand(new CMDHSCloudMIXBudsAPO(OnCommandExecuted)
            {
                Action = DTSAPOCommand.EnableEQ,
                Info = enabled
            });
        }

        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();

            Preset preset = null;
            // Reads Preset once under the lock so the rest of the method uses one consistent
            // reference.
            lock (this)
            {
                preset = Preset;
            }

            if (preset == null)
            {
                return;
            }

            // Any DSP mode other than zero counts as surround on.
            bool enabled = (int)preset.Headset.DSPMode != 0;
            SurroundSound = enabled;

            AddCommand(new CMDHSCloudMIXBudsAPO(OnCommandExecuted)
            {
                Action = DTSAPOCommand.EnableSurroundSound,
                Info = enabled
            });
        }

        /// <summary>
        /// Goes straight to the APO path without calling the base method.
        /// </summary>
        public override void ApplyEQSettings(List<EQSetting> settings)
        {
            ApplyEQBands(settings);
        }

        public override void ChangeSpatialStatus(bool enabled)
        {
            base.ChangeSpatialStatus(enabled);
            SetSpatialEnabled(enabled);
        }

        #endregion

        #region private method

        /// <summary>
        /// Only queues commands; their results arrive later through OnCommandExecuted, set as
        /// Handler.
        /// </summary>
        private void TimerTicked(object state)
        {
            AddCommand(new CMDHSCloudMIXBudsGetLowLatency
            {
                Handler = OnCommandExecuted
            });

            // The counter runs 1 through 11, so the first battery query goes out on the 11th tick.
            _battery_counter++;
            if (_battery_counter > 10)
            {
                _battery_counter = 0;
                AddCommand(new CMDHSCloudMIXBudsGetBatteryInfo
                {
                    Handler = OnCommandExecuted
                });                    
            }                
        }

        /// <summary>
        /// Deinitialize is queued before the base pre-stop, matching the Initialize queued in
        /// OpenDevice.
        /// </summary>
        public override void PreStop()
        {
            AddCommand(new CMDHSCloudMIXBudsAPO(OnCommandExecuted)
            {
                Action = DTSAPOCommand.Deinitialize
            });

            base.PreStop();
        }

        public override void Start()
        {
            base.Start();
            // A due time of zero fires the first tick at once; after that it fires every second.
            _timer = new Timer(TimerTicked, null, new TimeSpan(0), new TimeSpan(0, 0, 1));
        }

        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);

            // The null check lets Stop run before Start or twice.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// A null list or one with fewer than 10 entries is replaced by ten flat bands from 32 Hz
        /// to 16 kHz. Each gain is multiplied by 100 and truncated to int, so 3.5 becomes 350 and
        /// -1.234 becomes -123. A BandID of 10 or more aborts the whole update, and nothing is
        /// sent.
        /// </summary>
        private void ApplyEQBands(List<EQSetting> settings)
        {
            if (settings == null || settings.Count < 10)
            {
                settings = new List<EQSetting>
                {
                    new EQSetting { BandID = 0, Frequency = 32, Gain = 0 },
                    new EQSetting { BandID = 1, Frequency = 64, Gain = 0 },
                    new EQSetting { BandID = 2, Frequency = 125, Gain = 0 },
                    new EQSetting { BandID = 3, Frequency = 250, Gain = 0 },
                    new EQSetting { BandID = 4, Frequency = 500, Gain = 0 },
                    new EQSetting { BandID = 5, Frequency = 1000, Gain = 0 },
                    new EQSetting { BandID = 6, Frequency = 2000, Gain = 0 },
                    new EQSetting { BandID = 7, Frequency = 4000, Gain = 0 },
                    new EQSetting { BandID = 8, Frequency = 8000, Gain = 0 },
                    new EQSetting { BandID = 9, Frequency = 16000, Gain = 0 }
                };
            }

            // Slots are filled by BandID, not by list order, and any band left unset stays 0.
            int[] gains = new int[settings.Count];
            foreach (var setting in settings)
            {
                int index = setting.BandID;
                if (index >= 10)
                {
                    return;
                }

                gains[index] = (int)(setting.Gain * 100);
            }

            AddCommand(new CMDHSCloudMIXBudsAPO(OnCommandExecuted)
            {
                Action = DTSAPOCommand.UpdateEQ,
                Info = gains
            });
        }
#endregion
        #region pairing as nomal

        /// <summary>
        /// Creates the case command if needed and reuses it for PairDongle; on failure it disposes
        /// the command and clears it.
        /// </summary>
        public bool PairBud()
        {   
            if (_caseCommand == null)
            {
                _caseCommand = new CaseCommands();
            }

            Logger.WriteLine("###EarbudsPeerPairing###");
            if (!_caseCommand.EarbudsPeerPairing())
            {
                _caseCommand.Dispose();
                _caseCommand = null;
                Logger.WriteLine("Peer pairing fail.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the master bud address from the case and requires exactly six bytes, the length of
        /// a Bluetooth device address. It writes that address to the dongle, waits, then resets the
        /// dongle. Each failure disposes the failing command object and returns false.
        /// </summary>
        public bool PairDongle()
        {
            if (_caseCommand == null)
            {
                _caseCommand = new CaseCommands();
            }

            Logger.WriteLine("###CaseReadMasterBudBDA###");
            byte[] caseBDA;
            if (!_caseCommand.CaseReadMasterBudBDA(out caseBDA))
            {
                _caseCommand.Dispose();
                _caseCommand = null;
                Logger.WriteLine("Get BDA fail.");
                return false;
            }
            if (caseBDA.Length != 6)
            {
                _caseCommand.Dispose();
                _caseCommand = null;
                Logger.WriteLine("BDA length is not correct.");
                return false;
            }

            if (_dongleCommand == null)
            {
                _dongleCommand = new DongleCommands();
            }

            Logger.WriteLine("###DongleWriteMasterBudBDA###");
            if (!_dongleCommand.DongleWriteMasterBudBDA(caseBDA))
            {
                _dongleCommand.Dispose();
                _dongleCommand = null;
                Logger.WriteLine("Write BDA fail.");
                return false;
            }
            // Pauses half a second between writing the address and resetting the dongle.
            System.Threading.Thread.Sleep(500);

            Logger.WriteLine("###DongleReset###");
            if (!_dongleCommand.DongleReset())
            {
                _dongleCommand.Dispose();
                _dongleCommand = null;
                Logger.WriteLine("Dongle reset fail.");
                return false;
            }
            return true;
        }

        #region For Events
        public PairingStates PairingState
        {
            get;
            set;
        }

        /// <summary>
        /// Stops the device and waits, reports Processing, then runs PairBud and, only if that
        /// succeeds, PairDongle. Exceptions are logged and count as failure, both command objects
        /// are released in finally, and the outcome is then reported.
        /// </summary>
        public void Pairing()
        {
            Logger.WriteLine("-----Re-pairing start-----");

            Stop(true);
            if (PairingStateReport != null)
            {
                PairingStateReport(this, PairingStates.Processing);
            }

            bool paireResult = false;
            try
            {
                if(PairBud() && PairDongle())
                {
                    paireResult = true;
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);               
            }
            finally
            {
                // The null-conditional calls cover objects that a failure path already disposed
                // and cleared.
                _caseCommand?.Dispose();
                _dongleCommand?.Dispose();
                _caseCommand = null;
                _dongleCommand = null;
            }

            if(paireResult == true)
            {
                if (PairingStateReport != null)
                {
                    PairingStateReport(this, PairingStates.Success);
                }
            }
            else
            {
                if (PairingStateReport != null)
                {
                    PairingStateReport(this, PairingStates.Fail);
                }
            }
            Logger.WriteLine("-----Re-pairing end-----");
        }

        /// <summary>
        /// Raised synchronously on the thread that runs Pairing, with the device as sender.
        /// </summary>
        public event TypedEventHandler<SelviTecDevice, PairingStates> PairingStateReport;
        #endregion

        #endregion
    }
}
