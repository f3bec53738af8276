/*
 * Drives a two-LED mousepad through queued commands. On open it reads the active onboard profile,
 * keeps its slot and brightness in static fields, switches to AP mode and starts the effect
 * engine. Live frames become ShowLighting commands, and saved animations become a Sync followed by
 * three SetProfile commands. PreStop restores the remembered profile, and since each key's
 * LEDMatrix.X picks the LED, it must be 0 or 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Devices.Mousepad
{
    public class MousepadPulsefireMatRGB : SelviTecMousePadDevice<CMDMSPadFURYSRGBCommandBase, CMDMSPadFURYSRGBShowLighting>
    {
        /// <summary>
        /// Static, so every instance shares these values; they are written at init and by each
        /// flush, and read in PreStop.
        /// </summary>
        private static byte _onboardPresetId = 0;
        private static byte _onboardBrightness = 0;

        public MousepadPulsefireMatRGB()
        {
            Model = SelviTecDeviceModel.MousePad_PulsefireMatRGB;
            Engine.DeviceModel = Model;

            DFUNeedReboot = false;
            // At 24 fps, 240 frames make ten seconds of animation, and Sync's interval becomes 41
            // ms.
            MaxSyncFrameCount = 240;
            FramePerSecond = 24;

            CurrentPresetID = 3;

            SetupKeys();
        }

        private void SetupKeys()
        {
            Keys.Add(new Common.KeyMap(Common.KeyCode.TopLed1, 433, 29, 24, 49, 0, 0, 0, 0));
            Keys.Add(new Common.KeyMap(Common.KeyCode.TopLed2, 410, 223, 56, 30, 1, 0, 1, 0));
        }

        public override byte[] CreateBuffer()
        {
            // 65 bytes: the report ID in byte 0 plus 64 payload bytes, and Sync writes up to index
            // 64.
            return new byte[0x41];
        }

        public override void RequestAck()
        {
        }

        /// <summary>
        /// Always returns true, so GetProfile's ack handshake has no effect on this device.
        /// </summary>
        public override bool WaitAck()
        {
            return true;
        }

        public override void EchoAck()
        {
        }

        protected override void InitDevice()
        {
            new CMDMSPadFURYSRGBGetDeviceInfo
            {
                ProfileID = CurrentPresetID,
            }.Execute(this);

            // Reads the active profile so that PreStop can restore it.
            CMDMSPadFURYSRGBGetProfile cmdGetOnboardProfile = new CMDMSPadFURYSRGBGetProfile
            {
                Mode = CMDMSPadFURYSRGBGetProfile.ProfileMode.CurrentProfile,
            };
            cmdGetOnboardProfile.Execute(this);
            _onboardPresetId = cmdGetOnboardProfile.ProfileID;
            _onboardBrightness = (byte)(cmdGetOnboardProfile.Brightness * 100.0m / 255.0m);

            // Switches to AP mode with the user's brightness; slot 3 is written because AP mode
            // ignores ProfileID.
            new CMDMSPadFURYSRGBSetProfile
            {
                Brightness = (byte)ValriRex.Model.Settings.Instance.MousePadBrightness,
                ProfileID = CurrentPresetID,
                Mode = CMDMSPadFURYSRGBSetProfile.ProfileMode.AP
            }.Execute(this);

            // Enable sync (EffectEngine)
            StartEffectEngine();
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            // Setup runs only when the device is open, not upgrading, and no newer built-in
            // firmware exists; UpdateID runs in every case.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                SetupDevice();
            }
            UpdateID();
        }

        protected override void FlushSyncFramesToDevice(List<List<Common.LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            // Builds one two-slot color array per frame, indexed by each key's LEDMatrix.X.
            Common.Color[][] keyColors = new Common.Color[frames.Count][];

            for (int frameIndex = 0; frameIndex < frames.Count; frameIndex++)
            {
                keyColors[frameIndex] = new Common.Color[2];
                lock (Keys)
                {
                    for (int itemIndex = 0; itemIndex < frames[frameIndex].Count; itemIndex++)
                    {
                        // An item matches a key when Column equals X and Row equals Y; unmatched
                        // items are dropped.
                        Common.KeyMap key = Keys.FirstOrDefault(o => o.Column == frames[frameIndex][itemIndex].X && o.Row == frames[frameIndex][itemIndex].Y);
                        if (key != null)
                        {
                            keyColors[frameIndex][(int)key.LEDMatrix.X] = frames[frameIndex][itemIndex].Color;
                        }
                    }
                }
            }

            // Queued in order: upload to the slot, refresh that onboard slot, set the current
            // profile, then return to AP mode; OnPresetSynced becomes the collection's handler.
            var commandCollection = new HXCommandCollection<CMDMSPadFURYSRGBCommandBase>();
            var commandSync = new CMDMSPadFURYSRGBSync(keyColors)
            {
                Handler = OnUpdateSyncProgress,
                ProfileID = (byte)presetId,
                Interval = (byte)(1000 / FramePerSecond),
            };
            commandCollection.AddCommand(commandSync);

            // Refreshes the uploaded slot: presetId 0, 1 and 2 cast to Onboard_1, Onboard_2 and
            // Onboard_3.
            var cmdSetProfile = new CMDMSPadFURYSRGBSetProfile
            {
                Brightness = (byte)ValriRex.Model.Settings.Instance.MousePadBrightness,
                ProfileID = (byte)presetId,
                Mode = (CMDMSPadFURYSRGBSetProfile.ProfileMode)presetId
            };
            commandCollection.AddCommand(cmdSetProfile);

            var cmdSetCurrentProfile = new CMDMSPadFURYSRGBSetProfile
            {
                Brightness = (byte)ValriRex.Model.Settings.Instance.MousePadBrightness,
                ProfileID = (byte)presetId,
                Mode = CMDMSPadFURYSRGBSetProfile.ProfileMode.CurrentProfile
            };
            commandCollection.AddCommand(cmdSetCurrentProfile);

            var cmdSetApMode = new CMDMSPadFURYSRGBSetProfile
            {
                Brightness = (byte)ValriRex.Model.Settings.Instance.MousePadBrightness,
                ProfileID = (byte)presetId,
                Mode = CMDMSPadFURYSRGBSetProfile.ProfileMode.AP
            };
            commandCollection.AddCommand(cmdSetApMode);

            commandCollection.Handler = OnPresetSynced;
            AddCommand(commandCollection);

            // Recorded as soon as the commands are queued, so PreStop restores this preset.
            _onboardPresetId = (byte)presetId;
            _onboardBrightness = (byte)ValriRex.Model.Settings.Instance.MousePadBrightness;
        }

        protected override void RenderFrameToDevice(List<Common.LightingItem> items)
        {
            base.RenderFrameToDevice(items);

            // Every rendered frame sends the current key colors live through SetLightings.
            SetLightings(Keys);
        }

        public override void SetLightings(IList<Common.KeyMap> keys)
        {
            base.SetLightings(keys);

            var cmd = new CMDMSPadFURYSRGBShowLighting();
            // Locks the list, as FlushSyncFramesToDevice does for Keys.
            lock (keys)
            {
                foreach (var key in keys)
                {
                    cmd.Colors[(int)key.LEDMatrix.X] = key.Color;
                }
            }
            AddCommand(cmd);
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);

            // Brightness changes go to AP mode, which writes slot 3; values above 100 make
            // SetProfile's scaling throw when the command runs.
            var cmd = new CMDMSPadFURYSRGBSetProfile
            {
                ProfileID = CurrentPresetID,
                Brightness = (byte)brightness,
                Mode = CMDMSPadFURYSRGBSetProfile.ProfileMode.AP
            };
            AddCommand(cmd);
        }

        public override void PreStop()
        {
            base.PreStop();

            // Skipped during an upgrade or when newer built-in firmware exists, matching
            // OpenDevice's setup condition.
            if (!UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                // Restores the slot and brightness recorded at init or by the last flush, as the
                // current profile.
                var cmd = new CMDMSPadFURYSRGBSetProfile
                {
                    ProfileID = _onboardPresetId,
                    Brightness = (byte)_onboardBrightness,
                    Mode = CMDMSPadFURYSRGBSetProfile.ProfileMode.CurrentProfile
                };
                AddCommand(cmd);
            }
        }
    }


    /// <summary>
    /// Has no state or behaviour beyond an empty constructor.
    /// </summary>
    public class ProfileMousepadFurySRRB
    {
        public ProfileMousepadFurySRRB()
        {

        }
    }
}
