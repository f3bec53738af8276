/*
 * Relays audio test progress from the device found by DeviceId as events that carry Progress. The
 * handler is attached to and detached from that device when it is found, and CleanSubscriptions
 * detaches it from every headset and microphone device.
 */
using ValriRex.Devices;
using System;
using Windows.Foundation;

namespace ValriRex.Common.Commands.Audio
{
    public class AudioDeviceTestProgressUpdatedCommand : EventCommand<AudioDeviceTestProgressUpdatedCommand>
    {
        public string DeviceId { get; set; }
        public float Progress { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();

            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);

            if (device != null)
            {
                device.AudioDeviceTestProgressUpdated += Device_AudioDeviceTestProgressUpdated;
            }
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();

            SelviTecDevice device = SelviTecCenter.Center.FindDevice(DeviceId);

            if (device != null)
            {
                device.AudioDeviceTestProgressUpdated -= Device_AudioDeviceTestProgressUpdated;
            }
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o => {
                if (o.DeviceType == SelviTecDeviceType.Headset || o.DeviceType == SelviTecDeviceType.Microphone)
                {
                    o.AudioDeviceTestProgressUpdated -= Device_AudioDeviceTestProgressUpdated;
                }
            });
        }

        private void Device_AudioDeviceTestProgressUpdated(SelviTecDevice device, float progress)
        {
            // A progress report is dropped if DeviceId no longer matches a device. The device
            // argument isn't compared with DeviceId, so progress from any device this handler is
            // attached to gets published.
            if (SelviTecCenter.Center.FindDevice(DeviceId) == null)
                return;

            this.Progress = progress;

            base.Event(null, null);
        }
    }
}
