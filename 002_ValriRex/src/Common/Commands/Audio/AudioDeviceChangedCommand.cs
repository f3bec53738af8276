/*
 * Publishes an event whenever the audio device found by DeviceId reports a mute or volume change,
 * and fills Type, Muted and Volume so that each event carries both values. Both device events are
 * hooked once, at subscribe time, and if no device matches then, nothing is hooked. Each handler
 * takes one value from the event and reads the other from the device's current state.
 */
using Windows.Foundation;
using ValriRex;
using ValriRex.Devices;
using System;

namespace ValriRex.Common.Commands.Audio
{
    public class AudioDeviceChangedCommand : EventCommand<AudioDeviceChangedCommand>
    {
        public string DeviceId { get; set; }
        public AudioDeviceType Type { get; set; }
        public Boolean Muted { get; set; }
        public float Volume { get; set; }

        public AudioDeviceChangedCommand()
        {
            // Type stays Sound until a handler sets it from an event.
            this.Type = AudioDeviceType.Sound;
        }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();

            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);
            
            if(device != null)
            { 
                device.AudioDeviceMuted += HxDevice_AudioDeviceMuted;
                device.AudioDeviceVolumeUpdated += HxDevice_AudioDeviceVolumeUpdated;
            }
        }

        private void HxDevice_AudioDeviceVolumeUpdated(AudioDeviceType type, float volume)
        {
            // The device is looked up again on each event, and if it is no longer found, the event
            // is dropped and no fields change.
            SelviTecDevice hxDevice = SelviTecCenter.Center.FindDevice(DeviceId);
            if (hxDevice == null)
                return;
            
            this.Type = type;
            this.Volume = volume;

            // Muted is read from the device for the same type: for example, a Microphone volume of
            // 0.5 goes out with MicrophoneMuted. Any other type keeps the Muted value from the
            // previous event.
            switch(type)
            {
                case AudioDeviceType.Sound:
                    this.Muted = hxDevice.SoundMuted;
                    break;

                case AudioDeviceType.Microphone:
                    this.Muted = hxDevice.MicrophoneMuted;
                    break;

                case AudioDeviceType.Sidetone:
                    this.Muted = hxDevice.SidetoneMuted;
                    break;
            }

            base.Event(null, null);
        }

        private void HxDevice_AudioDeviceMuted(AudioDeviceType type, bool muted)
        {
            SelviTecDevice hxDevice = SelviTecCenter.Center.FindDevice(DeviceId);
            if (hxDevice == null)
                return;

            this.Type = type;
            this.Muted = muted;

            // The mirror of the volume case: Volume is read from the device for the same type, and
            // any other type keeps the previous Volume.
            switch(type)
            {
                case AudioDeviceType.Sound:
                    this.Volume = hxDevice.SoundVolume;
                    break;

                case AudioDeviceType.Microphone:
                    this.Volume = hxDevice.MicrophoneVolume;
                    break;

                case AudioDeviceType.Sidetone:
                    this.Volume = hxDevice.SidetoneVolume;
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
                device.AudioDeviceMuted -= HxDevice_AudioDeviceMuted;
                device.AudioDeviceVolumeUpdated -= HxDevice_AudioDeviceVolumeUpdated;
            }
        }

        /// <summary>
        /// Removes both handlers from every Headset or Microphone device in the center, not only
        /// the one that matches DeviceId, so they are detached from whichever of those devices they
        /// were attached to.
        /// </summary>
        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o => {
                if (o.DeviceType == SelviTecDeviceType.Headset || o.DeviceType == SelviTecDeviceType.Microphone)
                {
                    o.AudioDeviceMuted -= HxDevice_AudioDeviceMuted;
                    o.AudioDeviceVolumeUpdated -= HxDevice_AudioDeviceVolumeUpdated;
                }
            });
        }
    }
}
