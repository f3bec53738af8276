using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using ValriRex.Analytics;
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Common.Native;
using ValriRex.Devices.Headset;
using ValriRex.Devices.Universals;
using ValriRex.Devices.Universals.Commands;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Effects;
using ValriRex.Model;

namespace ValriRex.Devices
{
    /// <summary>
    /// Base of every device. Holds identity and state, the HID endpoints, the command queue that
    /// runs HXCommandBase objects one by one on a worker thread, and the effect engine whose frames
    /// go to RenderFrameToDevice. A simulator (IsSimulator) has no HID endpoint: report I/O does
    /// nothing and acks succeed at once.
    /// </summary>
    public abstract class SelviTecDevice
    {
        public enum ControlBySoftware
        {
            NGENUITY,
            OLS
        }

        /// <summary>
        /// Length of a report buffer when no HID endpoint is open (simulator).
        /// </summary>
        private const int SIMULATOR_REPORT_LENGTH = 65;

        protected List<HXCommandBase> Commands = new List<HXCommandBase>();
        protected bool _stopping;
        protected EffectEngine _effectEngine;
        protected CommandsEngine _queueEngine;
        protected bool batteryThresholdNotified;
        protected bool battery5PercentageNotified;

        private readonly AutoResetEvent _commandSignal = new AutoResetEvent(false);
        private readonly ManualResetEvent _ack = new ManualResetEvent(true);
        private Thread _commandThread;
        private bool _commandsPaused;
        private bool _commandsShutdown;
        private bool _connected;
        private bool _sleeping;
        private int _battery;
        private ChargingStatus _chargingStatus;
        private bool _upgradeMode;
        private CancellationTokenSource _audioTest;

        public SelviTecDevice()
        {
            _effectEngine = new EffectEngine();
            Keys = new List<KeyMap>();
            FnKeys = new List<KeyMap>();
            FunctionLockColor = Color.ThemeColor;
            UpdateDeviceList = new List<uint>();
            ExtraProperties = new Dictionary<int, long>();
            AudioDevices = new List<MMDevice>();
            SyncedPresets = new Dictionary<int, Guid>();
            ControlBy = ControlBySoftware.NGENUITY;
            FramePerSecond = 30;
            UIFramePerSecond = 30;
            MaxSyncFrameCount = 100;
            IOTimeout = 1000;
            ProfileSlots = 1;
            LowBatteryThreshold = 15;
            LowBatteryThresholdMin = 5;
            LowBatteryThresholdMax = 25;
            DriverInstallationState = DriverInstallationState.NotInstalled;
        }

        #region events
        public event TypedEventHandler<object, int> BatteryUpdated;
        public event TypedEventHandler<object, int> BrightnessLevelChanged;
        public event TypedEventHandler<object, ChargingStatus> ChargingStatusChanged;
        public event TypedEventHandler<object, bool> ConnectedStatusChanged;
        public event TypedEventHandler<object, object> ControlByUpdateUI;
        public event TypedEventHandler<object, bool> DevicePaired;
        public event TypedEventHandler<object, bool> FunctionLockStatusChanged;
        public event TypedEventHandler<object, bool> GameModeChanged;
        public event TypedEventHandler<object, KeyEventAgrs> KeyReceived;
        public event TypedEventHandler<string, List<KeyMap>> LightsChanged;
        public event TypedEventHandler<object, int> MouseDPILevelChanged;
        public event TypedEventHandler<object, int> OnboardProfileChanged;
        public event TypedEventHandler<object, bool> SleepingStatusChanged;
        public event TypedEventHandler<object, int> SyncProgressUpdated;
        public event TypedEventHandler<MMDevice, SelviTecDevice> AudioDeviceConnected;
        public event TypedEventHandler<AudioDeviceType, bool> AudioDeviceMuted;
        public event TypedEventHandler<AudioDeviceType, float> AudioDeviceVolumeUpdated;
        public event TypedEventHandler<AudioDeviceType, float> AudioDeviceMeterUpdated;
        public event TypedEventHandler<SelviTecDevice, float> AudioDeviceTestProgressUpdated;
        #endregion

        #region identity and state
        public Guid ID { get; } = Guid.NewGuid();
        public SelviTecDeviceType DeviceType { get; set; }
        public SelviTecDeviceModel Model { get; set; }
        public string Name { get; set; }
        public string DeviceID { get; set; }
        public string NotificationDeviceID { get; set; }
        public string SecondaryDeviceID { get; set; }
        public string DFUDeviceID { get; set; }
        public string UniqueID { get; set; }
        public ushort VendorID { get; set; }
        public ushort ProductID { get; set; }
        public ushort Version { get; protected set; }
        public string RequiredVersions { get; set; }
        public int PairID { get; set; }
        public bool IsSimulator { get; set; }
        public bool CanLink { get; set; }
        public bool Linked { get; set; }
        public int ProfileSlots { get; set; }
        public byte CurrentPresetID { get; set; }
        public Dictionary<int, Guid> SyncedPresets { get; private set; }
        public ControlBySoftware ControlBy { get; set; }
        public Preset Preset { get; set; }
        public ColorSkins ColorSkin { get; set; }
        public int CountryCode { get; set; }
        public bool GameMode { get; set; }
        public byte AutoPowerOff { get; set; }
        public bool Busy { get; set; }
        public bool Synchronizing { get; set; }
        public bool ProductNeedUpdate { get; set; }
        public bool DFUNeedReboot { get; set; }
        public bool IsWirelessProduct { get; set; }
        public bool IsDongle { get; set; }
        public bool Pairing { get; set; }
        public int IOTimeout { get; set; }
        public int FramePerSecond { get; set; }
        public int UIFramePerSecond { get; set; }
        public int MaxSyncFrameCount { get; set; }
        public List<KeyMap> Keys { get; private set; }
        public List<KeyMap> FnKeys { get; private set; }
        public Color FunctionLockColor { get; set; }
        public List<uint> UpdateDeviceList { get; private set; }
        public Dictionary<int, long> ExtraProperties { get; private set; }
        public List<MMDevice> AudioDevices { get; private set; }
        public DriverInstallationState DriverInstallationState { get; set; }
        public bool DriverActivated { get; set; }
        public bool CapKeyAssignments { get; set; }
        public bool CapMacros { get; set; }
        public bool CapPollingRate { get; set; }
        public bool CapSensorDPIs { get; set; }
        public bool CapLowBatteryThreshold { get; set; }
        public int LowBatteryThreshold { get; set; }
        public int LowBatteryThresholdMin { get; set; }
        public int LowBatteryThresholdMax { get; set; }
        public float SoundVolume { get; set; }
        public float MicrophoneVolume { get; set; }
        public float SidetoneVolume { get; set; }
        public bool SoundMuted { get; set; }
        public bool MicrophoneMuted { get; set; }
        public virtual bool SidetoneMuted { get; set; }

        public HidDevice Device { get; protected set; }
        public HidDevice NotificationDevice { get; protected set; }
        public HidDevice SecondaryDevice { get; protected set; }

        public EffectEngine Engine
        {
            get { return _effectEngine; }
        }

        /// <summary>
        /// Raises ConnectedStatusChanged when the value changes.
        /// </summary>
        public bool Connected
        {
            get { return _connected; }
            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    ConnectedStatusChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Raises SleepingStatusChanged when the value changes.
        /// </summary>
        public bool Sleeping
        {
            get { return _sleeping; }
            set
            {
                if (_sleeping != value)
                {
                    _sleeping = value;
                    SleepingStatusChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Raises BatteryUpdated on every change.
        /// </summary>
        public int Battery
        {
            get { return _battery; }
            set
            {
                if (_battery != value)
                {
                    _battery = value;
                    BatteryUpdated?.Invoke(this, value);
                }
            }
        }

        public ChargingStatus ChargingStatus
        {
            get { return _chargingStatus; }
            set
            {
                if (_chargingStatus != value)
                {
                    _chargingStatus = value;
                    ChargingStatusChanged?.Invoke(this, value);
                }
            }
        }

        public virtual bool UpgradeMode
        {
            get { return _upgradeMode; }
            protected set { _upgradeMode = value; }
        }

        /// <summary>
        /// True once the main endpoint is open; a simulator is always open.
        /// </summary>
        public virtual bool IsOpened
        {
            get { return IsSimulator || (Device != null && Device.IsValid); }
        }

        /// <summary>
        /// True when every endpoint the device needs is open; devices with a second endpoint
        /// override it.
        /// </summary>
        protected virtual bool DeviceIsReady
        {
            get { return IsOpened; }
        }

        /// <summary>
        /// The centre lists a device only when this is true.
        /// </summary>
        public bool IsValidDevice
        {
            get { return IsSimulator || IsOpened || UpgradeMode; }
        }

        /// <summary>
        /// The base class needs no audio processing object.
        /// </summary>
        internal virtual bool NeedDTSAPO
        {
            get { return false; }
        }
        #endregion

        #region identity helpers
        public void SetVIDPID(ushort vid, ushort pid)
        {
            VendorID = vid;
            ProductID = pid;
        }

        /// <summary>
        /// Renames the device once its model is known. A device type that names nothing itself gets
        /// the model's display name.
        /// </summary>
        public void UpdateID()
        {
            UpdateName();
            if (string.IsNullOrEmpty(Name))
            {
                Name = SelviTecCenter.Center.GetNewDeviceName(Model.GetDisplayName());
            }
        }

        /// <summary>
        /// Gives the name reserved before back to the centre; device types then reserve theirs.
        /// </summary>
        public virtual void UpdateName()
        {
            if (!string.IsNullOrEmpty(Name))
            {
                SelviTecCenter.Center.RemoveDeviceName(Name);
                Name = null;
            }
        }

        /// <summary>
        /// True when the id is one of this device's endpoints: they all carry its vendor and product ID.
        /// </summary>
        public virtual bool IsDevice(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }
            if (Utils.ParseVIDPID(deviceId, out ushort vid, out ushort pid) && vid == VendorID && pid == ProductID)
            {
                return true;
            }
            return string.Equals(deviceId, DeviceID, StringComparison.OrdinalIgnoreCase)
                || string.Equals(deviceId, NotificationDeviceID, StringComparison.OrdinalIgnoreCase)
                || string.Equals(deviceId, SecondaryDeviceID, StringComparison.OrdinalIgnoreCase)
                || string.Equals(deviceId, DFUDeviceID, StringComparison.OrdinalIgnoreCase);
        }

        public string GetDeviceTitle()
        {
            return SelviTecDeviceUtils.GetDeviceTitle(this);
        }
        #endregion

        #region endpoints
        public virtual void OpenDevice(string deviceId)
        {
            DeviceID = deviceId;
            if (IsSimulator)
            {
                return;
            }
            Device = HidDevice.FromId(deviceId);
            if (Device != null)
            {
                Version = Device.Version;
            }
        }

        public virtual void OpenNotification(string deviceId)
        {
            NotificationDeviceID = deviceId;
            if (IsSimulator)
            {
                return;
            }
            NotificationDevice = HidDevice.FromId(deviceId, Win32API.GENERIC_READ);
            if (NotificationDevice != null)
            {
                OpenNotificationTunnel();
            }
        }

        public virtual void OpenSecondaryDevice(string deviceId)
        {
            SecondaryDeviceID = deviceId;
            if (IsSimulator)
            {
                return;
            }
            SecondaryDevice = HidDevice.FromId(deviceId);
        }

        /// <summary>
        /// Input reports of the notification endpoint, or of the main one when the device has a
        /// single endpoint, go to OnDeviceInputReportReceived.
        /// </summary>
        public void OpenNotificationTunnel()
        {
            var endpoint = NotificationDevice ?? Device;
            if (endpoint != null)
            {
                endpoint.InputReportReceived -= NotificationDevice_InputReportReceived;
                endpoint.InputReportReceived += NotificationDevice_InputReportReceived;
            }
        }

        private void NotificationDevice_InputReportReceived(HidDevice sender, byte[] buffer)
        {
            OnDeviceInputReportReceived(buffer);
        }

        /// <summary>
        /// Opens the single endpoint of a universal-protocol device. In DFU mode the id is kept as
        /// the DFU endpoint and the device stays in upgrade mode.
        /// </summary>
        public bool OpenUniversalDevice(string deviceId, bool dfu)
        {
            if (dfu)
            {
                DFUDeviceID = deviceId;
                UpgradeMode = true;
            }
            OpenDevice(deviceId);
            return IsOpened;
        }

        /// <summary>
        /// A universal device set up from its single endpoint: the notification tunnel runs on the
        /// same path, and its commands go to the queue engine, started here.
        /// </summary>
        public void OpenMousePulsefireHaste2Wireless(string deviceId)
        {
            OpenDevice(deviceId);
            if (IsOpened)
            {
                StartCommandsQueueEngine();
            }
        }

        public void InitUniversalDevice()
        {
            if (!UpgradeMode)
            {
                InitDevice();
            }
        }

        public void SetDfuUpgrade()
        {
            UpgradeMode = true;
            ProductNeedUpdate = true;
        }

        /// <summary>
        /// Reads the device information and marks the product for update when its firmware is
        /// older than the bundled one.
        /// </summary>
        public async Task CheckNewFirmwareAvailable(IUniversalDevice device)
        {
            try
            {
                var info = await device.GetDeviceInformationAsync();
                if (info != null && SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                {
                    ProductNeedUpdate = true;
                }
            }
            catch (Exception ex)
            {
                AnalyticsCenter.ReportException("CheckNewFirmwareAvailable", ex);
            }
        }

        public void CloseDevice()
        {
            CloseMainDevice();
            try
            {
                NotificationDevice?.Close();
                SecondaryDevice?.Close();
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.ToString());
            }
            NotificationDevice = null;
            SecondaryDevice = null;
        }

        public void CloseMainDevice()
        {
            try
            {
                Device?.Close();
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.ToString());
            }
            Device = null;
        }
        #endregion

        #region report I/O
        /// <summary>
        /// A report buffer of the device's feature (else output) report length.
        /// </summary>
        public virtual byte[] CreateBuffer()
        {
            if (Device == null)
            {
                return new byte[SIMULATOR_REPORT_LENGTH];
            }
            var length = Device.FeatureReportByteLength > 0 ? Device.FeatureReportByteLength : Device.OutputReportByteLength;
            return new byte[length];
        }

        public bool SetFeatureReport(byte[] buffer)
        {
            if (IsSimulator || Device == null)
            {
                return IsSimulator;
            }
            return Device.SetFeatureReport(buffer);
        }

        public virtual byte[] GetFeatureReport()
        {
            return GetFeatureReport(0);
        }

        public byte[] GetFeatureReport(byte reportId)
        {
            if (IsSimulator || Device == null)
            {
                var buffer = CreateBuffer();
                buffer[0] = reportId;
                return buffer;
            }
            return Device.GetFeatureReport(reportId);
        }

        public virtual void SetOutputReport(byte[] buffer)
        {
            if (IsSimulator || Device == null)
            {
                return;
            }
            Device.SetOutputReport(buffer);
        }

        public virtual void SetOutputReport(int cmd, byte[] buffer)
        {
            SetOutputReport(buffer);
        }

        public virtual byte[] GetInputReport()
        {
            if (IsSimulator || Device == null)
            {
                return CreateBuffer();
            }
            return Device.GetInputReport();
        }

        public virtual byte[] GetInputReport(int cmd)
        {
            return GetInputReport();
        }

        /// <summary>
        /// Arms the ack that the next EchoAck releases.
        /// </summary>
        public virtual void RequestAck()
        {
            _ack.Reset();
        }

        public virtual bool WaitAck()
        {
            return WaitAck(IOTimeout);
        }

        public bool WaitAck(int timeout)
        {
            if (IsSimulator)
            {
                return true;
            }
            return _ack.WaitOne(timeout);
        }

        public virtual void EchoAck()
        {
            _ack.Set();
        }

        /// <summary>
        /// An Acknowledge report carries the acked request's report and sub-report IDs in bytes 2
        /// and 3 and its result in byte 4 (0 = success).
        /// </summary>
        public async Task SetCommandsAck(byte[] buffers)
        {
            if (_queueEngine == null || buffers == null || buffers.Length < 5)
            {
                return;
            }
            var ack = new ResponseAck
            {
                ReportID = buffers[2],
                SubReportID = buffers[3],
                Result = buffers[4] == 0 ? AckResult.Success : AckResult.Failure
            };
            await _queueEngine.SetCommandAckAsync(ack);
        }

        protected virtual void OnDeviceInputReportReceived(byte[] buffer)
        {
        }
        #endregion

        #region command queue
        /// <summary>
        /// Queues a command and wakes the worker. Commands of the universal protocol go to the
        /// queue engine once it runs.
        /// </summary>
        protected void AddCommandInternal(HXCommandBase cmd)
        {
            if (cmd == null)
            {
                return;
            }
            if (_queueEngine != null && cmd is UniversalCMDBase universalCmd)
            {
                _queueEngine.AddCommand(universalCmd);
                return;
            }
            lock (Commands)
            {
                Commands.Add(cmd);
            }
            if (!_commandsShutdown)
            {
                StartCommandTask();
            }
            _commandSignal.Set();
        }

        /// <summary>
        /// Drops queued lighting commands (HXCommandDummyShowLighting).
        /// </summary>
        public virtual void ClearLightingCommands()
        {
            lock (Commands)
            {
                Commands.RemoveAll(o => o is HXCommandDummyShowLighting);
            }
        }

        /// <summary>
        /// Another program owns the device: queued commands are dropped and no new one runs until
        /// SetupDevice or Start.
        /// </summary>
        public void PauseCommandTask()
        {
            _commandsPaused = true;
            lock (Commands)
            {
                Commands.Clear();
            }
        }

        public void StartCommandsQueueEngine()
        {
            if (_queueEngine == null)
            {
                _queueEngine = new CommandsEngine();
            }
            _queueEngine.Start(this);
        }

        private void StartCommandTask()
        {
            lock (_commandSignal)
            {
                if (_commandThread != null && _commandThread.IsAlive)
                {
                    return;
                }
                _commandThread = new Thread(ProcessCommands) { IsBackground = true, Name = "Commands " + Model };
                _commandThread.Start();
            }
        }

        /// <summary>
        /// Runs the queue in order. A command marked Skip is dropped when a later command of the
        /// same type is queued behind it. Delay is waited after the command. The loop ends when
        /// Stop has asked for it and the queue is empty, then the endpoints are closed.
        /// </summary>
        private void ProcessCommands()
        {
            while (true)
            {
                HXCommandBase cmd = null;
                lock (Commands)
                {
                    if (Commands.Count > 0 && (!_commandsPaused || Commands[0].Force))
                    {
                        cmd = Commands[0];
                        Commands.RemoveAt(0);
                        if (cmd.Skip && !cmd.Force && Commands.Any(o => o.GetType() == cmd.GetType()))
                        {
                            continue;
                        }
                    }
                }

                if (cmd == null)
                {
                    if (_commandsShutdown)
                    {
                        break;
                    }
                    _commandSignal.WaitOne(100);
                    continue;
                }

                try
                {
                    cmd.Execute(this);
                    if (cmd.ResetLighting && !_stopping)
                    {
                        SetLightings(Keys);
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteLine($"{Model} command {cmd.GetType().Name} failed: {ex.Message}");
                }

                if (cmd.Delay > 0)
                {
                    Thread.Sleep(cmd.Delay);
                }
            }
            CloseDevice();
        }
        #endregion

        #region lifecycle
        /// <summary>
        /// Sends the settings and starts the effects, unless a firmware upgrade is due.
        /// </summary>
        protected virtual void InitDevice()
        {
            if (!UpgradeMode)
            {
                ApplyBasicSettings();
                StartEffectEngine();
            }
        }

        /// <summary>
        /// Runs once every endpoint is open: commands run again (unless another program owns the
        /// device) and the device is initialised.
        /// </summary>
        public virtual void SetupDevice()
        {
            _commandsPaused = ControlBy == ControlBySoftware.OLS;
            _commandsShutdown = false;
            _stopping = false;
            StartCommandTask();
            InitDevice();
        }

        /// <summary>
        /// A simulated device: it is always connected, has a full battery and plays effects.
        /// </summary>
        public virtual void SetupSimulator()
        {
            IsSimulator = true;
            if (string.IsNullOrEmpty(DeviceID))
            {
                DeviceID = "simulator#" + Model.ToString().ToLowerInvariant();
            }
            UpdateID();
            Connected = true;
            Battery = 100;
            Engine.DeviceModel = Model;
            Start();
        }

        public virtual void Start()
        {
            _stopping = false;
            _commandsPaused = ControlBy == ControlBySoftware.OLS;
            _commandsShutdown = false;
            StartCommandTask();
            if (!UpgradeMode)
            {
                StartEffectEngine();
            }
        }

        /// <summary>
        /// Runs on every device before any Stop: the effects stop and queued lighting is dropped,
        /// so the commands queued from here on (e.g. a preset sync) run alone.
        /// </summary>
        public virtual void PreStop()
        {
            _stopping = true;
            StopEffectEngine();
            ClearLightingCommands();
        }

        /// <summary>
        /// Stops the effects and the queue; the queued commands still run, then the endpoints
        /// close. With waitUntilStopped the call returns once that is done.
        /// </summary>
        public virtual void Stop(bool waitUntilStopped)
        {
            _stopping = true;
            StopEffectEngine();
            _queueEngine?.Stop();
            _commandsShutdown = true;
            _commandSignal.Set();

            var thread = _commandThread;
            if (thread == null || !thread.IsAlive)
            {
                CloseDevice();
            }
            else if (waitUntilStopped && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Starts the effects, unless another program owns the device's lighting.
        /// </summary>
        public void StartEffectEngine()
        {
            if (ControlBy == ControlBySoftware.OLS)
            {
                return;
            }
            _effectEngine.DeviceModel = Model;
            _effectEngine.FPS = FramePerSecond;
            _ = _effectEngine.Start(OnFrameRendered);
        }

        public void StopEffectEngine()
        {
            _effectEngine.Stop();
        }

        private void OnFrameRendered(List<LightingItem> items)
        {
            if (!Linked)
            {
                RenderFrameToDevice(items);
            }
        }

        /// <summary>
        /// Copies each lighting onto the key at its column and row (keys with no lighting go
        /// dark) and tells the UI. Devices then send Keys.
        /// </summary>
        protected virtual void RenderFrameToDevice(List<LightingItem> items)
        {
            lock (Keys)
            {
                foreach (var key in Keys)
                {
                    var item = items.FirstOrDefault(o => o.X == key.Column && o.Y == key.Row);
                    key.Color = item != null ? item.Color : Color.FromRGB(0, 0, 0);
                }
            }
            LightsChanged?.Invoke(DeviceID, Keys);
        }

        protected virtual void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            Synchronizing = true;
        }

        public virtual void ResetToDefault()
        {
            ApplyPresetAndEffects(GetSafePreset());
        }
        #endregion

        #region persistence
        /// <summary>
        /// The block read back by Deserialize, in the same order. Subclasses append after it.
        /// </summary>
        public virtual void Serialize(BinaryWriter bw)
        {
            bw.Write(DeviceID ?? string.Empty);
            bw.Write(NotificationDeviceID ?? string.Empty);
            bw.Write((int)DeviceType);
            bw.Write((int)Model);
            bw.Write(Name ?? string.Empty);
            bw.Write(VendorID);
            bw.Write(ProductID);
            bw.Write(Version);
            bw.Write(IsSimulator);
            bw.Write(UpgradeMode);
            bw.Write(Connected);
            bw.Write(Sleeping);
            bw.Write(Battery);
            bw.Write((int)ChargingStatus);
            bw.Write(LowBatteryThreshold);
            bw.Write(LowBatteryThresholdMin);
            bw.Write(LowBatteryThresholdMax);
            bw.Write(CanLink);
            bw.Write(Linked);
            bw.Write(ProfileSlots);
            bw.Write(CurrentPresetID);
            bw.Write((int)ColorSkin);
            bw.Write(CountryCode);
            bw.Write((int)ControlBy);
            bw.Write(CapKeyAssignments);
            bw.Write(CapMacros);
            bw.Write(CapPollingRate);
            bw.Write(CapSensorDPIs);
            bw.Write(CapLowBatteryThreshold);
            lock (Keys)
            {
                Keys.SerializePersistObjects(bw);
            }
        }

        public virtual void Deserialize(BinaryReader br, int version)
        {
            DeviceID = br.ReadString();
            NotificationDeviceID = br.ReadString();
            DeviceType = (SelviTecDeviceType)br.ReadInt32();
            Model = (SelviTecDeviceModel)br.ReadInt32();
            Name = br.ReadString();
            VendorID = br.ReadUInt16();
            ProductID = br.ReadUInt16();
            Version = br.ReadUInt16();
            IsSimulator = br.ReadBoolean();
            UpgradeMode = br.ReadBoolean();
            Connected = br.ReadBoolean();
            Sleeping = br.ReadBoolean();
            Battery = br.ReadInt32();
            ChargingStatus = (ChargingStatus)br.ReadInt32();
            LowBatteryThreshold = br.ReadInt32();
            LowBatteryThresholdMin = br.ReadInt32();
            LowBatteryThresholdMax = br.ReadInt32();
            CanLink = br.ReadBoolean();
            Linked = br.ReadBoolean();
            ProfileSlots = br.ReadInt32();
            CurrentPresetID = br.ReadByte();
            ColorSkin = (ColorSkins)br.ReadInt32();
            CountryCode = br.ReadInt32();
            ControlBy = (ControlBySoftware)br.ReadInt32();
            CapKeyAssignments = br.ReadBoolean();
            CapMacros = br.ReadBoolean();
            CapPollingRate = br.ReadBoolean();
            CapSensorDPIs = br.ReadBoolean();
            CapLowBatteryThreshold = br.ReadBoolean();
            lock (Keys)
            {
                Keys.Clear();
                Keys.DeserializePersistObjects(br, version);
            }
        }
        #endregion

        #region presets and effects
        /// <summary>
        /// The preset applied to the device, else the current one, else the base preset.
        /// </summary>
        public Preset GetSafePreset()
        {
            var preset = Preset;
            if (preset == null)
            {
                preset = ValriRex.Model.Preset.CurrentPreset ?? ValriRex.Model.Preset.BasePreset;
            }
            return preset;
        }

        public void SetupPreset(Preset preset)
        {
            if (preset != null)
            {
                ApplyPresetAndEffects(preset);
            }
        }

        public virtual void ApplyPreset(Preset preset)
        {
            lock (this)
            {
                Preset = preset;
            }
        }

        public virtual void ApplyPresetAndEffects(Preset preset)
        {
            ApplyPreset(preset);
            ApplyEffects();
        }

        /// <summary>
        /// Clears the running effects; devices add the preset's effects after this.
        /// </summary>
        public virtual void ApplyEffects()
        {
            _effectEngine.ClearEffects();
        }

        public virtual void ApplyBasicSettings()
        {
        }

        public virtual EffectImplBase CreateEffect(EffectItemBase item)
        {
            return null;
        }

        public void AddPreviewEffect(EffectItemBase item)
        {
            item.ChangeDevice(this);
            var impl = CreateEffect(item);
            if (impl != null)
            {
                _effectEngine.AddEffect(impl);
            }
        }

        /// <summary>
        /// Renders the preset's effects offline into frames and stores them in the onboard slot
        /// through FlushSyncFramesToDevice.
        /// </summary>
        public void SyncPreset(int index)
        {
            var preset = GetSafePreset();
            if (preset == null)
            {
                return;
            }

            var impls = new List<EffectImplBase>();
            foreach (var item in GetPresetEffects(preset))
            {
                item.ChangeDevice(this);
                if (item.Visible)
                {
                    var impl = CreateEffect(item);
                    if (impl != null)
                    {
                        impls.Add(impl);
                    }
                }
            }

            var frames = impls.Count > 0 ? _effectEngine.Sync(impls, FramePerSecond, MaxSyncFrameCount) : new List<List<LightingItem>>();
            FlushSyncFramesToDevice(frames, index);
            SyncedPresets[index] = preset.ID;
        }

        private IEnumerable<EffectItemBase> GetPresetEffects(Preset preset)
        {
            switch (DeviceType)
            {
                case SelviTecDeviceType.Keyboard:
                    return (preset.Keyboard.UseBaseEffects ? ValriRex.Model.Preset.BasePreset : preset).Keyboard.Effects;
                case SelviTecDeviceType.Mouse:
                    return (preset.Mouse.UseBaseEffects ? ValriRex.Model.Preset.BasePreset : preset).Mouse.Effects;
                case SelviTecDeviceType.Mousepad:
                    return (preset.Mousepad.UseBaseEffects ? ValriRex.Model.Preset.BasePreset : preset).Mousepad.Effects;
                case SelviTecDeviceType.Microphone:
                    return (preset.Microphone.UseBaseEffects ? ValriRex.Model.Preset.BasePreset : preset).Microphone.Effects;
                default:
                    return new List<EffectItemBase>();
            }
        }

        public virtual void SetLightings(IList<KeyMap> keys)
        {
            LightsChanged?.Invoke(DeviceID, keys.ToList());
        }

        public virtual void SetAllLEDOff()
        {
            lock (Keys)
            {
                foreach (var key in Keys)
                {
                    key.Color = Color.FromRGB(0, 0, 0);
                }
            }
            SetLightings(Keys);
        }

        public virtual void ChangeBrightness(int brightness)
        {
        }

        public virtual void ApplyKeyAssignments()
        {
            ApplyKeyAssignments(GetKeyAssignments());
        }

        public virtual void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments)
        {
        }

        private IEnumerable<KeyAssignment> GetKeyAssignments()
        {
            var preset = GetSafePreset();
            if (preset == null)
            {
                return new List<KeyAssignment>();
            }
            switch (DeviceType)
            {
                case SelviTecDeviceType.Keyboard:
                    return (preset.Keyboard.UseBaseKeyAssignments ? ValriRex.Model.Preset.BasePreset : preset).Keyboard.Assignments;
                case SelviTecDeviceType.Mouse:
                    return (preset.Mouse.UseBaseKeyAssignments ? ValriRex.Model.Preset.BasePreset : preset).Mouse.Assignments;
                default:
                    return new List<KeyAssignment>();
            }
        }

        public virtual void ApplySensorDPIs()
        {
        }

        public virtual void ApplyPollingRate()
        {
        }

        public virtual void ApplyMacros()
        {
        }

        public virtual void ApplyLowBatteryThreshold(int threshold)
        {
            LowBatteryThreshold = threshold;
            batteryThresholdNotified = false;
        }

        public virtual void ApplySidetoneSettings()
        {
        }

        public virtual void ChangeAutoPowerOff(int autoPowerOff)
        {
            AutoPowerOff = (byte)autoPowerOff;
        }

        public virtual void EnterPairMode()
        {
            Pairing = true;
        }

        public virtual bool ApplyExtraProperty(int key, long value)
        {
            lock (ExtraProperties)
            {
                ExtraProperties[key] = value;
            }
            return true;
        }

        /// <summary>
        /// Sends the game mode with the basic settings and tells the UI.
        /// </summary>
        public virtual void ApplyGameMode()
        {
            ApplyBasicSettings();
            GameModeChanged?.Invoke(this, GameMode);
        }

        public void ClearEngineEffects()
        {
            _effectEngine.ClearEffects();
        }

        public virtual void FactoryReset()
        {
            ResetToDefault();
        }

        public virtual void CancelPairMode()
        {
            Pairing = false;
        }

        /// <summary>
        /// The stored copy of the preset synced into onboard slot index, or null.
        /// </summary>
        public Preset GetSnapshot(int index)
        {
            Guid id;
            if (!SyncedPresets.TryGetValue(index, out id))
            {
                return null;
            }
            return ValriRex.Model.Preset.LoadSnapshot(id);
        }

        /// <summary>
        /// Renews the icons of the presets synced into the device.
        /// </summary>
        public void UpdateSyncIcons()
        {
            var presets = ValriRex.Model.Preset.Presets;
            if (presets == null)
            {
                return;
            }
            foreach (var id in SyncedPresets.Values.ToList())
            {
                presets.FirstOrDefault(o => o.ID == id)?.UpdateChangedIcons();
            }
        }

        /// <summary>
        /// Selects an onboard profile and tells the UI.
        /// </summary>
        public virtual void SwitchToOnboardProfile(int index)
        {
            CurrentPresetID = (byte)index;
            OnboardProfileChanged?.Invoke(this, index);
        }
        #endregion

        #region device reports
        public virtual void OnKeyReceived(KeyCode key, int state)
        {
            KeyReceived?.Invoke(this, new KeyEventAgrs(key, state));
        }

        /// <summary>
        /// A key reported by matrix position: triggered effects start there.
        /// </summary>
        public virtual void OnKeyReceived(int x, int y, int state)
        {
            if (state == 1)
            {
                _effectEngine.TriggerKey(x, y);
            }
        }

        public virtual void OnMouseDPILevelChanged(int level)
        {
            MouseDPILevelChanged?.Invoke(this, level);
        }

        public virtual void OnLightLevelChanged(int level)
        {
            BrightnessLevelChanged?.Invoke(this, level);
        }

        public virtual void OnGameModeChanged(bool gameMode)
        {
            GameMode = gameMode;
            GameModeChanged?.Invoke(this, gameMode);
        }

        public void OnSleepingStatusChanged(bool sleeping)
        {
            Sleeping = sleeping;
        }

        protected void OnFunctionLockStatusChanged(bool locked)
        {
            FunctionLockStatusChanged?.Invoke(this, locked);
        }

        protected void OnDevicePaired(bool paired)
        {
            Pairing = false;
            DevicePaired?.Invoke(this, paired);
        }

        /// <summary>
        /// Takes the lighting back from the other program.
        /// </summary>
        public void SetControlByNG2()
        {
            ControlBy = ControlBySoftware.NGENUITY;
            SelviTecCenter.Center.TakeControlOfDeviceLighting(this);
        }

        public void OnContorlByUpdateUI()
        {
            ControlByUpdateUI?.Invoke(this, this);
        }

        protected virtual void OnUpdateSyncProgress(HXCommandBase cmd, object info)
        {
            Synchronizing = true;
            SyncProgressUpdated?.Invoke(this, info is int progress ? progress : 0);
        }

        protected virtual void OnPresetSynced(HXCommandBase cmd, object info)
        {
            Synchronizing = false;
            SyncProgressUpdated?.Invoke(this, 10000);
        }

        /// <summary>
        /// Pops a low-battery toast once when the level falls to the threshold and once at 5%.
        /// Charging or a level back above the threshold re-arms both.
        /// </summary>
        public void CheckBatteryNotification()
        {
            if (ChargingStatus != ChargingStatus.NoCharging || Battery > LowBatteryThreshold)
            {
                batteryThresholdNotified = false;
                battery5PercentageNotified = false;
                return;
            }
            if (!Settings.Instance.ShowNotifications || !Settings.Instance.NotifyBatteryLowPower)
            {
                return;
            }
            if (Battery <= 5 && !battery5PercentageNotified)
            {
                battery5PercentageNotified = true;
                batteryThresholdNotified = true;
                NotificationCenter.PopMessage("com.ngenuity.battery", GetDeviceTitle(), $"Battery {Battery}%", false);
            }
            else if (!batteryThresholdNotified)
            {
                batteryThresholdNotified = true;
                NotificationCenter.PopMessage("com.ngenuity.battery", GetDeviceTitle(), $"Battery {Battery}%", false);
            }
        }

        /// <summary>
        /// Smooths the raw level: the device's level moves at most one step per call toward the
        /// raw value, unless loops is 1 or less or there is no level yet.
        /// </summary>
        public int CalibrateBattery(int capacity, int loops)
        {
            if (capacity <= 0)
            {
                return capacity;
            }
            if (Battery <= 0 || loops <= 1)
            {
                return Math.Min(capacity, 100);
            }
            var step = Math.Max(1, Math.Abs(capacity - Battery) / loops);
            var value = capacity > Battery ? Math.Min(capacity, Battery + step) : Math.Max(capacity, Battery - step);
            return Math.Min(value, 100);
        }
        #endregion

        #region audio
        public virtual void AddAudioDevice(MMDevice device)
        {
            lock (AudioDevices)
            {
                if (!AudioDevices.Contains(device))
                {
                    AudioDevices.Add(device);
                }
            }
            AudioDeviceConnected?.Invoke(device, this);
        }

        public virtual void RemoveAudioDevice(MMDevice device)
        {
            lock (AudioDevices)
            {
                AudioDevices.Remove(device);
            }
        }

        public void OnAudioDeviceMuted(AudioDeviceType type, bool muted)
        {
            OnAudioDeviceMuted(type, muted, false);
        }

        /// <summary>
        /// Stores the mute state and tells the UI; with notify a toast is shown too.
        /// </summary>
        public void OnAudioDeviceMuted(AudioDeviceType type, bool muted, bool notify)
        {
            switch (type)
            {
                case AudioDeviceType.Microphone:
                    MicrophoneMuted = muted;
                    break;
                case AudioDeviceType.Sidetone:
                    SidetoneMuted = muted;
                    break;
                default:
                    SoundMuted = muted;
                    break;
            }
            AudioDeviceMuted?.Invoke(type, muted);
            if (notify && Settings.Instance.ShowNotifications)
            {
                NotificationCenter.PopMessage(GetDeviceTitle(), $"{type}: {(muted ? "muted" : "unmuted")}");
            }
        }

        /// <summary>
        /// Meters every endpoint of the device; levels arrive through AudioDeviceMeterUpdated.
        /// </summary>
        public void StartAudioMeter(bool capture)
        {
            foreach (var device in AudioDevices.SafeClone())
            {
                device.AudioMeterUpdated -= MMDevice_AudioMeterUpdated;
                device.AudioMeterUpdated += MMDevice_AudioMeterUpdated;
                device.StartAudioMeter(capture);
            }
        }

        public void StopAudioMeter()
        {
            foreach (var device in AudioDevices.SafeClone())
            {
                device.AudioMeterUpdated -= MMDevice_AudioMeterUpdated;
                device.StopAudioMeter(false);
            }
        }

        private void MMDevice_AudioMeterUpdated(MMDevice device, float volume)
        {
            var type = device.DataFlow == AudioDeviceDataFlow.Capture ? AudioDeviceType.Microphone : AudioDeviceType.Sound;
            OnAudioMeterUpdated(type, volume);
        }

        public void TestSpeaker()
        {
            RunAudioTest(false);
        }

        public void TestMicrophone()
        {
            RunAudioTest(true);
        }

        /// <summary>
        /// Ends a running test and the metering.
        /// </summary>
        public void StopAudioDevices()
        {
            _audioTest?.Cancel();
            StopAudioMeter();
        }

        /// <summary>
        /// The speaker test plays a one-second 1 kHz tone on the device's render endpoint; the
        /// microphone test records one second from its capture endpoint and plays it back there.
        /// Progress (0..1) follows the tenth-second buffers recorded and played; a device without
        /// those endpoints reports none.
        /// </summary>
        private void RunAudioTest(bool microphone)
        {
            var endpoints = AudioDevices.SafeClone();
            var render = endpoints.FirstOrDefault(o => o.DataFlow == AudioDeviceDataFlow.Render);
            var capture = endpoints.FirstOrDefault(o => o.DataFlow == AudioDeviceDataFlow.Capture);
            if (render == null || microphone && capture == null)
            {
                return;
            }
            _audioTest?.Cancel();
            var cts = new CancellationTokenSource();
            _audioTest = cts;
            Task.Run(() =>
            {
                const int buffers = 10;
                int length = render.SampleRate / buffers, steps = microphone ? 2 * buffers : buffers, done = 0;
                var sound = new List<float[]>();
                for (int i = 0; i < buffers && !cts.IsCancellationRequested; i++)
                {
                    if (microphone)
                    {
                        sound.Add(capture.Record(length));
                        AudioDeviceTestProgressUpdated?.Invoke(this, (float)++done / steps);
                    }
                    else
                    {
                        sound.Add(Enumerable.Range(i * length, length).Select(n => 0.5f * (float)Math.Sin(2 * Math.PI * 1000 * n / render.SampleRate)).ToArray());
                    }
                }
                foreach (var buffer in sound)
                {
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }
                    render.Play(buffer);
                    AudioDeviceTestProgressUpdated?.Invoke(this, (float)++done / steps);
                }
            });
        }

        public void OnAudioMeterUpdated(AudioDeviceType type, float volume)
        {
            AudioDeviceMeterUpdated?.Invoke(type, volume);
        }

        protected internal void OnAudioDeviceVolumeUpdated(AudioDeviceType type, float volume)
        {
            switch (type)
            {
                case AudioDeviceType.Microphone:
                    MicrophoneVolume = volume;
                    break;
                case AudioDeviceType.Sidetone:
                    SidetoneVolume = volume;
                    break;
                default:
                    SoundVolume = volume;
                    break;
            }
            AudioDeviceVolumeUpdated?.Invoke(type, volume);
        }

        protected void OnAudioDeviceTestProgressUpdated(float progress)
        {
            AudioDeviceTestProgressUpdated?.Invoke(this, progress);
        }

        /// <summary>
        /// Tells the chat program on this machine that the device's endpoints are certified.
        /// </summary>
        public Task SendDiscordCertificateDeviceNotificationAsync(List<MMDevice> devices = null)
        {
            if (devices == null)
            {
                lock (AudioDevices)
                {
                    devices = AudioDevices.ToList();
                }
            }
            if (devices.Count > 0)
            {
                DiscordService.Service.SendCertifiedDeviceNotificationAsync(GetDeviceTitle(), SelviTecDeviceUtils.GetSupportLink(Model), devices);
            }
            return Task.CompletedTask;
        }
        #endregion

        #region firmware and drivers
        /// <summary>
        /// True when (vid, pid) is one of this product's ids and the bundled firmware version
        /// encodedVersion is newer than the device's.
        /// </summary>
        public virtual bool HasNewerVersion(ushort vid, ushort pid, ushort encodedVersion)
        {
            uint id = (uint)(vid << 16 | pid);
            return UpdateDeviceList.Contains(id) && encodedVersion > Version;
        }

        public void NotifyFirmwareUpdate()
        {
            ProductNeedUpdate = true;
            if (Settings.Instance.ShowNotifications && Settings.Instance.NotifyFirmwareUpdateAvailable)
            {
                NotificationCenter.PopMessage("com.ngenuity.firmware", GetDeviceTitle(), "Firmware update available", false);
            }
        }

        public virtual void RetriveUpdateDeviceInfo(List<string> deviceInfo)
        {
            deviceInfo.Add(DeviceID);
        }

        public virtual List<string> CheckDrivers()
        {
            return new List<string>();
        }

        /// <summary>
        /// The .inf files of the required drivers that ship with the program and that the driver
        /// store (as InstallDrivers lists it) lacks or holds at a lower version: those to be installed.
        /// </summary>
        protected List<string> CheckDrivers(List<DriverInfo> requiredDrivers)
        {
            var bundled = requiredDrivers.Where(o => !string.IsNullOrEmpty(o.FileName) && File.Exists(o.FileName)).ToList();
            if (bundled.Count == 0)
            {
                return new List<string>();
            }
            var installed = SelviTecCenter.Center.GetInstalledSelviTecDriverInfo() ?? new List<SelviTecCenter.DriverInfo>();
            return bundled.Where(o => !installed.Exists(i => Path.GetFileName(o.FileName).Equals(i.OriginalName) && !(o.Version > i.Version))).Select(o => o.FileName).ToList();
        }

        /// <summary>
        /// Adds an .inf file with the version of its DriverVer line to the list.
        /// </summary>
        public void AddDriverInfo(List<DriverInfo> drivers, string infPath)
        {
            try
            {
                if (!File.Exists(infPath))
                {
                    return;
                }
                foreach (var line in File.ReadLines(infPath))
                {
                    var match = Regex.Match(line, @"^\s*DriverVer\s*=\s*[^,]*,\s*(?<Version>[0-9.]+)", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        drivers.Add(new DriverInfo() { FileName = infPath, Version = new Version(match.Groups["Version"].Value) });
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.ToString());
            }
        }
        #endregion
    }
}
