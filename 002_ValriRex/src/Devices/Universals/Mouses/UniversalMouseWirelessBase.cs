/*
 * Base for wireless mice whose start-up depends on `ConnectionType`. Wired devices are marked
 * awake and asked for device information at once. 2.4 GHz devices start as `Sleeping`, subscribe
 * to the controller's wireless state events, and ask for the connection status. Every input report
 * goes to the controller first. While awake, the first device-information response starts a
 * five-minute battery poll, and once device and battery information and the timer all exist, the
 * effect engine starts once. Going idle stops the timer and the engine; waking asks for device
 * information again.
 */
using ValriRex.Common;
using ValriRex.Devices.Universals.Commands;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Devices.Universals.Models;
using ValriRex.Effects.Mouse;
using ValriRex.Model;
using ValriRex.Model.Mouse;
using System.Collections.Generic;
using System.Timers;


namespace ValriRex.Devices.Universals.Mouses;

public abstract class UniversalMouseWirelessBase : UniversalMouseBase
{
    /// <summary>
    /// Created by `InitBatteryData` and set back to null on idle, so a later device-information
    /// response builds a new one.
    /// </summary>
    private Timer _batteryPollingTimer;
    public UniversalMouseWirelessBase() : base()
    {
        IsWirelessProduct = true;
    }

    public abstract ConnectionInterface ConnectionType { get; }

    protected override void InitDevice()
    {
        // Any type other than 2.4 GHz falls into the wired branch through `default`.
        IsDongle = ConnectionType == ConnectionInterface.Hz24G;
        switch (ConnectionType)
        {
            case ConnectionInterface.Wired:
            default:
                Sleeping = false;
                System.Threading.SpinWait.SpinUntil(() =>
                {
                    return false;
                }, 1500);
                RequestDeviceInformation();
                break;
            case ConnectionInterface.Hz24G:
                Sleeping = true;
                _controller.WirelessStateChanged += WirelessIdleChanged;
                // The condition is always false, so this is a fixed 1.5-second pause before the
                // first request.
                System.Threading.SpinWait.SpinUntil(() =>
                {
                    return false;
                }, 1500);
                AddCommand(new GetConnectionStatusCMD());
                break;
        }
    }

    protected override void OnDeviceInputReportReceived(byte[] buffers)
    {
        // The controller sees every report, even while sleeping, so it can track state changes.
        _controller.HandleReceivedBuffers(buffers, _channel);
        if (Sleeping) return;
        // Battery polling starts only on a device-information response while no timer exists, so
        // repeated responses do not create extra timers.
        if (_controller.IsDeviceInfoResponse(buffers) && _batteryPollingTimer == null)
            InitBatteryData();

        // Device info, battery info and a running timer must all be present before the effect
        // engine starts. `_startLightingEngine` keeps it from starting twice.
        if (_controller.DeviceInformation != null
            && _controller.BatteryInfo != null
            && _batteryPollingTimer != null
            && !_startLightingEngine)
        {
            StartEffectEngine();
            _startLightingEngine = true;
        }
    }
    public override void ApplyBasicSettings()
    {
        // While the device sleeps, nothing is queued and the settings are not retried later by
        // this method.
        if (Sleeping) return;
        Preset preset = GetSafePreset();
        var finalCMD = new UniversalQueueCMD(new List<UniversalCMDBase>()
        {
            CreateBrightnessCMD(UniversalCommon.AP_PRESET, Settings.Instance.MouseBrightness),
            CreateSensorCMD(UniversalCommon.AP_PRESET, preset),
            CreateDpiCMD(UniversalCommon.AP_PRESET, preset, MaxDPI),
            _controller.CreateKeyAssignCMD(UniversalCommon.AP_PRESET, preset.Mouse.Assignments, 1),
            _controller.CreateMacroAssignCMD(UniversalCommon.AP_PRESET, preset.Mouse.Assignments, preset.Mouse.Macros, 1),
            new SetBatteryStatusCMD((byte)LowBatteryThreshold,false)
        });
        ClearLightingCommands();
        AddCommand(finalCMD);
    }

    protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int profileIndex)
    {
        if (Sleeping) return;
        Synchronizing = true;
        Preset safe = GetSafePreset();
        // Profiles are numbered from 1 on the device, so `profileIndex` 0 writes profile 1.
        var profiles = new List<int> { profileIndex + 1 };
        var finalCMD = new UniversalQueueCMD(new List<UniversalCMDBase>()
        {
            CreateFrameLightCMD(profiles, frames),
            CreateBrightnessCMD(profiles, Settings.Instance.MouseBrightness),
            CreateSensorCMD(profiles, safe),
            CreateDpiCMD(profiles, safe, MaxDPI),
            _controller.CreateKeyAssignCMD(profiles, safe.Mouse.Assignments, 1),
            _controller.CreateMacroAssignCMD(profiles, safe.Mouse.Assignments, safe.Mouse.Macros, 1),
            new SetBatteryStatusCMD((byte)LowBatteryThreshold,true)
        })
        { Handler = OnUpdateSyncProgress };
        ClearLightingCommands();
        AddCommand(finalCMD);
    }

    private void WirelessIdleChanged(bool idleState)
    {
        Sleeping = idleState;
        if (idleState)
        {
            // Device information is still requested when the link goes idle, if none has arrived
            // yet.
            if (_controller.DeviceInformation == null)
                AddCommand(new GetDeviceInfoCMD());
            if (_batteryPollingTimer != null)
            {
                _batteryPollingTimer.Stop();
                // Nulling the timer lets `InitBatteryData` build a new one after the next
                // device-information response.
                _batteryPollingTimer = null;
            }
            if (_startLightingEngine)
            {
                StopEffectEngine();
                _startLightingEngine = false;
            }
        }
        else
        {
            RequestDeviceInformation();
        }
    }

    private void InitBatteryData()
    {
        if (_batteryPollingTimer == null)
        {
            // The stored threshold is clamped into 5..25 and written back to the shared settings.
            // For example, 30 becomes 25.
            LowBatteryThresholdMin = 5;
            LowBatteryThresholdMax = 25;
            if (Settings.Instance.LowBatteryThreshold < LowBatteryThresholdMin)
                Settings.Instance.LowBatteryThreshold = LowBatteryThresholdMin;
            if (Settings.Instance.LowBatteryThreshold > LowBatteryThresholdMax)
                Settings.Instance.LowBatteryThreshold = LowBatteryThresholdMax;
            LowBatteryThreshold = Settings.Instance.LowBatteryThreshold;
            _batteryPollingTimer = new Timer();
            _batteryPollingTimer.Elapsed += RequestBatteryInfo_Elapsed;
            // 5 × 60 × 1000 = 300000 ms, so one battery request every five minutes. Elapsed runs
            // on a thread-pool thread.
            _batteryPollingTimer.Interval = 5 * 60 * 1000;
            _batteryPollingTimer.Start();
            // Called once directly, so the first battery reading does not wait for the first
            // five-minute tick.
            RequestBatteryInfo_Elapsed(null, null);
        }
    }

    private void RequestBatteryInfo_Elapsed(object sender, ElapsedEventArgs e)
    {
        GetBatteryStatusCMD cmd = new GetBatteryStatusCMD();
        AddCommand(cmd);
    }

    private void RequestDeviceInformation()
    {
        // Each queued command is followed by a 20 ms blocking pause, and a battery request is
        // queued after the last one.
        foreach (var command in DEVICE_INFOS_COMMANDS)
        {
            AddCommand(command);
            System.Threading.SpinWait.SpinUntil(() =>
            {
                return false;
            }, 20);
        }
        AddCommand(new GetBatteryStatusCMD());
    }
}
