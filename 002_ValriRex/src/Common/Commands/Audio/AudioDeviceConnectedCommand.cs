/*
 * Publishes an event when the device found by DeviceId reports a newly connected audio endpoint,
 * and tells listeners whether it is a sound or a microphone endpoint. The handler is attached at
 * subscribe time only if the device exists then, unsubscribing repeats that lookup, and
 * CleanSubscriptions detaches the handler from every headset and microphone device.
 */
using Windows.Foundation;
using ValriRex;
using ValriRex.Audio;
using ValriRex.Devices;
using System;

namespace ValriRex.Common.Commands.Audio
{
    public class AudioDeviceConnectedCommand : EventCommand<AudioDeviceConnectedCommand>
    {
        public string DeviceId { get; set; }
        public AudioDeviceType Type { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();

            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);

            if(device != null)
            { 
                device.AudioDeviceConnected += HxDevice_AudioDeviceConnected;
            }
        }

        private void HxDevice_AudioDeviceConnected(MMDevice sender, SelviTecDevice args)
        {
            // Type comes only from the endpoint's data flow: output maps to Sound, input to
            // Microphone, and any other flow also to Sound. The SelviTecDevice argument isn't
            // read, and no DeviceId lookup happens here.
            switch(sender.DataFlow)
            {
                case ValriRex.Common.Devices.AudioDeviceDataFlow.Render:
                    this.Type = AudioDeviceType.Sound;                    
                    break;

                case ValriRex.Common.Devices.AudioDeviceDataFlow.Capture:
                    this.Type = AudioDeviceType.Microphone;
                    break;

                default:
                    this.Type = AudioDeviceType.Sound;
                    break;
            }
            base.Event(null, null);
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();

            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);

            if (device != null)
            {
                device.AudioDeviceConnected -= HxDevice_AudioDeviceConnected;
            }
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o => {
                if (o.DeviceType == SelviTecDeviceType.Headset || o.DeviceType == SelviTecDeviceType.Microphone)
                {
                    o.AudioDeviceConnected -= HxDevice_AudioDeviceConnected;
                }
            });
        }
    }
}
