/*
 * Drives one mouse model through the SelviTec device base: the constructor sets frame rate,
 * capabilities and starting preset, and fills a table from requested sensor DPI values to
 * device-side indexes, plus a single LED key. SetupDevice runs once the device and notification
 * handles are both open, and InitDevice reads the colour skin from the device before starting the
 * effect engine. Preset changes go through ApplyPreset into profile, DPI-switch and key-map
 * commands queued with AddCommand, and each converts requested DPIs to indexes by scanning
 * DPIMaps. Incoming reports become acknowledgements, button events or DPI-level changes, and
 * FlushSyncFramesToDevice batches profile, DPI, frames and key map into one command collection.
 */
using System.Collections.Generic;
using System.Linq;

using ValriRex.Common;
using ValriRex.Effects.Mouse;
using Model = ValriRex.Model;

namespace ValriRex.Devices.Mouse
{
    using PulsefireHaste;

    public class MousePulsefireHaste : SelviTecMouseDevice<CMDMSPulsefireHasteBase, CMDMSPulsefireHasteShowLighting>
    {
        #region Constructor

        public MousePulsefireHaste()
        {
            // The model is set first because Engine.DeviceModel is copied from it further down.
            Model = SelviTecDeviceModel.MousePulsefireHaste;

            // FramePerSecond also feeds the sync frame interval in FlushSyncFramesToDevice: at 20
            // it gives 1000 / 20 - 15 = 35.
            FramePerSecond = 20;
            MaxSyncFrameCount = 120;

            // lights
            SetupDPIMaps();
            SetupKeys();

            Engine.DeviceModel = Model;            

            DFUNeedReboot = false;
            CapKeyAssignments = true;
            CapMacros = true;

            // The device starts on preset 4; GetSafePreset is what the command builders read the
            // active preset through.
            CurrentPresetID = 4;
        }

        #endregion Constructor

        /// <summary>
        /// Appends pairs of device index (Key) and DPI value (Value) after whatever the base adds.
        /// Values rise in steps of 100 from 100 to 16000 while keys rise with gaps, so DPI and
        /// index differ by an uneven amount. The lookup loops elsewhere stop at the first Value
        /// above the request, so entries must stay in ascending Value order or later matches are
        /// never reached.
        /// </summary>
        protected override void SetupDPIMaps()
        {
            base.SetupDPIMaps();

            DPIMaps.Add(new KeyValuePair<int, int>(0, 100));
            DPIMaps.Add(new KeyValuePair<int, int>(1, 200));
            DPIMaps.Add(new KeyValuePair<int, int>(2, 300));
            DPIMaps.Add(new KeyValuePair<int, int>(4, 400));
            DPIMaps.Add(new KeyValuePair<int, int>(5, 500));
            DPIMaps.Add(new KeyValuePair<int, int>(6, 600));
            DPIMaps.Add(new KeyValuePair<int, int>(7, 700));
            DPIMaps.Add(new KeyValuePair<int, int>(8, 800));
            DPIMaps.Add(new KeyValuePair<int, int>(9, 900));
            DPIMaps.Add(new KeyValuePair<int, int>(10, 1000));
            DPIMaps.Add(new KeyValuePair<int, int>(11, 1100));
            DPIMaps.Add(new KeyValuePair<int, int>(12, 1200));
            DPIMaps.Add(new KeyValuePair<int, int>(13, 1300));
            DPIMaps.Add(new KeyValuePair<int, int>(15, 1400));
            DPIMaps.Add(new KeyValuePair<int, int>(16, 1500));
            DPIMaps.Add(new KeyValuePair<int, int>(17, 1600));
            DPIMaps.Add(new KeyValuePair<int, int>(18, 1700));
            DPIMaps.Add(new KeyValuePair<int, int>(19, 1800));
            DPIMaps.Add(new KeyValuePair<int, int>(20, 1900));
            DPIMaps.Add(new KeyValuePair<int, int>(21, 2000));
            DPIMaps.Add(new KeyValuePair<int, int>(23, 2100));
            DPIMaps.Add(new KeyValuePair<int, int>(24, 2200));
            DPIMaps.Add(new KeyValuePair<int, int>(25, 2300));
            DPIMaps.Add(new KeyValuePair<int, int>(26, 2400));
            DPIMaps.Add(new KeyValuePair<int, int>(27, 2500));
            DPIMaps.Add(new KeyValuePair<int, int>(29, 2600));
            DPIMaps.Add(new KeyValuePair<int, int>(30, 2700));
            DPIMaps.Add(new KeyValuePair<int, int>(31, 2800));
            DPIMaps.Add(new KeyValuePair<int, int>(32, 2900));
            DPIMaps.Add(new KeyValuePair<int, int>(33, 3000));
            DPIMaps.Add(new KeyValuePair<int, int>(34, 3100));
            DPIMaps.Add(new KeyValuePair<int, int>(35, 3200));
            DPIMaps.Add(new KeyValuePair<int, int>(37, 3400));
            DPIMaps.Add(new KeyValuePair<int, int>(38, 3500));
            DPIMaps.Add(new KeyValuePair<int, int>(39, 3600));
            DPIMaps.Add(new KeyValuePair<int, int>(40, 3700));
            DPIMaps.Add(new KeyValuePair<int, int>(42, 3800));
            DPIMaps.Add(new KeyValuePair<int, int>(43, 3900));
            DPIMaps.Add(new KeyValuePair<int, int>(44, 4000));
            DPIMaps.Add(new KeyValuePair<int, int>(45, 4100));
            DPIMaps.Add(new KeyValuePair<int, int>(46, 4200));
            DPIMaps.Add(new KeyValuePair<int, int>(47, 4300));
            DPIMaps.Add(new KeyValuePair<int, int>(49, 4400));
            DPIMaps.Add(new KeyValuePair<int, int>(50, 4500));
            DPIMaps.Add(new KeyValuePair<int, int>(51, 4600));
            DPIMaps.Add(new KeyValuePair<int, int>(52, 4700));
            DPIMaps.Add(new KeyValuePair<int, int>(53, 4800));
            DPIMaps.Add(new KeyValuePair<int, int>(55, 4900));
            DPIMaps.Add(new KeyValuePair<int, int>(56, 5000));
            DPIMaps.Add(new KeyValuePair<int, int>(57, 5100));
            DPIMaps.Add(new KeyValuePair<int, int>(58, 5200));
            DPIMaps.Add(new KeyValuePair<int, int>(59, 5300));
            DPIMaps.Add(new KeyValuePair<int, int>(60, 5400));
            DPIMaps.Add(new KeyValuePair<int, int>(62, 5500));
            DPIMaps.Add(new KeyValuePair<int, int>(63, 5600));
            DPIMaps.Add(new KeyValuePair<int, int>(64, 5700));
            DPIMaps.Add(new KeyValuePair<int, int>(65, 5800));
            DPIMaps.Add(new KeyValuePair<int, int>(67, 5900));
            DPIMaps.Add(new KeyValuePair<int, int>(68, 6000));
            DPIMaps.Add(new KeyValuePair<int, int>(69, 6100));
            DPIMaps.Add(new KeyValuePair<int, int>(70, 6200));
            DPIMaps.Add(new KeyValuePair<int, int>(71, 6300));
            DPIMaps.Add(new KeyValuePair<int, int>(72, 6400));
            DPIMaps.Add(new KeyValuePair<int, int>(73, 6500));
            DPIMaps.Add(new KeyValuePair<int, int>(74, 6600));
            DPIMaps.Add(new KeyValuePair<int, int>(76, 6700));
            DPIMaps.Add(new KeyValuePair<int, int>(77, 6800));
            DPIMaps.Add(new KeyValuePair<int, int>(78, 6900));
            DPIMaps.Add(new KeyValuePair<int, int>(79, 7000));
            DPIMaps.Add(new KeyValuePair<int, int>(80, 7100));
            DPIMaps.Add(new KeyValuePair<int, int>(81, 7200));
            DPIMaps.Add(new KeyValuePair<int, int>(82, 7300));
            DPIMaps.Add(new KeyValuePair<int, int>(83, 7400));
            DPIMaps.Add(new KeyValuePair<int, int>(84, 7500));
            DPIMaps.Add(new KeyValuePair<int, int>(85, 7600));
            DPIMaps.Add(new KeyValuePair<int, int>(86, 7700));
            DPIMaps.Add(new KeyValuePair<int, int>(87, 7800));
            DPIMaps.Add(new KeyValuePair<int, int>(88, 7900));
            DPIMaps.Add(new KeyValuePair<int, int>(89, 8000));
            DPIMaps.Add(new KeyValuePair<int, int>(90, 8100));
            DPIMaps.Add(new KeyValuePair<int, int>(92, 8200));
            DPIMaps.Add(new KeyValuePair<int, int>(93, 8300));
            DPIMaps.Add(new KeyValuePair<int, int>(94, 8400));
            DPIMaps.Add(new KeyValuePair<int, int>(95, 8500));
            DPIMaps.Add(new KeyValuePair<int, int>(96, 8600));
            DPIMaps.Add(new KeyValuePair<int, int>(98, 8700));
            DPIMaps.Add(new KeyValuePair<int, int>(99, 8800));
            DPIMaps.Add(new KeyValuePair<int, int>(100, 8900));
            DPIMaps.Add(new KeyValuePair<int, int>(101, 9000));
            DPIMaps.Add(new KeyValuePair<int, int>(103, 9100));
            DPIMaps.Add(new KeyValuePair<int, int>(104, 9200));
            DPIMaps.Add(new KeyValuePair<int, int>(105, 9300));
            DPIMaps.Add(new KeyValuePair<int, int>(106, 9400));
            DPIMaps.Add(new KeyValuePair<int, int>(107, 9500));
            DPIMaps.Add(new KeyValuePair<int, int>(108, 9600));
            DPIMaps.Add(new KeyValuePair<int, int>(110, 9700));
            DPIMaps.Add(new KeyValuePair<int, int>(111, 9800));
            DPIMaps.Add(new KeyValuePair<int, int>(112, 9900));
            DPIMaps.Add(new KeyValuePair<int, int>(113, 10000));
            DPIMaps.Add(new KeyValuePair<int, int>(114, 10100));
            DPIMaps.Add(new KeyValuePair<int, int>(116, 10200));
            DPIMaps.Add(new KeyValuePair<int, int>(117, 10300));
            DPIMaps.Add(new KeyValuePair<int, int>(118, 10400));
            DPIMaps.Add(new KeyValuePair<int, int>(119, 10500));
            DPIMaps.Add(new KeyValuePair<int, int>(120, 10600));
            DPIMaps.Add(new KeyValuePair<int, int>(122, 10700));
            DPIMaps.Add(new KeyValuePair<int, int>(123, 10800));
            DPIMaps.Add(new KeyValuePair<int, int>(124, 10900));
            DPIMaps.Add(new KeyValuePair<int, int>(125, 11000));
            DPIMaps.Add(new KeyValuePair<int, int>(126, 11100));
            DPIMaps.Add(new KeyValuePair<int, int>(128, 11200));
            DPIMaps.Add(new KeyValuePair<int, int>(129, 11300));
            DPIMaps.Add(new KeyValuePair<int, int>(130, 11400));
            DPIMaps.Add(new KeyValuePair<int, int>(131, 11500));
            DPIMaps.Add(new KeyValuePair<int, int>(132, 11600));
            DPIMaps.Add(new KeyValuePair<int, int>(134, 11700));
            DPIMaps.Add(new KeyValuePair<int, int>(135, 11800));
            DPIMaps.Add(new KeyValuePair<int, int>(136, 11900));
            DPIMaps.Add(new KeyValuePair<int, int>(137, 12000));
            DPIMaps.Add(new KeyValuePair<int, int>(138, 12100));
            DPIMaps.Add(new KeyValuePair<int, int>(139, 12200));
            DPIMaps.Add(new KeyValuePair<int, int>(140, 12300));
            DPIMaps.Add(new KeyValuePair<int, int>(141, 12400));
            DPIMaps.Add(new KeyValuePair<int, int>(142, 12500));
            DPIMaps.Add(new KeyValuePair<int, int>(143, 12600));
            DPIMaps.Add(new KeyValuePair<int, int>(144, 12700));
            DPIMaps.Add(new KeyValuePair<int, int>(146, 12800));
            DPIMaps.Add(new KeyValuePair<int, int>(147, 12900));
            DPIMaps.Add(new KeyValuePair<int, int>(148, 13000));
            DPIMaps.Add(new KeyValuePair<int, int>(149, 13100));
            DPIMaps.Add(new KeyValuePair<int, int>(150, 13200));
            DPIMaps.Add(new KeyValuePair<int, int>(151, 13300));
            DPIMaps.Add(new KeyValuePair<int, int>(152, 13400));
            DPIMaps.Add(new KeyValuePair<int, int>(153, 13500));
            DPIMaps.Add(new KeyValuePair<int, int>(154, 13600));
            DPIMaps.Add(new KeyValuePair<int, int>(155, 13700));
            DPIMaps.Add(new KeyValuePair<int, int>(156, 13800));
            DPIMaps.Add(new KeyValuePair<int, int>(158, 13900));
            DPIMaps.Add(new KeyValuePair<int, int>(159, 14000));
            DPIMaps.Add(new KeyValuePair<int, int>(160, 14100));
            DPIMaps.Add(new KeyValuePair<int, int>(161, 14200));
            DPIMaps.Add(new KeyValuePair<int, int>(162, 14300));
            DPIMaps.Add(new KeyValuePair<int, int>(164, 14400));
            DPIMaps.Add(new KeyValuePair<int, int>(165, 14500));
            DPIMaps.Add(new KeyValuePair<int, int>(166, 14600));
            DPIMaps.Add(new KeyValuePair<int, int>(167, 14700));
            DPIMaps.Add(new KeyValuePair<int, int>(168, 14800));
            DPIMaps.Add(new KeyValuePair<int, int>(170, 14900));
            DPIMaps.Add(new KeyValuePair<int, int>(171, 15000));
            DPIMaps.Add(new KeyValuePair<int, int>(172, 15100));
            DPIMaps.Add(new KeyValuePair<int, int>(173, 15200));
            DPIMaps.Add(new KeyValuePair<int, int>(174, 15300));
            DPIMaps.Add(new KeyValuePair<int, int>(176, 15400));
            DPIMaps.Add(new KeyValuePair<int, int>(177, 15500));
            DPIMaps.Add(new KeyValuePair<int, int>(178, 15600));
            DPIMaps.Add(new KeyValuePair<int, int>(179, 15700));
            DPIMaps.Add(new KeyValuePair<int, int>(181, 15800));
            DPIMaps.Add(new KeyValuePair<int, int>(182, 15900));
            DPIMaps.Add(new KeyValuePair<int, int>(183, 16000));
        }

        /// <summary>
        /// Adds the only lighting key; SetLightings therefore sends one colour, the colour of this
        /// key.
        /// </summary>
        private void SetupKeys()
        {
            Keys.Add(new KeyMap(Common.KeyCode.TopLed1, 433, 36, 23, 45, 0, 0));
        }

        /// <summary>
        /// Both handles are required, so SetupDevice runs only from whichever of OpenDevice or
        /// OpenNotification completes the pair.
        /// </summary>
        protected override bool DeviceIsReady => Device != null && NotificationDevice != null;

        /// <summary>
        /// Queries device info by calling Execute directly instead of queuing with AddCommand, and
        /// reads ColorSkin from the command after it returns, before the effect engine starts.
        /// </summary>
        protected override void InitDevice()
        {
            var getDeviceInfoCMD = new CMDMSPulsefireHasteGetDeviceInfo();
            getDeviceInfoCMD.Execute(this);

            ColorSkin = getDeviceInfoCMD.ColorSkin;

            StartEffectEngine();
        }

        /// <summary>
        /// UpdateID runs here and not in OpenNotification. Setup is skipped while in upgrade mode
        /// or when the center holds newer built-in firmware for this device, leaving the device
        /// open but unconfigured.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            UpdateID();

            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                if (DeviceIsReady)
                {
                    SetupDevice();
                }
            }
        }

        /// <summary>
        /// Same gate as OpenDevice, so whichever handle opens last triggers SetupDevice; the first
        /// one to open finds DeviceIsReady false.
        /// </summary>
        public override void OpenNotification(string deviceId)
        {
            base.OpenNotification(deviceId);

            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                if (DeviceIsReady)
                {
                    SetupDevice();
                }
            }
        }

        /// <summary>
        /// Decodes reports by their leading bytes after the base has seen them. A report starting
        /// 0x05 followed by three 0xac bytes is answered with EchoAck; 0x05 0x04 is a button event;
        /// 0x05 0x09 is a DPI level change. Reports matching none of these are left to the base
        /// alone.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);

            if (buffer[0] == 0x05 && buffer[1] == 0xac && buffer[2] == 0xac && buffer[3] == 0xac)
            {
                EchoAck();
            }
            else
            if (buffer[0] == 0x05 && buffer[1] == 0x04)
            {
                // Button codes are single values (1, 2, 4, 8, 0x10, 0x55); any other value,
                // including two bits set at once, leaves the key as Void, and it is still passed
                // to OnKeyReceived.
                Common.KeyCode key = Common.KeyCode.Void;

                if (buffer[2] == 1)
                    key = Common.KeyCode.MouseButtonLeft;
                else
                if (buffer[2] == 2)
                    key = Common.KeyCode.MouseButtonRight;
                else
                if (buffer[2] == 4)
                    key = Common.KeyCode.MouseButtonMiddle;
                else
                if (buffer[2] == 8)
                    key = Common.KeyCode.MouseButtonForward;
                else
                if (buffer[2] == 0x10)
                    key = Common.KeyCode.MouseButtonBack;
                else
                if (buffer[2] == 0x55)
                    key = Common.KeyCode.MouseButtonDPI;

                // The fourth byte is passed through as the second argument to OnKeyReceived.
                OnKeyReceived(key, buffer[3]);
            }
            else
            if (buffer[0] == 0x05 && buffer[1] == 0x09)
            {
                // The level comes from the fifth byte; the fourth is not read in this branch.
                OnMouseDPILevelChanged(buffer[4]);
            }
        }

        /// <summary>
        /// Every outgoing buffer is 65 bytes.
        /// </summary>
        public override byte[] CreateBuffer() => new byte[65];

        /// <summary>
        /// Stops without sending when no preset is available. When the preset uses base key
        /// assignments, the whole base preset's Mouse settings are sent instead of the active
        /// preset's.
        /// </summary>
        public override void ApplyKeyAssignments()
        {
            base.ApplyKeyAssignments();

            var preset = GetSafePreset();
            if (preset == null)
                return;

            if (preset.Mouse.UseBaseKeyAssignments)
                preset = Model::Preset.BasePreset;
            
            CMDMSPulsefireHasteSetKeyMap command = new CMDMSPulsefireHasteSetKeyMap
            {
                Settings = preset.Mouse,
            };

            AddCommand(command);
        }

        public override void ApplySensorDPIs()
        {
            // Nothing beyond the base; DPIs reach the device through the profile command in
            // ApplyBasicSettings.
            base.ApplySensorDPIs();
        }

        /// <summary>
        /// Builds a profile command (brightness from global settings, DPI count, polling rate,
        /// per-stage colours and indexes), then a command selecting the current DPI stage, both
        /// queued in that order.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            var preset = GetSafePreset();
            if (preset == null)
                return;

            if (preset.Mouse.UseBaseKeyAssignments)
                preset = Model::Preset.BasePreset;

            var command1 = new CMDMSPulsefireHasteSetProfile
            {
                Brightness = (byte)Model::Settings.Instance.MouseBrightness,
                DPICount = (byte)preset.Mouse.DPIs.Count,
                PollingRate = preset.Mouse.PollingRate
            };

            // Each requested DPI becomes the Key of the last DPIMaps entry whose Value does not
            // exceed it. Example: 1650 passes 1600 (key 17), stops at 1700, giving 17; any request
            // below 100 never matches and stays 0.
            ushort dpi = 0;
            for (int i = 0; i < preset.Mouse.DPIs.Count; i++)
            {
                // Colours and indexes are written by stage position, so the command's arrays must
                // hold at least DPIs.Count entries.
                command1.DPIColors[i] = preset.Mouse.DPIs[i].Color;

                dpi = 0;
                for (int j = 0; j < DPIMaps.Count; j++)
                {
                    if (DPIMaps[j].Value > preset.Mouse.DPIs[i].Dpi)
                        break;
                    dpi = (ushort)DPIMaps[j].Key;
                }
                command1.DPIs[i] = dpi;
            }

            AddCommand(command1);

            // DPIStage is narrowed to a byte.
            var command2 = new CMDMSPulsefireHasteSwitchDPI
            {
                DPI = (byte)preset.Mouse.DPIStage,
            };

            AddCommand(command2);
        }

        /// <summary>
        /// Sends basic settings first, then key assignments, then sensor DPIs, each queued
        /// separately.
        /// </summary>
        public override void ApplyPreset(Model::Preset preset)
        {
            base.ApplyPreset(preset);

            ApplyBasicSettings();
            ApplyKeyAssignments();
            ApplySensorDPIs();
        }

        public override void SetAllLEDOff()
        {
        }

        /// <summary>
        /// Re-sends the same profile command that ApplyBasicSettings builds, with the same DPI
        /// lookup, but without the DPI-stage switch.
        /// </summary>
        void ChangeBrightnessAndPollingRate()
        {
            var preset = GetSafePreset();
            if (preset == null)
                return;

            if (preset.Mouse.UseBaseKeyAssignments)
                preset = Model::Preset.BasePreset;

            var command = new CMDMSPulsefireHasteSetProfile
            {
                Brightness = (byte)Model::Settings.Instance.MouseBrightness,
                DPICount = (byte)preset.Mouse.DPIs.Count,
                PollingRate = preset.Mouse.PollingRate
            };

            ushort dpi = 0;
            for (int i = 0; i < preset.Mouse.DPIs.Count; i++)
            {
                command.DPIColors[i] = preset.Mouse.DPIs[i].Color;

                dpi = 0;
                for (int j = 0; j < DPIMaps.Count; j++)
                {
                    if (DPIMaps[j].Value > preset.Mouse.DPIs[i].Dpi)
                        break;
                    dpi = (ushort)DPIMaps[j].Key;
                }
                command.DPIs[i] = dpi;
            }

            AddCommand(command);
        }

        /// <summary>
        /// The brightness argument is not used here directly; the resent profile reads
        /// Settings.Instance.MouseBrightness, so that setting has to hold the new value for the
        /// device to change.
        /// </summary>
        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);

            ChangeBrightnessAndPollingRate();
        }

        /// <summary>
        /// Each key overwrites Color, so only the last key's colour is sent; with an empty list the
        /// command keeps whatever colour its constructor set.
        /// </summary>
        public override void SetLightings(IList<KeyMap> keys)
        {
            var command = new CMDMSPulsefireHasteShowLighting();
            foreach (var key in keys)
            {
                command.Color = key.Color;
            }

            AddCommand(command);
        }

        /// <summary>
        /// The frame items are handed only to the base; the device receives the colour currently
        /// held in Keys.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);

            SetLightings(Keys);
        }

        /// <summary>
        /// Queues one collection instead of separate commands: profile, DPI-stage switch,
        /// lighting-frame sync, then key map, all with IsApMode false. OnPresetSynced is set as the
        /// collection's handler, and progress is reported through OnUpdateSyncProgress.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            var preset = GetSafePreset();
            if (preset == null)
                return;

            // Commands added to this collection are queued as a single unit by the AddCommand call
            // at the end, not one by one.
            HXCommandCollection<CMDMSPulsefireHasteBase> collection = new HXCommandCollection<CMDMSPulsefireHasteBase>();

            // Unlike ApplyBasicSettings, this profile and the DPI switch are built from the active
            // preset without the base-preset substitution.
            var command1 = new CMDMSPulsefireHasteSetProfile
            {
                IsApMode = false,
                Brightness = (byte)Model::Settings.Instance.MouseBrightness,
                DPICount = (byte)preset.Mouse.DPIs.Count,
                PollingRate = preset.Mouse.PollingRate
            };

            ushort dpi = 0;
            for (int i = 0; i < preset.Mouse.DPIs.Count; i++)
            {
                command1.DPIColors[i] = preset.Mouse.DPIs[i].Color;

                dpi = 0;
                for (int j = 0; j < DPIMaps.Count; j++)
                {
                    if (DPIMaps[j].Value > preset.Mouse.DPIs[i].Dpi)
                        break;
                    dpi = (ushort)DPIMaps[j].Key;
                }
                command1.DPIs[i] = dpi;
            }

            collection.AddCommand(command1);

            // Reports zero progress before any frame is sent; the sync command later reports
            // through the same handler.
            OnUpdateSyncProgress(null, 0x00);

            var command2 = new CMDMSPulsefireHasteSwitchDPI
            {
                IsApMode = false,
                DPI = (byte)preset.Mouse.DPIStage,
            };

            collection.AddCommand(command2);

            // With 20 frames per second the interval is 1000 / 20 - 15 = 35, using integer
            // division.
            var command3 = new CMDMSPulsefireHasteSync
            {
                Frames = frames,                
                FrameInterval = (byte)(1000 / FramePerSecond - 15),
                Handler = OnUpdateSyncProgress,
            };

            // From here the base preset may replace the active one, and the effect lookups below
            // read the substituted preset.
            if (preset.Mouse.UseBaseEffects)
                preset = Model::Preset.BasePreset;

            // The first matching effect of each kind is used; others of the same kind are ignored.
            var effTriggered = preset.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.TriggeredFade);
            var effLooped = preset.Mouse.Effects.FirstOrDefault(o => o.Type == MouseEffectType.LoopedBreathing ||
                                                                     o.Type == MouseEffectType.LoopedCycle ||
                                                                     o.Type == MouseEffectType.LoopedPulse ||
                                                                     o.Type == MouseEffectType.LoopedSolid ||
                                                                     o.Type == MouseEffectType.LoopedWave);

            // An onboard fade trigger is set only when a triggered fade exists and no looped
            // effect does; otherwise the trigger fields are not set here.
            if (effTriggered != null && effLooped == null)
            {
                command3.TriggerEffect = OnboardTriggerEffect.Fade;

                // Scales the speed to 0..255 across the effect's interval range and clamps it
                // below at 0x10. Example: MinInterval 100, MaxInterval 1100, Speed 600 gives 500 /
                // 1000 * 255 = 127.5, stored as 127; Speed 110 gives 2.55, raised to 16.
                float speed = effTriggered.Speed - effTriggered.MinInterval;
                float maxspeed = effTriggered.MaxInterval - effTriggered.MinInterval;

                // A speed below MinInterval is clamped to 0 before scaling, and the later floor
                // then lifts it to 0x10.
                if (speed < 0)
                    speed = 0;

                speed /= maxspeed;
                speed *= 255;

                if (speed < 0x10)
                    speed = 0x10;

                command3.TriggerSpeed = (byte)speed;

                if (command3.TriggerSpeed > 255)
                    command3.TriggerSpeed = 255;

                command3.TriggerColor = effTriggered.Color;
            }

            // The sync command is added whether or not a trigger was set.
            collection.AddCommand(command3);

            // write back key mappings

            preset = GetSafePreset();
            // Key mappings are looked up again from the active preset, because the effect step
            // above may have replaced it with the base preset.
            if (preset.Mouse.UseBaseKeyAssignments)
                preset = Model::Preset.BasePreset;

            var command4 = new CMDMSPulsefireHasteSetKeyMap
            {
                IsApMode = false,
                Settings = preset.Mouse,
            };

            collection.AddCommand(command4);

            // OnPresetSynced is attached to the whole collection rather than to one command.
            collection.Handler = OnPresetSynced;

            AddCommand(collection);
        }
    }
}
