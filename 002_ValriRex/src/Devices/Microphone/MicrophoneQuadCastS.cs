using ValriRex.Common;
using ValriRex.Devices.Microphone.QuadCastS;
using System.Collections.Generic;

namespace ValriRex.Devices.Microphone
{
    /// <summary>
    /// USB microphone with two light zones, built like MicrophoneDuocast: the main HID interface
    /// is the lights controller and the notification interface delivers the device's reports. The
    /// effect engine renders the zones as two keys.
    /// </summary>
    public class MicrophoneQuadCastS : SelviTecMicrophoneDevice<CMDMICQuadCastSBase, CMDMICQuadCastSShowLighting>
    {
        public MicrophoneQuadCastS()
        {
            Model = SelviTecDeviceModel.Microphone_QuadcastS;
            FramePerSecond = 25;
            Engine.DeviceModel = Model;
            CanLink = true;
            Keys.Add(new KeyMap(KeyCode.TopLed1, 0x1B1, 29, 24, 49, 0, 0, 0, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed2, 0x19A, 223, 56, 30, 1, 1, 1, 0));
        }

        protected override bool DeviceIsReady => Device != null && NotificationDevice != null;

        public override void OpenDevice(string deviceId)
        {
            // The controller in DFU mode only waits for the firmware updater, which opens it itself.
            if (Utils.IsCultureInvariantMatch(deviceId, @"HID#VID_0951&PID_1720", @"HID#VID_0951&PID_1774"))
            {
                DeviceID = deviceId;
                DFUDeviceID = deviceId;
                UpgradeMode = true;
                return;
            }
            base.OpenDevice(deviceId);
            Logger.WriteLine($"QuadCast S: open lights {deviceId} {IsOpened}");
            if (IsOpened && DeviceIsReady)
            {
                Connected = true;
                UpdateID();
                SetupDevice();
            }
        }

        public override void OpenNotification(string deviceId)
        {
            base.OpenNotification(deviceId);
            if (NotificationDevice != null)
            {
                OpenNotificationTunnel();
            }
            // Setup runs after whichever of the two interfaces opens last.
            if (IsOpened && DeviceIsReady)
            {
                Connected = true;
                UpdateID();
                SetupDevice();
            }
        }

        public override void SetupDevice()
        {
            base.SetupDevice();
            StartEffectEngine();
        }

        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            SetLightings(Keys);
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            base.SetLightings(keys);
            var cmd = new CMDMICQuadCastSShowLighting();
            lock (keys)
            {
                foreach (var item in keys)
                {
                    cmd.Colors[item.LEDMatrix.X] = item.Color;
                }
            }
            AddCommand(cmd);
        }
    }
}
