/*
 * Drives one wireless mouse that can run wired or over a 2.4 GHz link. It queues device, profile,
 * connection and battery requests at start-up. It pushes lighting, brightness, sensor, DPI,
 * key/macro and battery-threshold settings either to the active preset or to a single stored
 * profile. When a sync starts, the `_isStopLighting` flag mutes live per-key lighting. The
 * device's Setting/Done report starts the battery and connection watchers and runs the firmware
 * check. The class also provides the updater DLL path, firmware file names and device-path
 * patterns for firmware updates, and `Haste2WLPerkeyLightCMD` packs key colours into 64-byte
 * reports.
 */
using ValriRex.Common.Universls;
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Devices.Commons;
using ValriRex.Common;
using ValriRex.Devices.Universals.Commands;
using ValriRex.Devices.Universals.Models;
using ValriRex.Devices.Universals.Commoms;
using System.Threading;
using ValriRex.Common.Object.FWUpdate;
using ValriRex.Effects.Mouse;
using ValriRex.Model;
using ValriRex.Model.Mouse;

namespace ValriRex.Devices.Universals.Mouses;

public class MousePulsefireHaste2Wireless : UniversalMouseBase, IUniversalWireless, IMelrodexFirmware
{
    /// <summary>
    /// Delay value given to the commands this class builds, including the per-key lighting command
    /// and the sensor and DPI commands.
    /// </summary>
    private const int MIN_CMD_DELAY_INTERVAL = 16;
    /// <summary>
    /// Set at the start of `FlushSyncFramesToDevice` so that `SetLightings` drops live per-key
    /// updates during a sync. It is cleared in `OnUpdateSyncProgress` when progress reaches 10000.
    /// </summary>
    private bool _isStopLighting;
    /// <summary>
    /// Divisor used by `ConvertTriggerEffectInterval` to turn an effect speed into a per-frame
    /// interval.
    /// </summary>
    private const int triggerModeFrameCount = 192;

    protected override int TriggerModeFrameCount => triggerModeFrameCount;

    /// <summary>
    /// `InitDevice` queues these in list order. `GetBatteryStatusCMD` appears three times, so three
    /// battery requests are sent. The instances are created once per object and are queued again on
    /// every `InitDevice` call.
    /// </summary>
    private readonly List<UniversalCMDBase> INIT_COMMANDS = new(){
         new GetDeviceInfoCMD{ Delay = MIN_CMD_DELAY_INTERVAL },
         new GetRunningProfileCMD{ Delay = MIN_CMD_DELAY_INTERVAL },
         new GetConnectionStatusCMD{ Delay = MIN_CMD_DELAY_INTERVAL },
         new GetBatteryStatusCMD{ Delay = MIN_CMD_DELAY_INTERVAL },
         new GetBatteryStatusCMD{ Delay = MIN_CMD_DELAY_INTERVAL },
         new GetBatteryStatusCMD{ Delay = MIN_CMD_DELAY_INTERVAL },
    };

    private readonly List<PollingRates> _supportedPollingRates = new() {
         PollingRates.Rate1KHz ,
         PollingRates.Rate500Hz ,
         PollingRates.Rate250Hz ,
         PollingRates.Rate125Hz ,
    };

    protected override List<PollingRates> SupportedPollingRates => _supportedPollingRates;

    public MousePulsefireHaste2Wireless()
    {
        Model = SelviTecDeviceModel.UniversalMousePulsefireHaste2Wireless;

        // The shared `Settings.Instance` value is clamped into 5..25 and written back before it is
        // copied. For example, a stored 3 becomes 5 and a stored 40 becomes 25.
        LowBatteryThresholdMin = 5;
        LowBatteryThresholdMax = 25;
        if (Settings.Instance.LowBatteryThreshold < LowBatteryThresholdMin)
            Settings.Instance.LowBatteryThreshold = LowBatteryThresholdMin;
        if (Settings.Instance.LowBatteryThreshold > LowBatteryThresholdMax)
            Settings.Instance.LowBatteryThreshold = LowBatteryThresholdMax;
        LowBatteryThreshold = Settings.Instance.LowBatteryThreshold;

        IsWirelessProduct = true;
    }
    protected override void SetupKeyLayouts()
    {
        // The layout holds a single lighting key.
        Keys.Add(new KeyMap(KeyCode.TopLed1, 433, 36, 23, 45));
    }

    #region IUniversalWireless members

    /// <summary>
    /// Recomputed from `ProductID` on every read. A match on either listed device-path pattern
    /// means Wired, and any other ID is reported as 2.4 GHz.
    /// </summary>
    public ConnectionInterface CurrentInterface
    {
        get
        {
            if (SelviTecDeviceUtils.IsDevice(ProductID, new string[] { "HID#VID_03F0&PID_0D97&MI_02", "HID#VID_03F0&PID_0E97&MI_01" }))
                return ConnectionInterface.Wired;
            return ConnectionInterface.Hz24G;
        }
    }



    /// <summary>
    /// Each of these three methods only queues one request and returns without waiting for the
    /// reply.
    /// </summary>
    public void GetBatteryInfo()
    {
        AddCommand(new GetBatteryStatusCMD { Delay = MIN_CMD_DELAY_INTERVAL });
    }

    public void GetConnectionStatus()
    {
        AddCommand(new GetConnectionStatusCMD { Delay = MIN_CMD_DELAY_INTERVAL });
    }

    public void GetDeviceInfo()
    {
        AddCommand(new GetDeviceInfoCMD { Delay = MIN_CMD_DELAY_INTERVAL });
    }

    #endregion



    /// <summary>
    /// On a wired link only the battery watcher exists, and it is started here. On 2.4 GHz the
    /// watchers are created but not started; `OnDeviceInputReportReceived` starts them once a
    /// Setting/Done report arrives.
    /// </summary>
    protected override void InitDevice()
    {
        if (CurrentInterface == ConnectionInterface.Wired)
        {
            if (!_controller.IsCreatedBatteryWatcher())
            {
                _controller.CreateBatteryWatcher(60000);
                _controller.StartBatteryWatcher();
            }
        }
        else if (CurrentInterface == ConnectionInterface.Hz24G)
        {
            if (!_controller.IsCreatedWatchers())
            {
                _controller.CreateWatchers(60000, 5000);
            }
        }
        foreach (var command in INIT_COMMANDS)
        {
            AddCommand(command);
            // The condition never becomes true, so `SpinUntil` simply blocks for its 20 ms
            // timeout, spacing the initial commands apart.
            SpinWait.SpinUntil(() =>
            {
                return false;
            }, 20);
        }
    }

    public override void ApplyLowBatteryThreshold(int threshold)
    {
        base.ApplyLowBatteryThreshold(threshold);
        // The base clamped the value into 5..25, which the controller requires.
        threshold = LowBatteryThreshold;
        // The controller decides whether and when to run the callback. The callback queues a
        // `SetBatteryStatusCMD` with the flag false, truncating the threshold to a byte.
        _controller.ApplyLowBatteryThreshold(threshold, () =>
        {
            AddCommand(new SetBatteryStatusCMD((byte)threshold, false) { Delay = MIN_CMD_DELAY_INTERVAL });
        });
        LowBatteryThreshold = threshold;
    }

    protected override void OnDeviceInputReportReceived(byte[] buffers)
    {
        base.OnDeviceInputReportReceived(buffers);
        // Byte 0 is read as the event target and byte 1 as its status, so the buffer must hold at
        // least two bytes.
        byte target = buffers[0];
        byte status = buffers[1];
        if (target == (byte)DeviceEvents.Setting
            && status == (byte)DeviceEventStatus.Done)
        {
            // Without device information there is nothing to check or report, so the watchers stay
            // stopped until a later Done report.
            if (_controller.DeviceInformation == null)
                return;
            CheckOnlyProductUpdate();
            // On wired only the battery watcher runs; on 2.4 GHz the connection watcher starts as
            // well.
            if (CurrentInterface == ConnectionInterface.Wired)
                _controller.StartBatteryWatcher();
            else if (CurrentInterface == ConnectionInterface.Hz24G)
            {
                _controller.StartConnectionWatcher();
                _controller.StartBatteryWatcher();
            }
            // `ColorSkin` comes from the device's colour SKU, and the centre is then told the
            // device changed.
            ColorSkin = _controller.DeviceInformation.ColorSKU;
            SelviTecCenter.Center.OnDeviceUpdated(this);
        }
    }

    public override void ChangeBrightness(int brightness)
    {
        // Targets only the active preset (`AP_PRESET`), not stored profiles.
        AddCommand(new BrightnessCMD(UniversalCommon.AP_PRESET, brightness) { Delay = MIN_CMD_DELAY_INTERVAL });
    }

    public override void ApplyKeyAssignments()
    {
        // Key and macro assignments are wrapped in one queue command so they are queued as one
        // item, key assignments first.
        Preset preset = GetSafePreset();
        UniversalCMDBase keyAssignCMD = _controller.CreateKeyAssignCMD(UniversalCommon.AP_PRESET, preset.Mouse.Assignments, 1);
        keyAssignCMD.Delay = MIN_CMD_DELAY_INTERVAL;
        UniversalCMDBase macroAssignCMD = _controller.CreateMacroAssignCMD(UniversalCommon.AP_PRESET, preset.Mouse.Assignments, preset.Mouse.Macros, 1);
        macroAssignCMD.Delay = MIN_CMD_DELAY_INTERVAL;
        UniversalQueueCMD queueCMD = new UniversalQueueCMD(new List<UniversalCMDBase> { keyAssignCMD, macroAssignCMD }) { Delay = MIN_CMD_DELAY_INTERVAL };
        var finalCMD = queueCMD;
        AddCommand(finalCMD);
    }

    public override void ApplySensorDPIs()
    {
        Preset preset = GetSafePreset();
        // `CreateDpiCMD` caps each stage at `MaxDPI` before sending.
        MouseDpiCMD command = CreateDpiCMD(UniversalCommon.AP_PRESET, preset, MaxDPI);
        AddCommand(command);
    }

    protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int profileIndex)
    {
        // Muting live lighting and then blocking for 2.5 seconds gives queued per-key updates time
        // to drain before the profile write begins.
        _isStopLighting = true;
        SpinWait.SpinUntil(() =>
        {
            return false;
        }, 2500);
        
        Synchronizing = true;
        Preset safe = GetSafePreset();
        // Profiles on the device are numbered from 1, so `profileIndex` 0 writes profile 1.
        var profiles = new List<int> { profileIndex + 1 };
        UniversalCMDBase keyAssignCMD = _controller.CreateKeyAssignCMD(profiles, safe.Mouse.Assignments, 1);
        keyAssignCMD.Delay = MIN_CMD_DELAY_INTERVAL;
        UniversalCMDBase macroAssignCMD = _controller.CreateMacroAssignCMD(profiles, safe.Mouse.Assignments, safe.Mouse.Macros, 1);
        macroAssignCMD.Delay = MIN_CMD_DELAY_INTERVAL;
        UniversalQueueCMD queueCMD = new UniversalQueueCMD(new List<UniversalCMDBase>()
        {
            CreateFrameLightCMD(profiles, frames),
            new BrightnessCMD(profiles, Settings.Instance.MouseBrightness) { Delay = MIN_CMD_DELAY_INTERVAL },
            CreateSensorCMD(profiles, safe),
            CreateDpiCMD(profiles, safe, MaxDPI),
            keyAssignCMD,
            macroAssignCMD,
            new SetBatteryStatusCMD((byte)LowBatteryThreshold,true){ Delay = MIN_CMD_DELAY_INTERVAL }
        }){ Handler = OnUpdateSyncProgress, Delay = MIN_CMD_DELAY_INTERVAL };
        // Pending lighting commands are cleared before the sync queue is added, so no stale
        // per-key update is sent after it.
        ClearLightingCommands();
        AddCommand(queueCMD);
    }

    protected override void OnUpdateSyncProgress(HXCommandBase cmd, object info)
    {
        base.OnUpdateSyncProgress(cmd, info);
        // A progress value of 10000 is treated as the end of the sync. Live lighting is
        // re-enabled, and after a 10 ms pause the basic settings are re-sent to the active preset.
        if (((int)info == 10000))
        {
            _isStopLighting = false;
            SpinWait.SpinUntil(() =>
            {
                return false;
            }, 10);
            ApplyBasicSettings();
        }
    }

    public override void ApplyBasicSettings()
    {
        // Firmware below 1102 on wired, or below 4101 on 2.4 GHz, gets nothing from this method.
        if (CurrentInterface == ConnectionInterface.Wired && Version < 1102)
            return;
        if (CurrentInterface == ConnectionInterface.Hz24G && Version < 4101)
            return;
        // Blocks the calling thread, polling every 100 ms, until the controller has device
        // information. If it never arrives, the call does not return.
        while (_controller.DeviceInformation == null)
            SpinWait.SpinUntil(() =>
            {
                return false;
            }, 100);
        Preset safe = GetSafePreset();
        UniversalCMDBase keyAssignCMD = _controller.CreateKeyAssignCMD(UniversalCommon.AP_PRESET, safe.Mouse.Assignments, 1);
        keyAssignCMD.Delay = MIN_CMD_DELAY_INTERVAL;
        UniversalCMDBase macroAssignCMD = _controller.CreateMacroAssignCMD(UniversalCommon.AP_PRESET, safe.Mouse.Assignments, safe.Mouse.Macros, 1);
        macroAssignCMD.Delay = MIN_CMD_DELAY_INTERVAL;
        UniversalQueueCMD queueCMD = new UniversalQueueCMD(new List<UniversalCMDBase>()
        {
            new BrightnessCMD(UniversalCommon.AP_PRESET, Settings.Instance.MouseBrightness) { Delay = MIN_CMD_DELAY_INTERVAL },
            CreateSensorCMD(UniversalCommon.AP_PRESET, safe),
            CreateDpiCMD(UniversalCommon.AP_PRESET, safe, MaxDPI),
            keyAssignCMD,
            macroAssignCMD,
        }){ Delay = MIN_CMD_DELAY_INTERVAL };
        // Pending lighting commands are dropped so that the settings queue is not followed by
        // stale per-key frames.
        ClearLightingCommands();
        AddCommand(queueCMD);
    }

    public override void SetLightings(IList<KeyMap> keys)
    {
        // While a sync is running the update is discarded, not deferred.
        if (!_isStopLighting)
        {
            Haste2WLPerkeyLightCMD command = new Haste2WLPerkeyLightCMD(keys) { Delay = MIN_CMD_DELAY_INTERVAL };
            AddCommand(command);
        }
    }

    public override void PreStop()
    {
        base.PreStop();
        // The connection watcher is only checked on 2.4 GHz, matching `InitDevice`, which creates
        // it only there.
        if (_controller.IsCreatedBatteryWatcher())
            _controller.StopBatteryWatcher();
        if (CurrentInterface == ConnectionInterface.Hz24G &&
            _controller.IsCreatedConnectionWatcher())
            _controller.StopConnectionWatcher();
    }

    #region PricateMethods

    private FrameLightCMD CreateFrameLightCMD(IList<int> applyProfiles, List<List<LightingItem>> frames)
    {
        // Layer 1 plays the synced frames, with the interval in ms per frame taken from
        // `FramePerSecond`. For example, 30 fps gives (int)(1000 / 30) = 33.
        var payload = new PresetLightPayload
        {
            ApplyProfiles = applyProfiles,
            Layer1 = new Layer1Effect
            {
                Mode = PresetLightModes.FrameLightingMode,
                FrameInertvalSpeed = (int)(1000 / FramePerSecond)
            }
        };
        // Only the first `TriggeredFade` effect of the preset is used. Without one, the payload
        // has no layer 2.
        var triggerFade = GetSafePreset().Mouse.Effects.FirstOrDefault(x => x.Type == MouseEffectType.TriggeredFade);
        if (triggerFade != null)
        {
            int interval = ConvertTriggerEffectInterval(triggerFade);
            var colorLevelInfo = ConvertColorLevelInfo(triggerFade.Color);
            payload.Layer2 = new Layer2Effect
            {
                Mode = PresetLightTriggerEffects.TriggerMode,
                FrameInterval = interval,
                Direction = PresetLightDirections.None,
                ColorLevelType = colorLevelInfo.Item1,
                ColorLevels = colorLevelInfo.Item2
            };
        }
        return new FrameLightCMD(frames, payload) { Delay = MIN_CMD_DELAY_INTERVAL };
    }

    private MouseDpiCMD CreateDpiCMD(IList<int> applyProfiles, Preset preset, int maxDpi)
    {
        var payload = new MouseDpiPayload
        {
            PollingRateConfig = (PollingRates)preset.Mouse.PollingRate,
            CurrentApplyIndex = (byte)preset.Mouse.DPIStage,
            AllDpiConfigs = new List<DpiConfig>(),
            ApplyProfiles = applyProfiles
        };
        foreach (var item in preset.Mouse.DPIs)
        {
            // Stages above the limit are capped. For example, a stage of 30000 with `maxDpi` 26000
            // is sent as 26000, while lower stages pass unchanged.
            int value = item.Dpi > maxDpi ? maxDpi : item.Dpi;
            var config = new DpiConfig { Resolution = value, Color = item.Color };
            payload.AllDpiConfigs.Add(config);
        }
        MouseDpiCMD command = new MouseDpiCMD(payload) { Delay = MIN_CMD_DELAY_INTERVAL };
        return command;
    }

    /// <summary>
    /// Angle snapping and angle tuning are always sent disabled, with a zero-degree tune. Only the
    /// lift-off distance comes from the preset.
    /// </summary>
    private MouseSensorCMD CreateSensorCMD(IList<int> applyProfiles, Preset preset)
    {
        var payload = new MouseSensorPayload
        {
            ApplyProfiles = applyProfiles,
            IsSnapEnable = false,
            IsTuneEnable = false,
            LiftDistance = (LiftDistanceType)preset.Mouse.LiftOffDistance,
            TuneConfig = AngleTunes.ZeroDegree
        };
        MouseSensorCMD command = new MouseSensorCMD(payload) { Delay = MIN_CMD_DELAY_INTERVAL };
        return command;
    }

    private Tuple<PresetLightLevelColorTypes, List<Color>> ConvertColorLevelInfo(ColorItem triggerColorItem)
    {
        // Random colour sends an empty list. `TwoSolid` sends the first two colours as Level2, and
        // every other type sends the first colour as Level1. `Colors` must therefore hold enough
        // entries for the chosen case.
        if (triggerColorItem.IsRandom)
            return Tuple.Create(PresetLightLevelColorTypes.Random, new List<Color>());
        if (triggerColorItem.Type == ColorType.TwoSolid)
            return Tuple.Create(PresetLightLevelColorTypes.Level2, new List<Color>
            {
                    triggerColorItem.Colors[0].Color,
                    triggerColorItem.Colors[1].Color
            });
        return Tuple.Create(PresetLightLevelColorTypes.Level1, new List<Color>
        {
            triggerColorItem.Colors[0].Color
        });
    }

    private int ConvertTriggerEffectInterval(MouseEffect triggerFade)
    {
        // Spreads the effect speed over the 192 trigger frames. For example, a speed of 960 gives
        // 960 / 192 = 5.
        return (int)(triggerFade.Speed / TriggerModeFrameCount);
    }

    /// <summary>
    /// The primary firmware is checked only when the device's own version has no newer release. If
    /// the device itself has an update, `ProductNeedUpdate` is left as it was.
    /// </summary>
    private void CheckOnlyProductUpdate()
    {
        Console.WriteLine("Get Device info");
        Console.WriteLine($"Color code is {_controller.DeviceInformation.ColorSKU}");
        if (!SelviTecCenter.Center.DeviceHasNewerVersion(Version, VendorID, ProductID))
        {
            // `int.Parse` throws when the reported primary firmware version is not a plain
            // integer.
            int beta_version = int.Parse(_controller.DeviceInformation.PrimaryFirmwareVersion);
            ushort beta_PID = (ushort)_controller.DeviceInformation.PrimaryProductID;
            Console.WriteLine($"Product ID {beta_PID}, Product version {_controller.DeviceInformation.PrimaryFirmwareVersion}");
            if (SelviTecCenter.Center.DeviceHasNewerVersion(beta_version, VendorID, beta_PID))
            {
                Logger.WriteLine("Detect product need update!");
                ProductNeedUpdate = true;
                return;
            }
            ProductNeedUpdate = false;
        }
    }
    #endregion


    public string GetDllFilePath()
    {
        // A relative path, so it resolves against the process's current directory.
        return "Haste2WirelessFWUpdate\\FWUpdater.dll";
    }

    public string GetFirmwareBinPath(UpdateTarget target)
    {
        // Only the Mouse and Product targets have a firmware file; any other target throws.
        if (target == UpdateTarget.Mouse)
            return "03F00F98.sfw";
        else if (target == UpdateTarget.Product)
            return "03F00D97.sfw";
        else
            throw new ArgumentException("Wrong target");
    }

    public string GetDevicePattern(UpdateTarget target, bool isDFU)
    {
        // The DFU flag selects the device-path pattern for the update-mode device instead of the
        // normal one.
        if (target == UpdateTarget.Mouse)
            return isDFU ? "HID#VID_03F0&PID_0199&MI_01" : "HID#VID_03F0&PID_0F98&MI_02";
        else if (target == UpdateTarget.Product)
            return isDFU ? "HID#VID_03F0&PID_0E97&MI_01" : "HID#VID_03F0&PID_0D97&MI_02";
        else
            throw new ArgumentException("Wrong target");
    }
}

/// <summary>
/// Packs per-key colours into 64-byte lighting reports of 20 keys each.
/// </summary>
public class Haste2WLPerkeyLightCMD : UniversalCMDBase
{
    private readonly IList<KeyMap> _keys;

    public Haste2WLPerkeyLightCMD(IList<KeyMap> keys)
    {
        _keys = keys;
    }

    public override List<byte[]> CreateBuffers()
    {
        var buffers = new List<byte[]>();
        // Number of reports is keys / 20, rounded up. For example, 45 keys give 3 reports, the
        // last holding 5 keys, and an empty list gives none.
        var count = (int)Math.Ceiling(_keys.Count / 20.0);
        for (byte i = 0; i < count; i++)
        {
            byte[] buffer = new byte[64];
            buffer[0] = RequestReports.LightingDirect.ToByte();
            // Bytes 0..2 carry the report type, the constant 2 and the report index. Byte 3 stays
            // zero and colour data starts at byte 4.
            buffer[1] = 0x02;
            buffer[2] = i;
            // The index of the first key in report `i`; for report 1 that is key 20.
            int keyIndex = i * 20;
            for (int j = 0; j < 20; j++)
            {
                if (keyIndex >= _keys.Count)
                    break;
                // Each key takes 3 bytes (R, G, B) from byte 4 on, so 20 keys fill bytes 4..63
                // exactly.
                int offset = j * 3;
                buffer[offset + 4] = _keys[keyIndex].Color.R;
                buffer[offset + 5] = _keys[keyIndex].Color.G;
                buffer[offset + 6] = _keys[keyIndex].Color.B;
                keyIndex++;
            }
            buffers.Add(buffer);
        }
        return buffers;
    }
}
