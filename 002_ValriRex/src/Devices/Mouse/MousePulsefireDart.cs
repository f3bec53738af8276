/*
 * Drives one wireless mouse model over HID. It opens the device and runs an init sequence that
 * reads status, pairing, firmware and battery, then pushes the preset's key, macro, DPI and
 * battery-threshold settings. It parses the device's input reports into DPI-level changes,
 * charging and connection changes, and button presses, and it pairs each sent command with its
 * echoed reply. Lighting is sent as a two-zone colour command per rendered frame. Synced presets
 * become one built-in-effect command followed by a sync command. Most work is queued through
 * AddCommand, which drops commands while the device is disconnected or needs a firmware update.
 */
using ValriRex.Common;
using ValriRex.Devices.Mouse;
using ValriRex.Effects.Mouse;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValriRex.Devices.Mouse
{
    public class MousePulsefireDart : SelviTecMouseDevice<CMDMSPulsefireDartBase, CMDMSPulsefireDartShowLighting>
    {
        /// <summary>
        /// Button bit masks that trigger a DPI level change in Device_InputReportReceived, compared
        /// against the whole button byte of a status report. OpenDevice resets it to 0x20 and
        /// ApplyKeyAssignments rebuilds it from the preset.
        /// </summary>
        public List<byte> DPIToggleButtons { get; private set; }        

        /// <summary>
        /// Re-entry guard for InitDevice: a call that arrives while an init is running returns at
        /// once.
        /// </summary>
        private bool initializing;

        /// <summary>
        /// Maps KeyCode values to one-byte key codes; filled once by InitNormalKeys from the
        /// constructor.
        /// </summary>
        Dictionary<KeyCode, byte> _normalKeys = new Dictionary<KeyCode, byte>();
        public MousePulsefireDart()
            : base()
        {
            Model = SelviTecDeviceModel.MousePulsefireDart;
            CapLowBatteryThreshold = true;
            CapMacros = true;
            CapSensorDPIs = true;
            CapKeyAssignments = true;
            CapPollingRate = true;

            // Both IDs are added to the base class's update list; their meaning is defined by that
            // list's consumers.
            UpdateDeviceList.Add(0x95116E1);
            UpdateDeviceList.Add(0x95116E2);

            FramePerSecond = 25;

            DPIToggleButtons = new List<byte>();

            // Caps how many frames one sync may hold; used by the base class's sync path.
            MaxSyncFrameCount = 125;

            // Both tables must be built before the engine is given the model, since Keys is what
            // SetLightings later reads.
            InitNormalKeys();
            SetupKeys();
            Engine.DeviceModel = Model;

            // A stored threshold outside the device's range is clamped and written back to the
            // shared settings, so later reads of the setting agree with LowBatteryThreshold.
            if (ValriRex.Model.Settings.Instance.LowBatteryThreshold < LowBatteryThresholdMin)
            {
                ValriRex.Model.Settings.Instance.LowBatteryThreshold = LowBatteryThresholdMin;
            }
            if (ValriRex.Model.Settings.Instance.LowBatteryThreshold > LowBatteryThresholdMax)
            {
                ValriRex.Model.Settings.Instance.LowBatteryThreshold = LowBatteryThresholdMax;
            }
            LowBatteryThreshold = ValriRex.Model.Settings.Instance.LowBatteryThreshold;
        }

        /// <summary>
        /// Opens the HID handle, or only records the ID when the ID is one of the upgrade-mode
        /// interfaces. When the handle is open and no firmware update is pending, it wires input
        /// reports and starts the device.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            // Each open starts from the single default toggle, the DPI button bit, until key
            // assignments are applied.
            DPIToggleButtons.Clear();
            DPIToggleButtons.Add(0x20);

            Model = SelviTecDeviceModel.MousePulsefireDart;

            UInt16 vid, pid;
            Utils.ParseVIDPID(deviceId, out vid, out pid);
            VendorID = vid;
            ProductID = pid;
            DeviceID = deviceId;

            // These interfaces put the object in upgrade mode without opening the HID handle, so
            // the setup block below is skipped for them.
            if (Utils.IsCultureInvariantMatch(deviceId,
                "HID#VID_0951&PID_16F7&MI_01",
                "HID#VID_0951&PID_16F8&MI_01",
                "HID#VID_03F0&PID_078E&MI_01",
                "HID#VID_03F0&PID_098E&MI_01"))
            {
                UpgradeMode = true;
                DeviceID = deviceId;
            }
            else
            {
                base.OpenDevice(deviceId);
            }
            // Notification flags and link state are reset on every open; Connected stays false
            // until InitDevice or a status report proves otherwise.
            battery5PercentageNotified = false;
            batteryThresholdNotified = false;
            Connected = false;
            Sleeping = !Connected;
            Utils.ZeroBuffer(notificationData);

            // Setup runs only with an open handle, outside upgrade mode, and when the center
            // reports no newer built-in firmware; otherwise no input reports are handled and the
            // effect engine is not started.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                UpdateID();
                // Both command replies and status reports arrive through this handler, so it must
                // be attached before SetupDevice sends anything.
                Device.InputReportReceived += Device_InputReportReceived;

                if (SelviTecDeviceUtils.IsDevice(ProductID, "HID#VID_0951&PID_16E1&MI_02", "HID#VID_03F0&PID_068E&MI_02"))
                {
                    // These two interface IDs get a lower frame rate of 20 instead of the
                    // constructor's 25.
                    FramePerSecond = 20;
                }

                SetupDevice();

                if (!UpgradeMode)
                {
                    StartEffectEngine();
                }
            }
        }

        /// <summary>
        /// Runs the connect sequence: status, pair ID, and then, only when the device reports
        /// itself connected, firmware check, battery read and basic settings. Any exception is
        /// logged and the guard is released afterwards.
        /// </summary>
        protected override void InitDevice()
        {
            try
            {
                if (initializing) return;
                initializing = true;

                // Kept false during the queries; it is set true only after the battery read, just
                // before ApplyBasicSettings, so the settings pass AddCommand's Connected check.
                Connected = false;

                var getDeviceStatus = new CMDMSPulsefireDartCheckDeviceStatus();
                getDeviceStatus.Execute(this);

                var getPairID = new CMDMSPulsefireDartGetPairID();
                getPairID.Execute(this);
                PairID = getPairID.ID;

                if (getDeviceStatus.Connected)
                {
                    var getInfo = new CMDMSPulsefireDartGetProfileData();
                    getInfo.Delay = 50;
                    getInfo.Execute(this);
                    // The firmware read from the profile data is compared with the center's
                    // version; when it is newer there, AddCommand drops all later commands.
                    ProductNeedUpdate = SelviTecCenter.Center.DeviceHasNewerVersion(getInfo.Firmware, 0x0951, 0x16E2);
                    if (ProductNeedUpdate)
                    {
                        Logger.WriteLine(string.Format("PulsefireDart: Product Need Update {0:X4}", getInfo.Firmware));
                    }

                    // SafeMode and a 50 ms delay are set once and reused for all three reads.
                    var getCapacity = new CMDMSPulsefireDartGetBatteryInfo();
                    getCapacity.SafeMode = true;
                    getCapacity.Delay = 50;

                    int loopCount = 3;
                    int batteryCapacity = -1;
                    // Three reads are made, and each overwrites batteryCapacity, so only the last
                    // calibrated value counts. A result of 0 or below leaves Battery unchanged.
                    for (int i = 0; i < loopCount; ++i)
                    {
                        getCapacity.Execute(this);
                        ChargingStatus = getCapacity.ChargingStatus;
                        batteryCapacity = CalibrateBattery(getCapacity.Capacity, loopCount);
                        System.Threading.Thread.SpinWait(0x32);
                    }
                    if (batteryCapacity > 0)
                    {
                        Battery = batteryCapacity;
                        CheckBatteryNotification();
                    }

                    // Set before ApplyBasicSettings because AddCommand discards commands while
                    // Connected is false.
                    Connected = true;

                    ApplyBasicSettings();
                }
                else
                {
                    Logger.WriteLine("Pulsefire Dart is not Connected");
                }
                Sleeping = !Connected;
            }
            catch (Exception e)
            {
                Logger.WriteLine(string.Format("PulsefireDart:Failed to initialize {0:X4} \n {1}", ProductID, e));
            }
            // Placed after the try/catch so the guard is cleared whether the init succeeded or
            // threw.
            initializing = false;
        }

        public override bool IsOpened
        {
            get
            {
                // On OS builds below 17763 the handle always counts as open; from that build on,
                // the base class decides.
                if (Utils.OSVersion.Build < 17763)
                    return true;

                return base.IsOpened;
            }
        }

        /// <summary>
        /// Parses input reports. Bytes 1 and 2 equal to 0xFF and 0x03 mark a status report: byte 3
        /// is the DPI level, byte 4 charging, byte 5 link state, byte 7 a reset flag and byte 8 a
        /// button mask. Separately, a report whose byte 1 matches the last sent command is stored
        /// as that command's reply.
        /// </summary>
        private void Device_InputReportReceived(HidDevice sender, byte[] buffer)
        {
            Preset p = null;
            lock (this)
            {
                // The preset is read once under the lock; the rest of the handler uses this
                // snapshot.
                p = Preset;
            }
            if (buffer[1] == 0xFF && buffer[2] == 0x03)
            {
                if (DPIToggleButtons.Count > 0 && p != null)
                {
                    // Contains compares the whole button byte, so only an exact match counts. With
                    // toggles {0x20}, mask 0x20 matches, but 0x21 (left plus DPI) does not.
                    if (DPIToggleButtons.Contains(buffer[8]))
                    {
                        // Moves to the level after the reported one and wraps. With 3 DPI stages
                        // and byte 3 = 2, dpiLevel becomes 3, which is not below 3, so it wraps to
                        // 0. The event fires only if that differs from the preset's current stage.
                        int dpiLevel = buffer[3] + 1;
                        if (dpiLevel >= p.Mouse.DPIs.Count)
                            dpiLevel = 0;
                        if (dpiLevel != p.Mouse.DPIStage)
                            OnMouseDPILevelChanged(dpiLevel);
                    }
                }
                if ((int)ChargingStatus != buffer[4])
                {
                    ChargingStatus = (ChargingStatus)buffer[4];
                }
                if (Connected != (buffer[5] == 1))
                {
                    // Link changes are acted on only for these two interface IDs; for others the
                    // byte is ignored.
                    if (SelviTecDeviceUtils.IsDevice(ProductID, "HID#VID_0951&PID_16E1&MI_02", "HID#VID_03F0&PID_068E&MI_02"))
                    {
                        bool connected = buffer[5] == 1;
                        Connected = connected;
                        Sleeping = !Connected;
                        Logger.WriteLine(string.Format("Pulsefire Dart Connection Status Changed: {0}", connected));
                        lock (Commands)
                        {
                            // Queued commands are discarded under the queue lock on any link
                            // change, so nothing stale is sent to a device that just dropped or
                            // came back.
                            Commands.Clear();
                        }
                        if (connected)
                        {
                            // Setup runs on a pool thread so this report callback is not blocked
                            // while SetupDevice queues its work.
                            Task.Factory.StartNew(() => { SetupDevice(); });
                        }
                    }
                }
                if (buffer[7] == 1)
                {
                    if (p != null)
                    {
                        // A set reset flag resets the preset's mouse settings and marks the preset
                        // updated.
                        p.Mouse.Reset();
                        p.Updated = true;
                    }
                }
                // Each set bit raises its own key event, so a mask of 0x03 reports both left and
                // right buttons.
                if (buffer[8] != 0)
                {
                    if ((buffer[8] & (int)0x01) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonLeft, 1);
                    }
                    if ((buffer[8] & (int)0x02) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonRight, 1);
                    }
                    if ((buffer[8] & (int)0x04) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonMiddle, 1);
                    }
                    if ((buffer[8] & (int)0x08) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonForward, 1);
                    }
                    if ((buffer[8] & (int)0x10) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonBack, 1);
                    }
                    if ((buffer[8] & (int)0x20) != 0)
                    {
                        OnKeyReceived(KeyCode.MouseButtonDPI, 1);
                    }
                }
            }
            try
            {
                // Reply matching: SetOutputReport stored the sent command byte; a report echoing
                // it is copied into inputBuffer and EchoAck wakes the thread waiting in
                // GetInputReport.
                if (buffer[1] == outputCommand)
                {
                    Array.Copy(buffer, inputBuffer, buffer.Length);
                    EchoAck();
                }
            }
            catch (Exception)
            {            
            }
        }

        /// <summary>
        /// Drops the command when the mouse is disconnected or a firmware update is pending.
        /// TimerTicked calls base.AddCommand directly, so battery polling is exempt.
        /// </summary>
        public override void AddCommand(CMDMSPulsefireDartBase cmd)
        {
            if (Connected && !ProductNeedUpdate)
            {
                base.AddCommand(cmd);
            }
        }
        /// <summary>
        /// Zeroed in OpenDevice.
        /// </summary>
        byte[] notificationData = new byte[64];
        /// <summary>
        /// Time of the last battery query; TimerTicked compares against it and advances it after
        /// each query.
        /// </summary>
        DateTime dtLastTime = DateTime.Now;
        /// <summary>
        /// Reply handler for polled battery queries. It copies the charging state, and it
        /// recalibrates only when the reported capacity differs from Battery; a result of 0 or
        /// below is ignored.
        /// </summary>
        private void BatteryCapacityHandler(HXCommandBase cmd, object info)
        {
            CMDMSPulsefireDartGetBatteryInfo sendCmd = (CMDMSPulsefireDartGetBatteryInfo)cmd;
            ChargingStatus = sendCmd.ChargingStatus;

            if (sendCmd.Capacity != Battery)
            {
                int batteryCapacity = CalibrateBattery((byte)sendCmd.Capacity, 5);
                if (batteryCapacity > 0)
                {
                    Battery = batteryCapacity;
                    CheckBatteryNotification();
                }
            }
        }

        /// <summary>
        /// Command byte of the last output report; Device_InputReportReceived treats a report with
        /// the same byte 1 as its reply.
        /// </summary>
        byte outputCommand = 0;
        public override void SetOutputReport(int cmd, byte[] buffer)
        {
            // Recorded and armed before the write, so a reply arriving immediately after the send
            // is not missed.
            outputCommand = buffer[1];

            RequestAck();
            base.SetOutputReport(buffer);
        }

        byte[] inputBuffer = new byte[65];
        /// <summary>
        /// Waits for the reply to the last output report: up to 1000 ms for command 0xDE and 50 ms
        /// for any other. It returns null on timeout, or a copy of inputBuffer so a later reply
        /// cannot change data the caller holds.
        /// </summary>
        public override byte[] GetInputReport(int cmd)
        {
            bool result;
            if (cmd == 0xDE)
            {
                result = WaitAck(1000);
            }
            else
            {
                result = WaitAck(50);
            }
            if (!result) return null;
            byte[] replyBuffer = new byte[inputBuffer.Length];
            Array.Copy(inputBuffer, replyBuffer, inputBuffer.Length);
            return replyBuffer;
        }

        /// <summary>
        /// Fills _normalKeys; Dictionary.Add throws on a repeated KeyCode, so each key may appear
        /// once.
        /// </summary>
        private void InitNormalKeys()
        {
            _normalKeys.Add(KeyCode.A, 0x04);
            _normalKeys.Add(KeyCode.B, 0x05);
            _normalKeys.Add(KeyCode.C, 0x06);
            _normalKeys.Add(KeyCode.D, 0x07);
            _normalKeys.Add(KeyCode.E, 0x08);
            _normalKeys.Add(KeyCode.F, 0x09);
            _normalKeys.Add(KeyCode.G, 0x0A);
            _normalKeys.Add(KeyCode.H, 0x0B);
            _normalKeys.Add(KeyCode.I, 0x0c);
            _normalKeys.Add(KeyCode.J, 0x0D);
            _normalKeys.Add(KeyCode.K, 0x0E);
            _normalKeys.Add(KeyCode.L, 0x0F);
            _normalKeys.Add(KeyCode.M, 0x10);
            _normalKeys.Add(KeyCode.N, 0x11);
            _normalKeys.Add(KeyCode.O, 0x12);
            _normalKeys.Add(KeyCode.P, 0x13);
            _normalKeys.Add(KeyCode.Q, 0x14);
            _normalKeys.Add(KeyCode.R, 0x15);
            _normalKeys.Add(KeyCode.S, 0x16);
            _normalKeys.Add(KeyCode.T, 0x17);
            _normalKeys.Add(KeyCode.U, 0x18);
            _normalKeys.Add(KeyCode.V, 0x19);
            _normalKeys.Add(KeyCode.W, 0x1A);
            _normalKeys.Add(KeyCode.X, 0x1B);
            _normalKeys.Add(KeyCode.Y, 0x1C);
            _normalKeys.Add(KeyCode.Z, 0x1D);
            _normalKeys.Add(KeyCode.Digit_1, 0x1E);
            _normalKeys.Add(KeyCode.Digit_2, 0x1F);
            _normalKeys.Add(KeyCode.Digit_3, 0x20);
            _normalKeys.Add(KeyCode.Digit_4, 0x21);
            _normalKeys.Add(KeyCode.Digit_5, 0x22);
            _normalKeys.Add(KeyCode.Digit_6, 0x23);
            _normalKeys.Add(KeyCode.Digit_7, 0x24);
            _normalKeys.Add(KeyCode.Digit_8, 0x25);
            _normalKeys.Add(KeyCode.Digit_9, 0x26);
            _normalKeys.Add(KeyCode.Digit_0, 0x27);

            _normalKeys.Add(KeyCode.Enter, 0x28);
            _normalKeys.Add(KeyCode.Escape, 0x29);
            _normalKeys.Add(KeyCode.Backspace, 0x2A);
            _normalKeys.Add(KeyCode.Tab, 0x2B);
            _normalKeys.Add(KeyCode.Space, 0x2C);
            _normalKeys.Add(KeyCode.Minus, 0x2D);
            _normalKeys.Add(KeyCode.Plus, 0x2E);
            _normalKeys.Add(KeyCode.BracketOpen, 0x2F);
            _normalKeys.Add(KeyCode.BracketClose, 0x30);
            _normalKeys.Add(KeyCode.Backslash, 0x31);
            _normalKeys.Add(KeyCode.K42, 0x32);
            _normalKeys.Add(KeyCode.Semicolon, 0x33);
            _normalKeys.Add(KeyCode.SingleQuote, 0x34);
            _normalKeys.Add(KeyCode.Tilde, 0x35);
            _normalKeys.Add(KeyCode.Comma, 0x36);
            _normalKeys.Add(KeyCode.Dot, 0x37);
            _normalKeys.Add(KeyCode.Slash, 0x38);
            _normalKeys.Add(KeyCode.Caps, 0x39);

            _normalKeys.Add(KeyCode.F1, 0x3A);
            _normalKeys.Add(KeyCode.F2, 0x3B);
            _normalKeys.Add(KeyCode.F3, 0x3C);
            _normalKeys.Add(KeyCode.F4, 0x3D);
            _normalKeys.Add(KeyCode.F5, 0x3E);
            _normalKeys.Add(KeyCode.F6, 0x3F);
            _normalKeys.Add(KeyCode.F7, 0x40);
            _normalKeys.Add(KeyCode.F8, 0x41);
            _normalKeys.Add(KeyCode.F9, 0x42);
            _normalKeys.Add(KeyCode.F10, 0x43);
            _normalKeys.Add(KeyCode.F11, 0x44);
            _normalKeys.Add(KeyCode.F12, 0x45);
            _normalKeys.Add(KeyCode.Print, 0x46);
            _normalKeys.Add(KeyCode.Scroll, 0x47);
            _normalKeys.Add(KeyCode.Pause, 0x48);
            _normalKeys.Add(KeyCode.Insert, 0x49);
            _normalKeys.Add(KeyCode.Home, 0x4A);
            _normalKeys.Add(KeyCode.PageUp, 0x4B);
            _normalKeys.Add(KeyCode.Delete, 0x4C);
            _normalKeys.Add(KeyCode.End, 0x4D);
            _normalKeys.Add(KeyCode.PageDown, 0x4E);
            _normalKeys.Add(KeyCode.Right, 0x4F);
            _normalKeys.Add(KeyCode.Left, 0x50);
            _normalKeys.Add(KeyCode.Down, 0x51);
            _normalKeys.Add(KeyCode.Up, 0x52);

            _normalKeys.Add(KeyCode.NumLock, 0x53);
            _normalKeys.Add(KeyCode.Pad_Divide, 0x54);
            _normalKeys.Add(KeyCode.Pad_Multiply, 0x55);
            _normalKeys.Add(KeyCode.Pad_Minus, 0x56);
            _normalKeys.Add(KeyCode.Pad_Plus, 0x57);
            _normalKeys.Add(KeyCode.Pad_Enter, 0x58);
            _normalKeys.Add(KeyCode.Pad_1, 0x59);
            _normalKeys.Add(KeyCode.Pad_2, 0x5A);
            _normalKeys.Add(KeyCode.Pad_3, 0x5B);
            _normalKeys.Add(KeyCode.Pad_4, 0x5C);
            _normalKeys.Add(KeyCode.Pad_5, 0x5D);
            _normalKeys.Add(KeyCode.Pad_6, 0x5E);
            _normalKeys.Add(KeyCode.Pad_7, 0x5F);
            _normalKeys.Add(KeyCode.Pad_8, 0x60);
            _normalKeys.Add(KeyCode.Pad_9, 0x61);
            _normalKeys.Add(KeyCode.Pad_0, 0x62);
            _normalKeys.Add(KeyCode.Pad_Dot, 0x63);
            _normalKeys.Add(KeyCode.K45, 0x64);
            _normalKeys.Add(KeyCode.App, 0x65);
            _normalKeys.Add(KeyCode.KeyboardPower, 0x66);
            _normalKeys.Add(KeyCode.Pad_Equal, 0x67);

            _normalKeys.Add(KeyCode.F13, 0x68);
            _normalKeys.Add(KeyCode.F14, 0x69);
            _normalKeys.Add(KeyCode.F15, 0x6A);
            _normalKeys.Add(KeyCode.F16, 0x6B);
            _normalKeys.Add(KeyCode.F17, 0x6C);
            _normalKeys.Add(KeyCode.F18, 0x6D);
            _normalKeys.Add(KeyCode.F19, 0x6E);
            _normalKeys.Add(KeyCode.F20, 0x6F);
            _normalKeys.Add(KeyCode.F21, 0x70);
            _normalKeys.Add(KeyCode.F22, 0x71);
            _normalKeys.Add(KeyCode.F23, 0x72);
            _normalKeys.Add(KeyCode.F24, 0x73);

            _normalKeys.Add(KeyCode.LCtrl, 0xE0);
            _normalKeys.Add(KeyCode.LShift, 0xE1);
            _normalKeys.Add(KeyCode.LAlt, 0xE2);
            _normalKeys.Add(KeyCode.LWin, 0xE3);
            _normalKeys.Add(KeyCode.RCtrl, 0xE4);
            _normalKeys.Add(KeyCode.RShift, 0xE5);
            _normalKeys.Add(KeyCode.RAlt, 0xE6);
            _normalKeys.Add(KeyCode.RWin, 0xE7);


        }

        /// <summary>
        /// Registers the two lit zones, TopLed1 and TopLogo, that SetLightings turns into the
        /// command's two colours.
        /// </summary>
        private void SetupKeys()
        {
            Keys.Add(new KeyMap(KeyCode.TopLed1, 436, 35, 24, 46));
            Keys.Add(new KeyMap(KeyCode.TopLogo,413, 204, 60, 33, 1,0));
        }

        /// <summary>
        /// After the base stop steps it calls SyncPreset(0), except in upgrade mode or when newer
        /// built-in firmware is pending, the same conditions that blocked setup in OpenDevice.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();
            if (!UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                SyncPreset(0);
        }

        /// <summary>
        /// Fires every second from Start. The elapsed-time check allows no more than one battery
        /// query per second even when ticks bunch up. The query's reply goes to
        /// BatteryCapacityHandler.
        /// </summary>
        void TimerTicked(object state)
        {
            if ((DateTime.Now - dtLastTime).TotalSeconds > 1)
            {
                var cmd = new CMDMSPulsefireDartGetBatteryInfo();
                cmd.Handler = BatteryCapacityHandler;
                base.AddCommand(cmd);
                dtLastTime = DateTime.Now;
            }
        }
        System.Threading.Timer _timer;
        public override void Start()
        {
            base.Start();

            // Due time 0 means the first tick comes at once after the base start; the period is
            // one second.
            _timer = new System.Threading.Timer(TimerTicked, null, new TimeSpan(0), new TimeSpan(0, 0, 1));
        }

        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);

            // Disposing and clearing the timer stops battery polling; a later Start creates a new
            // one.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Queues a lighting command with none of its colour or brightness fields set, through the
        /// gated AddCommand.
        /// </summary>
        public override void SetAllLEDOff()
        {
            CMDMSPulsefireDartShowLighting cmd = new CMDMSPulsefireDartShowLighting();
            AddCommand(cmd);
        }

        /// <summary>
        /// Matches the 65-byte inputBuffer used for replies.
        /// </summary>
        public override byte[] CreateBuffer()
        {
            return new byte[65];
        }

        private void InitProfile(ProfilePulsefireDart profile, Dictionary<byte, Macro> macros)
        {
            lock (this)
            {
                var preset = Preset;
                if (preset == null) return;
            }
        }

        /// <summary>
        /// Derives which buttons cycle DPI from the active preset, or from the base preset when the
        /// mouse uses base assignments. It then stores them in DPIToggleButtons and queues the
        /// assignment command for that mouse setting.
        /// </summary>
        public override void ApplyKeyAssignments()
        {
            base.ApplyKeyAssignments();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null) return;
            if (preset.Mouse.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }


            bool defaultDPIKeyAssigned = false;
            List<byte> toggles = new List<byte>();
            // The masks added here are the same bits Device_InputReportReceived reads from byte 8:
            // middle 0x04, forward 0x08, back 0x10, DPI 0x20.
            foreach (var a in preset.Mouse.Assignments)
            {
                if (a.AssignmentType == AssignmentType.MouseFunction &&
                    a.MouseFunction == MouseFunctionType.DPI)
                {
                    if (a.Key == KeyCode.MouseButtonMiddle)
                    {
                        toggles.Add(0x04);
                    }
                    if (a.Key == KeyCode.MouseButtonForward)
                    {
                        toggles.Add(0x08);
                    }
                    if (a.Key == KeyCode.MouseButtonBack)
                    {
                        toggles.Add(0x10);
                    }

                    if (a.Key == KeyCode.MouseButtonDPI)
                    {
                        toggles.Add(0x20);
                    }
                }
                // A valid assignment on the DPI button ends the scan, so assignments after it are
                // not examined, and the default 0x20 toggle is not added. For example, with middle
                // set to the DPI function and then a valid macro on the DPI button, toggles ends
                // as {0x04}.
                if (a.Key == KeyCode.MouseButtonDPI && Utils.IsValidKeyAssignment(a, preset.Mouse.Macros))
                {
                    defaultDPIKeyAssigned = true;
                    break;
                }
            }
            if (!defaultDPIKeyAssigned)
            {
                toggles.Add(0x20);
            }
            // The list is replaced as a whole after the scan, so an empty toggles list leaves no
            // DPI toggle buttons.
            DPIToggleButtons.Clear();
            DPIToggleButtons.AddRange(toggles);

            var cmd = new CMDMSPulsefireDartApplyKeyAssignment();
            cmd.Setting = preset.Mouse;
            AddCommand(cmd);
        }

        /// <summary>
        /// Queues the full settings set in a fixed order: lighting commands cleared, then key
        /// assignments, macros, sensor DPIs and the battery threshold. Nothing is sent without a
        /// preset, in upgrade mode, or when newer firmware is pending.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null) return;

            if (UpgradeMode) return;
            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this)) return;

            ClearLightingCommands();

            ApplyKeyAssignments();
            ApplyMacros();
            ApplySensorDPIs();
            // The threshold comes from the shared settings that the constructor clamped, truncated
            // to a byte.
            ApplyLowBatteryThreshold((byte)ValriRex.Model.Settings.Instance.LowBatteryThreshold);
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

        /// <summary>
        /// LowBatteryThreshold is updated even when AddCommand drops the command, so SetLightings
        /// uses the new value either way.
        /// </summary>
        public override void ApplyLowBatteryThreshold(int threshold)
        {
            base.ApplyLowBatteryThreshold(threshold);

            CMDMSPulsefireDartLowBatteryThreshold cmd = new CMDMSPulsefireDartLowBatteryThreshold
            {
                Threshold = (byte)threshold,
                Skip = true
            };
            AddCommand(cmd);

            LowBatteryThreshold = threshold;
        }

        public override void ApplyMacros()
        {
            base.ApplyMacros();
        }

        /// <summary>
        /// Queues the DPI command with the active preset's mouse settings; without a preset nothing
        /// is sent.
        /// </summary>
        public override void ApplySensorDPIs()
        {
            base.ApplySensorDPIs();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null) return;
            var cmd = new CMDMSPulsefireDartApplyDPISettings();
            cmd.Setting = preset.Mouse;
            AddCommand(cmd);
        }

        public override void ApplyPollingRate()
        {
            base.ApplyPollingRate();

            Preset preset = null;
            lock(this)
            {
                preset = Preset;
            }
            if (preset == null) return;

            CMDMSPulsefireDartSetPollingRate cmd = new CMDMSPulsefireDartSetPollingRate();
            // Maps the stored rate to the device code: 8→0, 4→1, 2→2, 1→3. Any other value leaves
            // the command's default PollingRate.
            if (preset.Mouse.PollingRate == 8)
            {
                cmd.PollingRate = (byte)0;
            }
            if (preset.Mouse.PollingRate == 4)
            {
                cmd.PollingRate = (byte)1;
            }
            if (preset.Mouse.PollingRate == 2)
            {
                cmd.PollingRate = (byte)2;
            }
            if (preset.Mouse.PollingRate == 1)
            {
                cmd.PollingRate = (byte)3;
            }

             AddCommand(cmd);
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            ApplyEffects();
        }

        /// <summary>
        /// Builds one lighting command carrying the settings brightness and the colours of the
        /// TopLed1 and TopLogo keys, read under the keys list's lock.
        /// </summary>
        public override void SetLightings(IList<KeyMap> keys)
        {
            CMDMSPulsefireDartShowLighting cmd = new CMDMSPulsefireDartShowLighting();
            cmd.Brightness = (byte)ValriRex.Model.Settings.Instance.MouseBrightness;

            lock (keys)
            {
                foreach (var key in keys)
                {
                    if (key.Key == KeyCode.TopLed1)
                    {
                        cmd.WheelColor = key.Color;
                    }
                    if (key.Key == KeyCode.TopLogo)
                    {
                        cmd.LogoColor = key.Color;
                    }
                }
            }
            // Sent only when the battery is above the threshold or the mouse is wire charging, and
            // never while wireless charging. With Battery 10, threshold 15 and not charging, the
            // frame is skipped. With Battery 80 but wireless charging, it is also skipped.
            if (Battery > LowBatteryThreshold || ChargingStatus == ValriRex.Devices.ChargingStatus.WireCharging)
            {
                if (ChargingStatus != ValriRex.Devices.ChargingStatus.WirelessCharging)
                {
                    AddCommand(cmd);
                }
            }
        }

        /// <summary>
        /// Each rendered frame becomes one lighting command built from Keys.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);

            SetLightings(Keys);
        }

        /// <summary>
        /// Turns the preset's first mouse effect, from the base preset when configured, into one
        /// built-in-effect command. That command and a sync command go out as one collection whose
        /// handler is OnPresetSynced.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            Preset preset = GetSafePreset();
            if (preset == null) return;
            HXCommandCollection<CMDMSPulsefireDartBase> cmds = new HXCommandCollection<CMDMSPulsefireDartBase>();

            if (preset.Mouse.UseBaseEffects)
            {
                preset = Preset.BasePreset;
            }

            CMDMSPulsefireDartBuiltinEffect eff = new CMDMSPulsefireDartBuiltinEffect();
            // 0x40 stays as the effect type when the preset has no mouse effects.
            eff.EffectType = (byte)0x40;
            eff.Brightness = (byte)ValriRex.Model.Settings.Instance.MouseBrightness;
            if (preset.Mouse.Effects.Count > 0)
            {
                var effect = preset.Mouse.Effects[0];

                double speedRange = effect.MaxInterval - effect.MinInterval;
                // Scales the speed to 0..0x40. With MinInterval 10, MaxInterval 110 and Speed 60,
                // the result is (60−10)/100×64 = 32. Values outside the interval clamp to 0 or 64.
                var speed = (double)(effect.Speed - effect.MinInterval) / speedRange * 0x40;
                if (speed > 0x40)
                {
                    speed = 0x40;
                }
                if (speed < 0)
                {
                    speed = 0;
                }
                eff.Speed = (byte)speed;
                lock (effect.SelectedLightings)
                {
                    foreach (var item in effect.SelectedLightings)
                    {
                        // Row 0 gives Color1 and row 1 gives Color2. The colour-type switch below
                        // overwrites both for Solid, Gradiential and TwoSolid.
                        if (item.Y == 0)
                        {
                            eff.Color1 = item.Color;
                        }
                        if (item.Y == 1)
                        {
                            eff.Color2 = item.Color;
                        }
                    }
                }
                // The base type codes are solid 0, cycle 16, breathing 32 and fade 48; the low
                // bits are OR'd in by the colour switch.
                switch (effect.Type)
                {
                    case MouseEffectType.LoopedBreathing:
                        eff.EffectType = 32;
                        break;
                    case MouseEffectType.LoopedCycle:
                        eff.EffectType = 16;
                        break;
                    case MouseEffectType.LoopedSolid:
                        eff.EffectType = 0;
                        break;
                    case MouseEffectType.TriggeredFade:
                        eff.EffectType = 48;
                        break;
                }
                switch (effect.Color.Type)
                {
                    case ColorType.Solid:
                        eff.Color1 = effect.Color.GetSolidColor();
                        eff.Color2 = effect.Color.GetSolidColor();
                        break;
                    // Gradiential reads Colors[0] and Colors[1], so the colour needs at least two
                    // entries. TriggeredFade becomes 48|3 = 51, and cycle or breathing get |2, for
                    // example 16|2 = 18.
                    case ColorType.Gradiential:
                        eff.Color1 = effect.Color.Colors[0].Color;
                        eff.Color2 = effect.Color.Colors[1].Color;
                        if (effect.Type == MouseEffectType.TriggeredFade)
                        {
                            eff.EffectType |= 3;
                        }
                        if (effect.Type == MouseEffectType.LoopedCycle || effect.Type == MouseEffectType.LoopedBreathing)
                        {
                            eff.EffectType |= 2;
                        }
                        break;
                    case ColorType.TwoSolid:
                        eff.Color1 = effect.Color.Colors[0].Color;
                        eff.Color2 = effect.Color.Colors[1].Color;
                        // With two solid colours, only cycle and breathing are marked, by |1; for
                        // example breathing becomes 33.
                        if (effect.Type == MouseEffectType.LoopedCycle || effect.Type == MouseEffectType.LoopedBreathing)
                        {
                            eff.EffectType |= 1;
                        }
                        break;
                }
                // Random colour on TriggeredFade sets the same low bits as a gradient fade: 48|3 =
                // 51.
                if (effect.Color.IsRandom && effect.Type == MouseEffectType.TriggeredFade)
                {
                    eff.EffectType |= 3;
                }
            }
            cmds.AddCommand(eff);
            // The sync command is always queued last, after the built-in effect, so progress and
            // completion are reported for the whole batch.
            var sync = new CMDMSPulsefireDartSync();
            // Reports sync progress through OnUpdateSyncProgress.
            sync.Handler = OnUpdateSyncProgress;
            cmds.AddCommand(sync);
            cmds.Handler = OnPresetSynced;
            // Goes through the gated AddCommand, so nothing is synced while disconnected or when a
            // firmware update is needed.
            AddCommand(cmds);
        }
    }
}
