/*
 * Drives a wireless mouse over HID reports, reached either directly or through a dongle. Opening
 * chooses between upgrade handling and normal setup, and InitDevice reads connection, pair ID,
 * color and battery before pushing the preset's settings. Each command writes an output report
 * through SetOutputReport, which records the command byte. OnDeviceInputReportReceived copies the
 * matching reply into inputBuffer and acknowledges it, and GetInputReport returns a copy of that
 * reply. The same handler decodes status reports for DPI level, charging, connection, profile
 * reset and pressed buttons, while a one-second timer polls battery and, while disconnected,
 * connection. Lighting frames, the temporary DPI color and onboard sync frames all pass through
 * AddCommand, which queues them only while the mouse is connected and no update is flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Model;
using ValriRex.Effects.Mouse;
using ValriRex.Updaters;


namespace ValriRex.Devices.Mouse
{
    public class MousePulsefireHasteWireless : SelviTecMouseDevice<
        CMDMSPulsefireHasteWirelessBase,
        CMDMSPulsefireHasteWirelessShowLighting>
    {
        /// <summary>
        /// Bit masks from byte 8 of a status report that count as DPI-switch presses. OpenDevice
        /// seeds it with 0x20, and ApplyKeyAssignments rebuilds it from the preset.
        /// </summary>
        public List<byte> DPIToggleButtons { get; private set; }
        public PulsefireHasteWirelessUpdater.UpdateTarget UpdateTarget { get; private set; }
        /// <summary>
        /// Public, so one lock object keeps the dongle mouse-info queries in
        /// CheckMouseUpdateByDongle from overlapping across callers.
        /// </summary>
        public object UpdateCheckLock = new object();

        /// <summary>
        /// Set while InitDevice runs. A second InitDevice call returns at once, and the input
        /// handler and timer do not start setup mid-initialization.
        /// </summary>
        bool initializing = false;
        object _initializingLock = new object();

        /// <summary>
        /// Times of the last battery query and the last connection check, compared by TimerTicked
        /// to space out the two queries.
        /// </summary>
        DateTime dtLastTime = DateTime.Now;
        DateTime statusLastTime = DateTime.Now;

        /// <summary>
        /// Command byte of the last output report. An input report whose byte 1 equals it is taken
        /// as the reply.
        /// </summary>
        byte outputCommand;
        /// <summary>
        /// Holds the latest reply, sized like the 65-byte reports from CreateBuffer. GetInputReport
        /// hands out copies of it.
        /// </summary>
        byte[] inputBuffer = new byte[65];

        System.Threading.Timer _timer;

        public MousePulsefireHasteWireless()
        {
            Model = SelviTecDeviceModel.MousePulsefireHasteWireless;

            UpdateDeviceList.Add(0x03F0048Eu);
            UpdateDeviceList.Add(0x03F0028Eu);

            CapLowBatteryThreshold = true;
            CapMacros = true;
            CapSensorDPIs = true;
            CapKeyAssignments = true;
            CapPollingRate = true;
            FramePerSecond = 20;
            UIFramePerSecond = 30;

            LowBatteryThresholdMin = 6;

            // Clamps the shared setting into [LowBatteryThresholdMin, LowBatteryThresholdMax] and
            // writes it back, so a stored 3 becomes 6 before it is used or sent to the device.
            if (Settings.Instance.LowBatteryThreshold < LowBatteryThresholdMin)
            {
                Settings.Instance.LowBatteryThreshold = LowBatteryThresholdMin;
            }
            if (Settings.Instance.LowBatteryThreshold > LowBatteryThresholdMax)
            {
                Settings.Instance.LowBatteryThreshold = LowBatteryThresholdMax;
            }
            LowBatteryThreshold = Settings.Instance.LowBatteryThreshold;

            DPIToggleButtons = new List<byte>();

            MaxSyncFrameCount = 120;

            // Registers the single wheel LED key whose color SetLightings later reads.
            SetupKeys();
            Engine.DeviceModel = Model;
        }

        public override void OpenDevice(string deviceId)
        {
            // Resets to the DPI button's bit alone, 0x20, until ApplyKeyAssignments rebuilds the
            // list from a preset.
            DPIToggleButtons.Clear();
            DPIToggleButtons.Add(0x20); //default dpi accociated button, may change if user resets this function

            Utils.ParseVIDPID(deviceId, out ushort vid, out ushort pid);
            VendorID = vid;
            ProductID = pid;
            DeviceID = deviceId;

            // These two device IDs take the upgrade path: UpgradeMode is set and base.OpenDevice
            // is not called, so the normal setup below is skipped.
            if(Common.Utils.IsCultureInvariantMatch(deviceId, new string[]
            {
                "HID#VID_03F0&PID_058E&MI_01",
                "HID#VID_03F0&PID_038E&MI_01",
            }))
            {
                UpgradeMode = true;
                DeviceID = deviceId;
            }
            else
            {
                base.OpenDevice(deviceId);
            }

            // Starts disconnected and sleeping. InitDevice, a dongle notification or the timer
            // sets Connected once the mouse answers.
            Connected = false;
            Sleeping = !Connected;

            // Normal setup needs an open handle, no upgrade mode and no pending newer built-in
            // firmware. Otherwise the else branch only works out UpdateTarget.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                UpdateID();
                OpenNotificationTunnel();

                if (SelviTecDeviceUtils.IsDevice(ProductID, new string[]
                {
                    "HID#VID_03F0&PID_028E&MI_02",
                }))
                {
                    FramePerSecond = 20;
                }

                SetupDevice();
            }
            else
            {
                //dongle
                if(SelviTecDeviceUtils.IsDevice(ProductID, new string[]{
                    "HID#VID_03F0&PID_028E&MI_02",
                }))
                {
                    // For the dongle ID the update target starts as the dongle. It widens to Both
                    // when the status query finds a mouse and CheckMouseUpdateByDongle reports
                    // that its firmware needs updating.
                    UpdateTarget = PulsefireHasteWirelessUpdater.UpdateTarget.Dongle;
                    OpenNotificationTunnel();

                    //confirm mouse exist
                    var dongleConnectedCmd = new CMDMSPulsefireHasteWirelessCheckDeviceStatus();
                    dongleConnectedCmd.Execute(this);
                    Logger.WriteLine(string.Format("PulsefireHasteWireless: connected: {0}", dongleConnectedCmd.Connected));

                    //check mouse update by dongle
                    if(dongleConnectedCmd.Connected && CheckMouseUpdateByDongle())
                    {
                        UpdateTarget = PulsefireHasteWirelessUpdater.UpdateTarget.Both;
                    }
                }
                else if(SelviTecDeviceUtils.IsDevice(ProductID, new string[]
                {
                    "HID#VID_03F0&PID_048E&MI_02",
                }))
                {
                    // This ID makes the mouse itself the update target, without any queries.
                    UpdateTarget = PulsefireHasteWirelessUpdater.UpdateTarget.Mouse;
                }
            }
        }
        protected override void InitDevice()
        {
            try
            {
                // The flag is tested and set under the lock, so a caller that finds it set returns
                // without doing anything and only one initialization runs at a time.
                object _lock = _initializingLock;
                lock (_lock)
                {
                    if (initializing)
                    {
                        return;
                    }
                    initializing = true;
                }

                // Held false while reading, so AddCommand drops queued work until setup has
                // finished.
                Connected = false;

                var connectionCmd = new CMDMSPulsefireHasteWirelessCheckDeviceStatus();
                connectionCmd.Execute(this);

                var pairIDCmd = new CMDMSPulsefireHasteWirelessGetPairID();
                pairIDCmd.Execute(this);
                PairID = pairIDCmd.ID;

                bool result = false;

                if (connectionCmd.Connected)
                {
                    //ok, read settings from device;
                    var getProductColorCmd = new CMDMSPulsefireHasteWirelessGetProfileData();
                    // The color is read five times, 10 ms apart, and the most frequent value wins,
                    // so one stray read cannot change the skin. Reads 1,1,2,1,1 give 1
                    // (BlackBlack), and unknown codes fall back to BlackBlack.
                    getProductColorCmd.Delay = 50;
                    var colorResults = new byte[5];
                    for (int i = 0; i < colorResults.Length; i++)
                    {
                        Thread.Sleep(10);
                        getProductColorCmd.Execute(this);
                        colorResults[i] = getProductColorCmd.ProductColor;
                    }

                    var color = Utils.GetFrequentNumber<byte>(colorResults);
                    switch (color)
                    {
                        case 1:
                            ColorSkin = ColorSkins.BlackBlack;
                            break;
                        case 2:
                            ColorSkin = ColorSkins.WhiteWhite;
                            break;
                        case 0x11:
                            ColorSkin = ColorSkins.AimLabs;
                            break;
                        default:
                            ColorSkin = ColorSkins.BlackBlack;
                            break;
                    }

                    //check mouse update by dongle
                    if (CheckMouseUpdateByDongle())
                    {
                        UpdateTarget = PulsefireHasteWirelessUpdater.UpdateTarget.Mouse;
                    }

                    // Battery is read three times. Each reading is capped at 100, also when fully
                    // charged, and passed to CalibrateBattery with the count 3; only the last
                    // calibrated value is kept.
                    var getBattCmd = new CMDMSPulsefireHasteWirelessGetBatteryInfo();
                    getBattCmd.SafeMode = true;
                    getBattCmd.Delay = 50;
                    int fetchTimes = 3;
                    int calibratedBattery = -1;
                    for (int i = 0; i < fetchTimes; i++)
                    {
                        getBattCmd.Execute(this);
                        ChargingStatus = getBattCmd.ChargingStatus;
                        int cap = getBattCmd.Capacity;

                        if (cap > 100 || ChargingStatus == ChargingStatus.FullCharged)
                        {
                            cap = 100;
                        }

                        //Calibrate dual report mouse
                        calibratedBattery = CalibrateBattery(cap, fetchTimes);
                        Thread.SpinWait(20);
                    }

                    // A calibrated value of zero or below leaves Battery unchanged and raises no
                    // notification.
                    if(calibratedBattery > 0)
                    {
                        Battery = calibratedBattery;
                        CheckBatteryNotification();
                    }

                    result = true;
                }
                else
                {
                    Logger.WriteLine("Pulsefire Haste Wireless is not Connected");
                }

                SelviTecCenter.Center.OnDeviceUpdated(this);

                // Connected is set before ApplyBasicSettings because AddCommand only queues
                // commands while Connected is true.
                Connected = result;
                Sleeping = !Connected;

                if (connectionCmd.Connected)
                {
                    ApplyBasicSettings();
                }

                // The effect engine starts whether or not the mouse answered.
                StartEffectEngine();
            }
            catch (Exception ex)
            {
                Logger.WriteLine(string.Format(
                    "PulsefireHasteWireless: Failed to initialize {0:X4} \n {1}", ProductID, ex));
            }

            // The flag is cleared after the catch, so a failed initialization still lets the next
            // attempt run.
            lock (_initializingLock)
            {
                initializing = false;
            }
        }

        public override bool IsOpened
        {
            get
            {
                // On OS builds below 17763 the device counts as open, whatever the base class
                // reports.
                if(Utils.OSVersion.Build < 17763)
                {
                    return true;
                }

                return base.IsOpened;
            }
        }

        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            // Preset is read once under lock(this), and that snapshot is used for the whole
            // report, as in the other preset readers here.
            Preset preset = null;
            lock(this)
            {
                preset = Preset;
            }

            // Reports with byte 1 = 0xFF and byte 2 = 3 carry status: byte 3 DPI level, byte 4
            // charging, byte 5 connection, byte 7 profile reset, byte 8 pressed buttons.
            if (buffer[1] == 0xFF && buffer[2] == 3)
            {
                //DPI changing
                if (preset != null && DPIToggleButtons.Count > 0 && DPIToggleButtons.Contains((Byte)buffer[8]))
                {
                    // The level advances one past byte 3 and wraps. With 5 DPI levels, byte 3 = 1
                    // gives 2 and byte 3 = 4 gives 0. Byte 8 must equal one of the toggle masks
                    // exactly.
                    var level = (int)buffer[3] + 1;
                    if (level >= preset.Mouse.DPIs.Count)
                    {
                        level = 0;
                    }
                    OnMouseDPILevelChanged(level);
                }

                //charging
                var chargingStatus = ValriRex.Devices.ChargingStatus.NoCharging;
                // Codes other than 0–2 leave the status at NoCharging.
                switch (buffer[4])
                {
                    case 0:
                        chargingStatus = ChargingStatus.NoCharging;
                        break;
                    case 1:
                        chargingStatus = ChargingStatus.WireCharging;
                        break;
                    case 2:
                        chargingStatus = ChargingStatus.FullCharged;
                        break;
                }
                if(ChargingStatus != chargingStatus)
                {
                    ChargingStatus = chargingStatus;
                }

                //pulsefire haste wireless notification only happens on dongle
                var productID = ProductID;
                // A connection change in byte 5 is acted on only for the dongle ID, only when it
                // differs from Connected, and not during InitDevice.
                if (SelviTecDeviceUtils.IsDevice(productID, new string[]
                {
                    "HID#VID_03F0&PID_028E&MI_02",
                }) &&
                    Connected != (buffer[5] == 1) &&
                    !initializing)
                {
                    var result = buffer[5] == 1;
                    Connected = result;

                    // Queued commands are discarded on each connection change, so nothing queued
                    // for the old state is sent.
                    lock (Commands)
                    {
                        Commands.Clear();
                    }

                    // On connect, setup runs on a worker task, so this report handler returns
                    // without waiting for it.
                    if (result && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                    {
                        Logger.WriteLine("Connected with notification.");
                        Task.Factory.StartNew(() =>
                        {
                            SetupDevice();
                        });
                    }
                    else
                    {
                        // On disconnect, or when an update is pending, the device is only marked
                        // as sleeping.
                        Sleeping = !Connected;
                    }
                }

                //onboard profile reset, when set to default
                if (buffer[7] == 1 && preset != null)
                {
                    // Byte 7 = 1 resets the preset's mouse settings and marks the preset as
                    // updated.
                    preset.Mouse.Reset();
                    preset.Updated = true;
                }

                //key pressed
                //offset 8 holds the indeitifier
                if(buffer[8] != 0)
                {
                    // Each set bit raises one key event: bit 0 left, 1 right, 2 middle, 3 forward,
                    // 4 back, 5 DPI. Several events can come from one report.
                    if((buffer[8] & (1 << 0)) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonLeft, 1);
                    }
                    if ((buffer[8] & (1 << 1)) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonRight, 1);
                    }
                    if ((buffer[8] & (1 << 2)) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonMiddle, 1);
                    }
                    if ((buffer[8] & (1 << 3)) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonForward, 1);
                    }
                    if ((buffer[8] & (1 << 4)) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonBack, 1);
                    }
                    if ((buffer[8] & (1 << 5)) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonDPI, 1);
                    }
                }
            }

            try
            {
                //update sync sucess
                if (buffer[1] == 0xDE && syncCmd != null)
                {
                    // A report with byte 1 = 0xDE marks the sync command stored by
                    // FlushSyncFramesToDevice as completed.
                    syncCmd.SyncCompleted = true;
                }

                // The reply to the last output report is copied into inputBuffer, and EchoAck
                // releases the waiting GetInputReport. Any exception here is only logged.
                if (buffer[1] == outputCommand)
                {
                    Array.Copy(buffer, inputBuffer, buffer.Length);
                    EchoAck();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }
        }

        public override void AddCommand(CMDMSPulsefireHasteWirelessBase cmd)
        {
            // Commands are dropped silently unless the mouse is connected and
            // CheckMouseUpdateByDongle has not flagged an update. TimerTicked calls
            // base.AddCommand to bypass this check.
            if(Connected && !ProductNeedUpdate)
            {
                base.AddCommand(cmd);
            }
        }

        /// <summary>
        /// Handles the battery query queued by TimerTicked. The reading is capped at 100 as in
        /// InitDevice, and only a reading that differs from Battery is calibrated, here with the
        /// count 5.
        /// </summary>
        private void BatteryCapacityHandler(HXCommandBase cmd, object info)
        {
            var c = (CMDMSPulsefireHasteWirelessGetBatteryInfo)cmd;
            ChargingStatus = c.ChargingStatus;

            int cap = c.Capacity;
            if (cap > 100 || c.ChargingStatus == ChargingStatus.FullCharged)
            {
                cap = 100;
            }
            if(cap != Battery)
            {
                var calibratedBattery = CalibrateBattery(cap, 5);
                if(calibratedBattery > 0)
                {
                    Battery = calibratedBattery;
                    CheckBatteryNotification();
                }

            }
        }

        public override void SetOutputReport(int cmd, byte[] buffer)
        {
            // While Synchronizing, the write is skipped and no acknowledgement is requested.
            if (Synchronizing)
            {
                return;
            }
            // Byte 1 is the command code. It is recorded before RequestAck and the write, so the
            // input handler can match a reply even if it arrives right away.
            outputCommand = buffer[1];
            

            RequestAck();

            base.SetOutputReport(buffer);

            Thread.Sleep(10);
        }

        public override byte[] GetInputReport(int cmd)
        {
            bool ret;
            // Command 222 (0xDE, the sync code checked in the input handler) waits up to 1000 ms,
            // and any other waits 50 ms. A timeout returns null; otherwise a copy is returned, so
            // later replies cannot change the caller's data.
            if (cmd == 222)
            {
                ret = WaitAck(1000);
            }
            else
            {
                ret = WaitAck(50);
            }

            if (!ret)
            {
                return null;
            }

            var data = new byte[inputBuffer.Length];
            Array.Copy(inputBuffer, data, inputBuffer.Length);
            return data;
        }

        protected override void SetupDPIMaps()
        {
            base.SetupDPIMaps();
        }

        void SetupKeys()
        {
            Keys.Add(new KeyMap(KeyCode.TopLed1, 431, 35, 34, 46));
        }

        public override void PreStop()
        {
            base.PreStop();

            // Outside upgrade mode the firmware check runs once more on stop; its result is not
            // used here.
            if (!UpgradeMode)
            {
                SelviTecCenter.Center.HasNewerBuiltinFirmware(this);
            }
        }

        /// <summary>
        /// Runs every second from the timer created in Start. A battery query is queued once more
        /// than a second has passed since the last one, going past AddCommand's connected check.
        /// </summary>
        void TimerTicked(object state)
        {
            //query capacity cmd every second
            if (DateTime.Now.Subtract(dtLastTime).TotalSeconds > 1.0)
            {
                var cmd = new CMDMSPulsefireHasteWirelessGetBatteryInfo
                {
                    Handler = BatteryCapacityHandler
                };

                base.AddCommand(cmd);

                dtLastTime = DateTime.Now;
            }

            //status query cmd every 5 seconds
            if (DateTime.Now.Subtract(statusLastTime).TotalSeconds > 5.0)
            {
                // Every 5 seconds, while disconnected and not initializing, the connection is
                // queried directly. Setup starts on a worker task once the mouse answers.
                if (!Connected && !initializing)
                {
                    var dongleConnectedCmd = new CMDMSPulsefireHasteWirelessCheckDeviceStatus();
                    dongleConnectedCmd.Execute(this);
                    if (dongleConnectedCmd.Connected)
                    {
                        //ok, mouse presents
                        Logger.WriteLine("Connected with timer");
                        Task.Factory.StartNew(() =>
                        {
                            SetupDevice();
                        });
                    }
                }

                statusLastTime = DateTime.Now;
            }
        }

        public override void Start()
        {
            base.Start();

            if (_timer == null)
            {
                // Created only once. It fires at once and then every second until Stop disposes
                // it.
                _timer = new System.Threading.Timer(new TimerCallback(TimerTicked), null, new TimeSpan(0), new TimeSpan(0, 0, 1));
            }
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

        public override void SetAllLEDOff()
        {
            // Queues a lighting command with no color or brightness set, through the connected
            // check of AddCommand.
            var cmd = new CMDMSPulsefireHasteWirelessShowLighting();
            AddCommand(cmd);
        }

        public override byte[] CreateBuffer()
        {
            // 65 bytes, the same size as inputBuffer.
            return new byte[65];
        }

        public override void ApplyKeyAssignments()
        {
            base.ApplyKeyAssignments();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null)
            {
                return;
            }

            // When base key assignments are in use, the base preset supplies the assignments, and
            // its mouse settings are also what the command below sends.
            if (preset.Mouse.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }

            // Suppose the middle button is set to the DPI function and the DPI button has no valid
            // assignment. The list then becomes 0x04 followed by 0x20, so both buttons raise level
            // changes in the input handler.
            var validDPIToggle = false;
            var tempList = new List<byte>();
            foreach(var keyAssignment in preset.Mouse.Assignments)
            {
                if(keyAssignment.AssignmentType == AssignmentType.MouseFunction)
                {
                    if (keyAssignment.MouseFunction == MouseFunctionType.DPI)
                    {
                        if(keyAssignment.Key == KeyCode.MouseButtonMiddle)
                        {
                            // These bit values match the bits of byte 8 decoded in
                            // OnDeviceInputReportReceived: middle 0x04, forward 0x08, back 0x10,
                            // DPI 0x20.
                            tempList.Add(0x04);
                        }
                        if (keyAssignment.Key == KeyCode.MouseButtonBack)
                        {
                            tempList.Add(0x10);
                        }
                        if (keyAssignment.Key == KeyCode.MouseButtonForward)
                        {
                            tempList.Add(0x08);
                        }
                        if (keyAssignment.Key == KeyCode.MouseButtonDPI)
                        {
                            tempList.Add(0x20);
                        }
                    }
                }


                // The scan ends at the first DPI-button entry that IsValidKeyAssignment accepts,
                // so entries after it add no bits.
                if(keyAssignment.Key == KeyCode.MouseButtonDPI)
                {
                    if(Utils.IsValidKeyAssignment(keyAssignment, preset.Mouse.Macros))
                    {
                        validDPIToggle = true;
                        break;
                    }

                }
            }

            // Without a valid DPI-button assignment, the DPI button keeps its toggle bit 0x20.
            if (!validDPIToggle)
            {
                tempList.Add(0x20);
            }

            DPIToggleButtons.Clear();
            DPIToggleButtons.AddRange(tempList);


            var cmd = new CMDMSPulsefireHasteWirelessApplyKeyAssignment();
            cmd.Setting = preset.Mouse;
            AddCommand(cmd);
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null)
            {
                return;
            }

            // Nothing is sent in upgrade mode or while newer built-in firmware is pending.
            if (UpgradeMode)
            {
                return;
            }

            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                return;
            }

            // Pending lighting commands are cleared first, then key assignments, macros, DPI
            // levels and the low-battery threshold are queued in that order. Polling rate is not
            // part of this set.
            ClearLightingCommands();
            ApplyKeyAssignments();
            ApplyMacros();
            ApplySensorDPIs();
            ApplyLowBatteryThreshold(Settings.Instance.LowBatteryThreshold);
        }

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }

        public override void ApplyEffects()
        {
            base.ApplyEffects();
            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
        }

        public override void ApplyLowBatteryThreshold(int threshold)
        {
            base.ApplyLowBatteryThreshold(threshold);
            var cmd = new CMDMSPulsefireHasteWirelessLowBatteryThreshold();
            // The threshold is sent as a single byte.
            cmd.Threshold = (Byte)threshold;
            cmd.Skip = true;
            AddCommand(cmd);

            // Stored after queuing, so SetLightings and LightDPIColor compare Battery against the
            // new value.
            this.LowBatteryThreshold = threshold;
        }

        public override void ApplyMacros()
        {
            base.ApplyMacros();
        }

        public override void ApplySensorDPIs()
        {
            base.ApplySensorDPIs();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }

            if (preset == null)
            {
                return;
            }

            var cmd = new CMDMSPulsefireHasteWirelessApplyDPISettings();
            cmd.Setting = preset.Mouse;

            // Each level is capped at MaxDPI and sent in hundreds, with the fraction dropped, so
            // 1650 becomes 16.
            for(int i = 0; i < preset.Mouse.DPIs.Count; i++)
            {
                var dpi = preset.Mouse.DPIs[i].Dpi;
                if(dpi > MaxDPI)
                {
                    dpi = MaxDPI;
                }
                cmd.DPIRegValues[i] = (Byte)(dpi / 100);
            }

            AddCommand(cmd);
        }

        public override void ApplyPollingRate()
        {
            base.ApplyPollingRate();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }

            if (preset == null)
            {
                return;
            }

            var cmd = new CMDMSPulsefireHasteWirelessSetPollingRate();
            // Preset polling values 8, 4, 2 and 1 map to codes 0, 1, 2 and 3. Any other value
            // leaves the command's default code.
            if (preset.Mouse.PollingRate == 8)
            {
                cmd.PollingRate = 0;
            }
            if (preset.Mouse.PollingRate == 4)
            {
                cmd.PollingRate = 1;
            }
            if (preset.Mouse.PollingRate == 2)
            {
                cmd.PollingRate = 2;
            }
            if (preset.Mouse.PollingRate == 1)
            {
                cmd.PollingRate = 3;
            }

            AddCommand(cmd);
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            ApplyEffects();
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            // While LightDPIColor is showing a DPI color, rendered frames are dropped so they do
            // not overwrite it.
            if (stopLoopedLight)
            {
                return;
            }

            var cmd = new CMDMSPulsefireHasteWirelessShowLighting();
            cmd.Brightness = (byte)Settings.Instance.MouseBrightness;

            lock (keys)
            {
                foreach (var k in keys)
                {
                    // Only the wheel LED's color is taken from the rendered keys.
                    if (k.Key == KeyCode.TopLed1)
                    {
                        cmd.WheelColor = k.Color;
                    }
                }
            }

            // Lighting is sent only when the battery is above the threshold or the mouse charges
            // on a wire, and not while it charges wirelessly. With threshold 10, battery 8 and no
            // wire, nothing is sent.
            if (Battery > LowBatteryThreshold || ChargingStatus == ChargingStatus.WireCharging)
            {
                if (ChargingStatus != ChargingStatus.WirelessCharging)
                {
                    AddCommand(cmd);
                }
            }
        }

        bool CheckMouseUpdateByDongle()
        {
            bool result = false;
            // Only the dongle ID queries the mouse behind it. Any other device returns false.
            if (SelviTecDeviceUtils.IsDevice(ProductID, new string[]{
                "HID#VID_03F0&PID_028E&MI_02",
            }))
            {
                lock (UpdateCheckLock)
                {
                    var cmd = new CMDMSPulsefireHasteWirelessDongleGetMouseInfo();
                    cmd.Execute(this);

                    Logger.WriteLine(string.Format("CheckMouseUpdateByDongle => " +
                        "CMDMSPulsefireHasteWirelessDongleGetMouseInfo, " +
                        "Mosue PID: {0}, MouseFirmware: {1:X4}", cmd.MouseProductID, cmd.MouseFirmware));

                    // A firmware of 0, or a newer available version for the reported mouse ID,
                    // sets ProductNeedUpdate, after which AddCommand stops queuing commands.
                    if (cmd.MouseFirmware == 0 || SelviTecCenter.Center.DeviceHasNewerVersion(cmd.MouseFirmware, this.VendorID, cmd.MouseProductID))
                    {
                        ProductNeedUpdate = true;
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// stopLoopedLight is set while LightDPIColor's loop runs, and stopDPILight asks a running
        /// loop to end early.
        /// </summary>
        bool stopLoopedLight = false;
        object stopLoopedlightLock = new object();

        bool stopDPILight = false;
        object stopDPILightLock = new object();
        public void LightDPIColor(int dPIIdx)
        {
            // If a loop is running, it is asked to stop, and up to 10 ms is spent waiting for it
            // to clear the flag.
            if (stopLoopedLight)
            {
                lock (stopDPILightLock)
                {
                    stopDPILight = true;
                }

                //wait
                System.Threading.SpinWait.SpinUntil(() =>
                {
                    return stopDPILight == false;
                }, 10);
            }

            lock (stopLoopedlightLock)
            {
                // A stop asked of an earlier loop is spent: that loop has ended, since this one
                // holds the lock. Left set, it would end this loop at once.
                lock (stopDPILightLock)
                {
                    stopDPILight = false;
                }
                // The new level's color is queued about once a millisecond for two seconds, under
                // the same battery and charging rule as SetLightings, unless a newer call asks
                // this loop to stop.
                stopLoopedLight = true;
                var cmd = new CMDMSPulsefireHasteWirelessShowLighting();
                cmd.Brightness = (byte)Settings.Instance.MouseBrightness;

                cmd.WheelColor = Preset.Mouse.DPIs[dPIIdx].Color;

                var timeNow = DateTime.Now;
                while ((DateTime.Now - timeNow).TotalSeconds < 2)
                {
                    //check if need to stop
                    if (stopDPILight)
                    {
                        //reset the flag
                        lock (stopDPILightLock)
                        {
                            stopDPILight = false;
                        }
                        return;
                    }

                    if (Battery > LowBatteryThreshold || ChargingStatus == ChargingStatus.WireCharging)
                    {
                        if (ChargingStatus != ChargingStatus.WirelessCharging)
                        {
                            AddCommand(cmd);
                        }
                    }
                    Thread.Sleep(1);
                }

                //end of dpi color light
                //reset the flag
                lock (stopDPILightLock)
                {
                    stopDPILight = false;
                }

                // Frame rendering through SetLightings resumes once the two seconds have passed.
                stopLoopedLight = false;
            }
        }

        public override void OnMouseDPILevelChanged(int dPIIndex)
        {
            base.OnMouseDPILevelChanged(dPIIndex);

            // LightDPIColor blocks for up to two seconds, so a new thread runs it and the input
            // handler that reported the level change returns at once.
            Thread thread = new Thread(() =>
            {
                LightDPIColor(dPIIndex);
            });

            thread.Start();
        }

        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            // Each rendered frame ends by sending the wheel color through SetLightings.
            SetLightings(Keys);
        }

        /// <summary>
        /// The latest onboard sync command. It is kept in a field so the input handler can mark it
        /// complete when the 0xDE report arrives.
        /// </summary>
        CMDMSPulsefireHasteWirelessSync syncCmd = null;
        protected override void OnUpdateSyncProgress(HXCommandBase cmd, object info)
        {
            base.OnUpdateSyncProgress(cmd, info);

            //ovewrite, update sync completed
            if ((int)info == 10000)
            {
                // A progress value of 10000 is treated as completion and reported through
                // OnPresetSynced.
                OnPresetSynced(cmd, null);
            }
        }

        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            var preset = GetSafePreset();
            if(preset == null)
            {
                return;
            }

            MouseEffect triggerEffect = null;
            if (preset.Mouse.UseBaseEffects)
            {
                // The first TriggeredFade effect, taken from the base preset when base effects are
                // used, becomes the onboard trigger effect. If none is found, the trigger stays
                // None.
                triggerEffect = Preset.BasePreset.Mouse.Effects.FirstOrDefault(e => e.Type == MouseEffectType.TriggeredFade);
            }
            else
            {
                triggerEffect = preset.Mouse.Effects.FirstOrDefault(e => e.Type == MouseEffectType.TriggeredFade);
            }


            this.syncCmd = new CMDMSPulsefireHasteWirelessSync();
            // The frame interval is 1000 / FramePerSecond minus 15 ms, so at 20 fps it is 50 - 15
            // = 35.
            syncCmd.Frames = frames;
            //apply fps
            syncCmd.FrameInterval = (byte)((1000 / FramePerSecond) - 15);
            syncCmd.TriggerEffect = OnboardTriggerEffect.None;
            //add brightness
            int brightness = 0;
            // A brightness outside 0–255 falls back to 100.
            if (Settings.Instance.MouseBrightness < 0 || Settings.Instance.MouseBrightness > 255)
            {
                brightness = 100;
            }
            else
            {
                brightness = Settings.Instance.MouseBrightness;
            }
            syncCmd.Brightness = brightness;

            //apply trigger effect
            if (triggerEffect != null)
            {
                syncCmd.TriggerColor = triggerEffect.Color;
                syncCmd.TriggerEffect = OnboardTriggerEffect.Fade;

                // Speed is scaled to 0–63 across the effect's interval range, with negatives
                // clamped to 0. With min 10, max 110 and speed 60 this gives 50 / 100 * 63 = 31.5,
                // stored as 31.
                float speed = triggerEffect.Speed - triggerEffect.MinInterval;
                float maxSpeed = triggerEffect.MaxInterval - triggerEffect.MinInterval;
                if (speed < 0)
                {
                    speed = 0;
                }

                speed = speed / maxSpeed;
                speed = speed * 63;
                syncCmd.TriggerSpeed = (byte)speed;
            }

            // Progress goes to OnUpdateSyncProgress. The command is queued through AddCommand, so
            // it is dropped while the mouse is disconnected.
            syncCmd.Handler = OnUpdateSyncProgress;

            AddCommand(syncCmd);
        }
    }
}
