/*
 * Relays peak meter readings from the audio device found by DeviceId as events that carry the
 * endpoint type and PeakVolume. Subscribing and unsubscribing attach and detach the handler on
 * that device if it is found, and CleanSubscriptions detaches it from every headset and microphone
 * device.
 */
using Windows.Foundation;
using ValriRex;
using ValriRex.Devices;
using System;

namespace ValriRex.Common.Commands.Audio
{
    public class AudioDeviceMeterUpdatedCommand : EventCommand<AudioDeviceMeterUpdatedCommand>
    {
        public string DeviceId { get; set; }
        public AudioDeviceType Type { get; set; }
        public float PeakVolume { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();

            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);

            if(device != null)
            { 
                device.AudioDeviceMeterUpdated += HxDevice_AudioDeviceMeterUpdated;
            }
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();

            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);

            if (device != null)
            {
                device.AudioDeviceMeterUpdated -= HxDevice_AudioDeviceMeterUpdated;
            }
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o => {
                if (o.DeviceType == SelviTecDeviceType.Headset || o.DeviceType == SelviTecDeviceType.Microphone)
                {
                    o.AudioDeviceMeterUpdated -= HxDevice_AudioDeviceMeterUpdated;
                }
            });
        }

        /// <summary>
        /// Readings that arrive after the device is no longer found are dropped, so PeakVolume and
        /// Type keep their last published values.
        /// </summary>
        private void HxDevice_AudioDeviceMeterUpdated(AudioDeviceType type, float volume)
        {
            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device == null)
                return;

            // The volume argument is stored as PeakVolume unchanged.
            this.PeakVolume = volume;
            this.Type = type;

            base.Event(null, null);
        }
    }
}
