/*
 * Drives the FURY Ultra mousepad. The constructor registers its LEDs as keys and sets a 75-frame
 * sync limit at 20 frames per second. Live frames and SetLightings become queued ShowLighting
 * commands, stored animations become a queued Sync command, and brightness changes become
 * SetCurrentProfile commands. Each key's LEDMatrix.X picks its slot in the 24-color arrays those
 * commands send. Device setup and the reset command only happen when the device is open, not in
 * upgrade mode and has no newer built-in firmware.
 */
using ValriRex.Common;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace ValriRex.Devices.Mousepad
{
    public class MousepadFURYUltra : SelviTecMousePadDevice<CMDMSPadFURYUltraCommandBase, CMDMSPadFURYUltraShowLighting>
    {
        public MousepadFURYUltra()
        {
            this.Model = SelviTecDeviceModel.MousePad_FURYUltra;
            this.SetupKeys();
            // The engine's model is copied from Model, so Model has to be set first.
            this.Engine.DeviceModel = this.Model;
            this.DFUNeedReboot = false;
            this.MaxSyncFrameCount = 75;
            this.FramePerSecond = 20;
        }

        /// <summary>
        /// Both the command device and the notification device must be present.
        /// </summary>
        protected override bool DeviceIsReady => this.Device != null && this.NotificationDevice != null;

        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            StringBuilder stringBuilder = new StringBuilder();
            foreach (byte b in buffer)
            {
                if (stringBuilder.Length > 0)
                    stringBuilder.Append(" ");
                stringBuilder.AppendFormat("{0:X2}", (object) b);
            }
            // After the base handler runs, only a report starting with 5, 172, 172, 172 is
            // answered with EchoAck; all other reports end here.
            if ((int) buffer[0] != 5 || (int) buffer[1] != 172 || (int) buffer[2] != 172 || (int) buffer[3] != 172)
                return;
            this.EchoAck();
        }

        protected override void InitDevice()
        {
            // These two commands run directly on the device instead of being queued, and the
            // second applies the stored brightness.
            new CMDMSPadFURYUltraGetDeviceInfo().Execute((SelviTecDevice) this);
            new CMDMSPadFURYUltraSetCurrentProfile() { Brightness = (byte) Settings.Instance.MousePadBrightness }.Execute((SelviTecDevice) this);
        }

        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            // The device is set up and its effect engine started only when it is open, outside
            // upgrade mode and without newer built-in firmware. UpdateID runs in every case.
            if (this.IsOpened && !this.UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                this.SetupDevice();
                this.StartEffectEngine();
            }
            this.UpdateID();
        }

        protected override void FlushSyncFramesToDevice(
          List<List<LightingItem>> frames,
          int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);
            // Each frame gets its own 24-slot array, and slots that no item maps to stay unset.
            Color[][] colors = new Color[frames.Count][];
            for (int index1 = 0; index1 < frames.Count; ++index1)
            {
                colors[index1] = new Color[24];
                // Keys is locked during the lookup. An item maps to the key whose Column equals
                // its X and whose Row equals its Y. Items with no match are dropped, and a later
                // item for the same LED overwrites an earlier one.
                lock (this.Keys)
                {
                    for (int index2 = 0; index2 < frames[index1].Count; ++index2)
                    {
                        KeyMap controlButton = this.Keys.FirstOrDefault<KeyMap>((Func<KeyMap, bool>) (o => o.Column == frames[index1][index2].X && o.Row == frames[index1][index2].Y));
                        if (controlButton != null)
                            colors[index1][(int) controlButton.LEDMatrix.X] = frames[index1][index2].Color;
                    }
                }
            }
            HXCommandCollection<CMDMSPadFURYUltraCommandBase> command = new HXCommandCollection<CMDMSPadFURYUltraCommandBase>();
            // Interval is 1000 / FramePerSecond, which is 50 at 20 frames per second.
            command.AddCommand((CMDMSPadFURYUltraCommandBase) new CMDMSPadFURYUltraSync(colors)
            {
                Handler = new HXCommandHandler(this.OnUpdateSyncProgress),
                Interval = (byte) (1000 / this.FramePerSecond)
            });
            // The collection reports completion to OnPresetSynced, while the Sync command inside
            // it reports progress to OnUpdateSyncProgress.
            command.Handler = new HXCommandHandler(this.OnPresetSynced);
            this.AddCommand(command);
        }

        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            // Sends the whole key set, not only the items passed in.
            this.SetLightings((IList<KeyMap>) this.Keys);
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            base.SetLightings(keys);
            CMDMSPadFURYUltraShowLighting udmsPadFuryUltraShowLighting = new CMDMSPadFURYUltraShowLighting();
            // Colors are copied under a lock on keys, and every LEDMatrix.X must be below 24.
            lock (keys)
            {
                foreach (KeyMap key in (IEnumerable<KeyMap>) keys)
                    udmsPadFuryUltraShowLighting.Colors[(int) key.LEDMatrix.X] = key.Color;
            }
            this.AddCommand((CMDMSPadFURYUltraCommandBase) udmsPadFuryUltraShowLighting);
        }

        private void SetupKeys()
        {
            // Twenty LEDs are registered here, fewer than the 24 color slots that the commands
            // carry.
            this.Keys.Add(new KeyMap(KeyCode.TopLed1, 433, 29, 24, 49, 8, 0, (byte) 0, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed2, 410, 223, 56, 30, 9, 0, (byte) 1, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed3, 410, 223, 56, 30, 10, 0, (byte) 2, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed4, 410, 223, 56, 30, 11, 0, (byte) 3, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed5, 410, 223, 56, 30, 12, 0, (byte) 4, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed6, 410, 223, 56, 30, 13, 0, (byte) 5, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed7, 410, 223, 56, 30, 14, 0, (byte) 6, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed8, 410, 223, 56, 30, 0, 0, (byte) 7, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed9, 410, 223, 56, 30, 1, 0, (byte) 8, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed10, 410, 223, 56, 30, 2, 0, (byte) 9, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed11, 410, 223, 56, 30, 3, 0, (byte) 10, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed12, 410, 223, 56, 30, 4, 0, (byte) 11, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed13, 410, 223, 56, 30, 5, 0, (byte) 12, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed14, 410, 223, 56, 30, 6, 0, (byte) 13, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed15, 410, 223, 56, 30, 7, 0, (byte) 14, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed16, 410, 223, 56, 30, 5, 1, (byte) 15, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed17, 410, 223, 56, 30, 6, 1, (byte) 16, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed18, 410, 223, 56, 30, 7, 1, (byte) 17, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed19, 410, 223, 56, 30, 8, 1, (byte) 18, (byte) 0));
            this.Keys.Add(new KeyMap(KeyCode.TopLed20, 410, 223, 56, 30, 9, 1, (byte) 19, (byte) 0));
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();
            // Reapplies the stored brightness through a queued command.
            this.ChangeBrightness(Settings.Instance.MousePadBrightness);
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            this.AddCommand((CMDMSPadFURYUltraCommandBase) new CMDMSPadFURYUltraSetCurrentProfile()
            {
                Brightness = (byte) brightness
            });
        }

        public override void ResetToDefault()
        {
            // The reset command is queued only under the same conditions as setup in OpenDevice,
            // while the base reset runs regardless.
            if (this.IsOpened && !this.UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                this.AddCommand((CMDMSPadFURYUltraCommandBase) new CMDMSPadFURYUltraResetToDefault());
            base.ResetToDefault();
        }
    }
}
