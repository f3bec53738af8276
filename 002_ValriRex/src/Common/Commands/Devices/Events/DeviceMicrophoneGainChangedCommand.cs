/*
 * Relays microphone gain changes as command events that carry the device ID and the gain. The
 * handlers attach or detach SubscribedObject.Event on MicrophoenGainChanged of the microphone
 * found by DeviceId, and CleanSubscriptions removes it from every microphone in the center.
 */
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceMicrophoneGainChangedCommand : EventCommandBase<DeviceMicrophoneGainChangedCommand, object, int>
    {
        public DeviceMicrophoneGainChangedCommand()
        {
        }

        /// <summary>
        /// Fixes which device SubscribeHandler and UnsubscribeHandler look up; the parameterless
        /// form leaves DeviceId to be set through the property.
        /// </summary>
        public DeviceMicrophoneGainChangedCommand(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; set; }
        public int Gain { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            // A missing device, or one that is not an SelviTecMicrophoneDevice, leaves nothing
            // subscribed.
            if (!(SelviTecCenter.Center.FindDevice(DeviceId) is SelviTecMicrophoneDevice device)) return;

            device.MicrophoenGainChanged += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            if (!(SelviTecCenter.Center.FindDevice(DeviceId) is SelviTecMicrophoneDevice device)) return;

            device.MicrophoenGainChanged -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o =>
            {
                if (!(o is SelviTecMicrophoneDevice device)) return;

                device.MicrophoenGainChanged -= SubscribedObject.Event;
            });
        }

        protected override void Event(object sender, int gain)
        {
            // The lock keeps the DeviceId write, the Gain write and the base.Event call together,
            // so two events on the same instance cannot pair one device's ID with another's gain.
            // A sender that is not a device still gets forwarded, with a null DeviceId.
            lock (this)
            {
                DeviceId = (sender as SelviTecDevice)?.DeviceID;
                Gain = gain;
                base.Event(sender, gain);
            }
        }
    }
}
