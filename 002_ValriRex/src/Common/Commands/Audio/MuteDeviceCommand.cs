/*
 * Sets mute on the audio endpoints of the device found by DeviceId, and DeviceType picks which
 * ones: output endpoints for Sound, input endpoints for Microphone, and the sidetone of output
 * endpoints for Sidetone. For microphone muting, some models also get the new state through their
 * own device class. An unknown DeviceId returns the base result without logging.
 */
using Libs.NGeniousAudio.Toolbox;
using ValriRex.Devices;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Windows.UI.Notifications;

namespace ValriRex.Common.Commands.Audio
{
    public class MuteDeviceCommand : Command
    {
        public AudioDeviceType DeviceType { get; set; }
        public string DeviceId { get; set; }
        public Boolean Muted { get; set; }

        protected override Task<ValueSet> RunAsync()
        {
            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);

            if (device == null)
            {
                return base.RunAsync();
            }

            Logger.WriteLine($"MuteDeviceCommand, deviceID: {DeviceId}, device type: {DeviceType}, muted: {Muted}");

            // This is the same lock AdjustVolumeCommand takes, so the mute loop and the volume
            // loop for one device never run at the same time.
            lock (device.AudioDevices)
            { 
                foreach (var d in device.AudioDevices)
                {
                    switch (DeviceType)
                    {
                        case AudioDeviceType.Sound:
                            if (d.DataFlow == ValriRex.Common.Devices.AudioDeviceDataFlow.Render)
                            {
                                d.Muted = this.Muted;
                            }
                            break;

                        case AudioDeviceType.Microphone:
                            if (d.DataFlow == ValriRex.Common.Devices.AudioDeviceDataFlow.Capture)
                            {
                                d.Muted = this.Muted;
                                // The model-specific calls run once per input endpoint, so a
                                // device with two of them gets ChangeMicrophoneMuteStatus twice.
                                // If the cast fails, the call is skipped and only the endpoint
                                // mute set above applies.
                                if (device.Model == SelviTecDeviceModel.Mircophone_Solocast)
                                {
                                    (device as SelviTecMicrophoneDevice)?.ChangeMicrophoneMuteStatus(Muted);
                                }
                                if( device.Model == SelviTecDeviceModel.Headset_Cloud2CoreWireless
                                    || device.Model == SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread
                                    || device.Model == SelviTecDeviceModel.Headset_Ralphie
                                    || device.Model == SelviTecDeviceModel.Headset_Cloud3Wireless)
                                {
                                    (device as SelviTecHeadsetDevice)?.ChangeMicrophoneMuteStatus(Muted);

                                }
                            }
                            break;

                        case AudioDeviceType.Sidetone:
                            if (d.DataFlow == ValriRex.Common.Devices.AudioDeviceDataFlow.Render)
                            {
                                d.SidetoneMuted = this.Muted;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            return base.RunAsync();
        }
    }
}
