/*
 * Sets a volume on the audio endpoints of the device found by DeviceId, and DeviceType picks which
 * ones: output endpoints for Sound, input endpoints for Microphone, and the sidetone of output
 * endpoints for Sidetone. If DeviceId matches no device, nothing changes and the base result is
 * still returned.
 */
using Libs.NGeniousAudio.Toolbox;
using ValriRex.Audio;
using ValriRex.Devices;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Windows.UI.Notifications;

namespace ValriRex.Common.Commands.Audio
{
    public class AdjustVolumeCommand : Command
    {
        public AudioDeviceType DeviceType { get; set; }
        public string DeviceId { get; set; }
        public float Volume { get; set; }

        protected override Task<ValueSet> RunAsync()
        {
            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);

            if (device != null)
            {
                // Locking the AudioDevices list makes this loop wait for, and block, other code
                // that locks the same list, such as MuteDeviceCommand.
                lock (device.AudioDevices)
                {
                    foreach (MMDevice d in device.AudioDevices)
                    {
                        switch (DeviceType)
                        {
                            case AudioDeviceType.Sound:
                                if (d.DataFlow == ValriRex.Common.Devices.AudioDeviceDataFlow.Render)
                                {
                                    d.Volume = this.Volume;
                                }
                                break;

                            case AudioDeviceType.Microphone:
                                if (d.DataFlow == ValriRex.Common.Devices.AudioDeviceDataFlow.Capture)
                                {
                                    d.Volume = this.Volume;
                                }
                                break;
                            case AudioDeviceType.Sidetone:
                                if (d.DataFlow == ValriRex.Common.Devices.AudioDeviceDataFlow.Render)
                                {
                                    // These three headset models call ApplySidetoneSettings
                                    // instead, and when the cast succeeds the break leaves the
                                    // switch, so SidetoneVolume isn't written and this.Volume
                                    // isn't used. If the device isn't a SelviTecHeadsetDevice,
                                    // control falls through to setting SidetoneVolume.
                                    if( device.Model == SelviTecDeviceModel.Headset_Cloud2CoreWireless
                                        || device.Model == SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread
                                        || device.Model == SelviTecDeviceModel.Headset_Ralphie
                                        )
                                    {
                                        var wirelessHeadset = device as SelviTecHeadsetDevice;
                                        if (wirelessHeadset != null)
                                        {
                                            wirelessHeadset.ApplySidetoneSettings();
                                            break;
                                        }
                                    }
                                    d.SidetoneVolume = this.Volume;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return base.RunAsync();
        }
    }
}
