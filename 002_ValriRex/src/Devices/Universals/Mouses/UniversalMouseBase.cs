/*
 * Shared base for the mouse models. It turns the current preset into command objects and queues
 * them with AddCommand. These cover brightness, sensor, DPI and polling rate, key and macro
 * assignments, and lighting frames. Incoming reports go to a UniversalController, which records
 * the device information and feeds an ack channel; the lighting engine starts the first time that
 * information appears. Subclasses provide the key layout, the polling rates and the trigger frame
 * count. The constructor calls SetupKeyLayouts, so Keys is filled before any lighting is sent.
 */
using ValriRex.Common;
using ValriRex.Common.Universls;
using ValriRex.Devices.Universals.Commands;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Devices.Universals.Models;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static ValriRex.Devices.Universals.Commoms.UniversalCommon;

namespace ValriRex.Devices.Universals.Mouses
{
    public abstract class UniversalMouseBase : SelviTecMouseDevice<UniversalCMDBase, PerkeyLightCMD>, IUniversalDevice
    {
        private const int DPI_INTERVAL = 50;
        private const int DPI_MAX_INDEX = 519;

        // all keys asign to the first layer by default
        protected const byte KEY_DEF_LAYER = 1;

        /// <summary>
        /// Parses input reports, keeps DeviceInformation, and builds the key-assign and
        /// macro-assign commands.
        /// </summary>
        internal readonly UniversalController _controller;

        /// <summary>
        /// Makes sure StartEffectEngine runs only once, on the first report after device
        /// information is known.
        /// </summary>
        protected bool _startLightingEngine;

        protected abstract int TriggerModeFrameCount { get; }
        protected abstract List<PollingRates> SupportedPollingRates { get; }
        protected abstract void SetupKeyLayouts();

        public override void Serialize(BinaryWriter bw)
        {
            base.Serialize(bw);

            // The layout is a count followed by each rate as an int32, and Deserialize must read
            // back exactly this many values to stay aligned with the stream.
            bw.Write(SupportedPollingRates.Count);
            foreach (var supportedPollingRate in SupportedPollingRates)
            {
                bw.Write((int)supportedPollingRate);
            }
        }

        public override void Deserialize(BinaryReader br, int version)
        {
            base.Deserialize(br, version);

            // Skips the count and the rates written by Serialize.
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                br.ReadInt32();
            }
        }

        /// <summary>
        /// InitDevice sends these info queries in this order.
        /// </summary>
        protected readonly List<UniversalCMDBase> DEVICE_INFOS_COMMANDS = new List<UniversalCMDBase>
        {
            new GetDeviceInfoCMD(),
            new GetRunningProfileCMD(),
        };

        /// <summary>
        /// Unbounded, so payloads the controller posts before anyone reads are kept rather than
        /// dropped.
        /// </summary>
        protected AckChannel<DeviceInforPayload> _channel = AckChannel.CreateUnbounded<DeviceInforPayload>();

        public UniversalMouseBase() : base()
        {
            _controller = new UniversalController(this);

            SetupKeyLayouts();

            MaxDPI = 26000;
            FramePerSecond = 20;
            MaxSyncFrameCount = 120;

            CapPollingRate = true;
            CapSensorDPIs = true;
            CapKeyAssignments = true;
        }

        protected override void InitDevice()
        {
            foreach (var cmd in DEVICE_INFOS_COMMANDS)
            {
                AddCommand(cmd);
                // The predicate is never true, so this simply waits 20 ms before queuing the next
                // info command.
                System.Threading.SpinWait.SpinUntil(() => false, 20);
            }
        }

        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            // The frame's colours go onto Keys, and the whole Keys list is sent as per-key colors.
            base.RenderFrameToDevice(items);
            SetLightings(Keys);
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            var perkeyCMD = new PerkeyLightCMD(keys);
            AddCommand(perkeyCMD);
        }

        public override void SetAllLEDOff()
        {
        }

        protected override void OnDeviceInputReportReceived(byte[] buffers)
        {
            _controller.HandleReceivedBuffers(buffers, _channel);

            // Device information only shows up after the device has answered the info commands
            // queued by InitDevice.
            if (_controller.DeviceInformation != null && !_startLightingEngine)
            {
                StartEffectEngine();
                _startLightingEngine = true;
            }
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            // Brightness is applied to AP_PRESET alone, while the sync path applies it to an
            // explicit profile list.
            var cmd = CreateBrightnessCMD(AP_PRESET, brightness);
            AddCommand(cmd);
        }

        public override void ApplyKeyAssignments()
        {
            var preset = GetSafePreset();

            // Key and macro assignments are bundled into one UniversalQueueCMD, so a single
            // AddCommand queues both.
            var cmd = new UniversalQueueCMD(new List<UniversalCMDBase>
            {
                _controller.CreateKeyAssignCMD(AP_PRESET, preset.Mouse.Assignments, KEY_DEF_LAYER),
                _controller.CreateMacroAssignCMD(AP_PRESET, preset.Mouse.Assignments, preset.Mouse.Macros, KEY_DEF_LAYER)
            });

            AddCommand(cmd);
        }

        public override void ApplySensorDPIs()
        {
            var preset = GetSafePreset();
            var cmd = CreateDpiCMD(AP_PRESET, preset, MaxDPI);
            AddCommand(cmd);
        }

        public override void ApplyBasicSettings()
        {
            var preset = GetSafePreset();

            // The same settings that FlushSyncFramesToDevice sends, minus the lighting frames, and
            // aimed at AP_PRESET instead of a numbered profile.
            var queueCMD = new UniversalQueueCMD(new List<UniversalCMDBase>
            {
                CreateBrightnessCMD(AP_PRESET, Settings.Instance.MouseBrightness),
                CreateSensorCMD(AP_PRESET, preset),
                CreateDpiCMD(AP_PRESET, preset, MaxDPI),
                _controller.CreateKeyAssignCMD(AP_PRESET, preset.Mouse.Assignments, KEY_DEF_LAYER),
                _controller.CreateMacroAssignCMD(AP_PRESET, preset.Mouse.Assignments, preset.Mouse.Macros, KEY_DEF_LAYER)
            });

            ClearLightingCommands();
            AddCommand(queueCMD);
        }

        public override void ApplyLowBatteryThreshold(int threshold)
        {
            // Clamps the threshold to the range 5 to 25 before the cast to byte: 3 becomes 5, 40
            // becomes 25, and 15 stays 15.
            if (threshold < 5)
                threshold = 5;
            if (threshold > 25)
                threshold = 25;

            LowBatteryThreshold = threshold;

            var cmd = new SetBatteryStatusCMD((byte)threshold, false);
            AddCommand(cmd);
        }

        public override void ApplyPreset(Preset preset)
        {
            // While UpgradeMode is set, the base never receives the preset and no settings are
            // queued.
            if (UpgradeMode)
                return;

            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }

        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int profileIndex)
        {
            Synchronizing = true;

            var preset = GetSafePreset();
            // Turns the zero-based profileIndex into the one-based profile number the commands
            // carry, so index 0 becomes profile 1.
            var applyProfiles = new List<int> { (profileIndex + 1) };

            var cmd = new UniversalQueueCMD(new List<UniversalCMDBase>
            {
                CreateFrameLightCMD(applyProfiles,frames),
                CreateBrightnessCMD(applyProfiles, Settings.Instance.MouseBrightness),
                CreateSensorCMD(applyProfiles, preset),
                CreateDpiCMD(applyProfiles, preset, MaxDPI),
                _controller.CreateKeyAssignCMD(applyProfiles, preset.Mouse.Assignments, KEY_DEF_LAYER),
                _controller.CreateMacroAssignCMD(applyProfiles, preset.Mouse.Assignments, preset.Mouse.Macros, KEY_DEF_LAYER)
            })
            {
                // The queue's progress goes to OnUpdateSyncProgress, which raises OnPresetSynced
                // when the progress reaches 10000.
                Handler = OnUpdateSyncProgress
            };

            ClearLightingCommands();
            AddCommand(cmd);
        }

        protected override void OnUpdateSyncProgress(HXCommandBase cmd, object info)
        {
            base.OnUpdateSyncProgress(cmd, info);

            // Casting info to int means the handler must pass a boxed int.
            if ((int)info == 10000)
            {
                OnPresetSynced(cmd, null);
            }
        }

        public override void PreStop()
        {
            StopAllEngines();
        }

        protected BrightnessCMD CreateBrightnessCMD(IList<int> applyProfiles, int brightness)
        {
            return new BrightnessCMD(applyProfiles, brightness);
        }

        protected FrameLightCMD CreateFrameLightCMD(IList<int> applyProfiles, List<List<LightingItem>> frames)
        {
            var presetLightPayload = new PresetLightPayload
            {
                ApplyProfiles = applyProfiles,
                Layer1 = new Layer1Effect()
                {
                    Mode = PresetLightModes.FrameLightingMode,
                    FrameInertvalSpeed = 1000 / FramePerSecond
                }
            };

            // Only the first TriggeredFade effect counts. Without one, Layer2 stays unset and the
            // frames go out with no trigger layer.
            var effect = GetSafePreset().Mouse.Effects.FirstOrDefault(x => x.Type == Effects.Mouse.MouseEffectType.TriggeredFade);

            if (effect != null)
            {
                var triggerInterval = ConvertTriggerEffectInterval(effect);
                var tuple = ConvertColorLevelInfo(effect.Color);

                presetLightPayload.Layer2 = new Layer2Effect
                {
                    Mode = PresetLightTriggerEffects.TriggerMode,
                    FrameInterval = triggerInterval,
                    Direction = PresetLightDirections.None,
                    ColorLevelType = tuple.Item1,
                    ColorLevels = tuple.Item2
                };
            }

            return new FrameLightCMD(frames, presetLightPayload);
        }

        protected MouseDpiCMD CreateDpiCMD(IList<int> applyProfiles, Preset preset, int maxDpi)
        {
            var dpiPayload = new MouseDpiPayload
            {
                PollingRateConfig = (PollingRates)preset.Mouse.PollingRate,
                CurrentApplyIndex = (byte)preset.Mouse.DPIStage,
                AllDpiConfigs = new List<DpiConfig>(),
                ApplyProfiles = applyProfiles
            };

            foreach (var dpi in preset.Mouse.DPIs)
            {
                // Any stage above the cap is lowered to it, so 30000 becomes 26000 when MaxDPI is
                // 26000.
                var resolution = dpi.Dpi > maxDpi ? maxDpi : dpi.Dpi;

                var dpiConfig = new DpiConfig
                {
                    Resolution = resolution,
                    Color = dpi.Color,
                };

                dpiPayload.AllDpiConfigs.Add(dpiConfig);
            }

            return new MouseDpiCMD(dpiPayload);
        }

        protected MouseSensorCMD CreateSensorCMD(IList<int> applyProfiles, Preset preset)
        {
            var pl = new MouseSensorPayload
            {
                ApplyProfiles = applyProfiles,
                IsSnapEnable = false,
                IsTuneEnable = false,
                LiftDistance = (LiftDistanceType)preset.Mouse.LiftOffDistance,
                TuneConfig = AngleTunes.ZeroDegree,
            };

            return new MouseSensorCMD(pl);
        }

        private Tuple<PresetLightLevelColorTypes, List<Color>> ConvertColorLevelInfo(ColorItem triggerColorItem)
        {
            // Random skips the color list altogether. Solid sends one color, TwoSolid sends two,
            // and any other type falls back to the first color only, so Colors must hold enough
            // entries for the chosen type.
            if (triggerColorItem.IsRandom)
                return Tuple.Create(PresetLightLevelColorTypes.Random, new List<Color>());

            switch (triggerColorItem.Type)
            {
                case ValriRex.Common.ColorType.Solid:
                    return Tuple.Create(PresetLightLevelColorTypes.Level1, new List<Color> { triggerColorItem.Colors[0].Color });
                case ValriRex.Common.ColorType.TwoSolid:
                    return Tuple.Create(PresetLightLevelColorTypes.Level2, new List<Color> { triggerColorItem.Colors[0].Color, triggerColorItem.Colors[1].Color });
                default:
                    return Tuple.Create(PresetLightLevelColorTypes.Level1, new List<Color> { triggerColorItem.Colors[0].Color });
            }
        }

        private int ConvertTriggerEffectInterval(Effects.Mouse.MouseEffect triggerFade)
        {
            // Spreads Speed over the subclass's frame count and truncates the result, so a Speed
            // of 1000 with 256 frames gives 3.90625, which becomes 3.
            return (int)((float)triggerFade.Speed / TriggerModeFrameCount);
        }


        //========================================
        // New APIs
        //========================================
        public async System.Threading.Tasks.Task<DeviceInforPayload> GetDeviceInformationAsync()
        {
            // Waits for the next payload the controller has posted to the channel, with 2000
            // passed as the read limit.
            var result = await _channel.ReadAsync(2000);
            return result;
        }

        public void StopAllEngines()
        {
            // The null checks let PreStop run even when an engine was never created.
            _effectEngine?.Stop();
            _queueEngine?.Stop();
            _channel?.Complete();
        }

        public DeviceInforPayload GetDeviceInformation()
        {
            // Returns null until the controller has parsed a device-information report.
            return _controller.DeviceInformation;
        }
    }
}
