/*
 * Relays microphone polar pattern changes as command events that carry the device ID and a
 * PolarPattern. Subscription applies only to an SelviTecMicrophoneDevice found by DeviceId, and
 * CleanSubscriptions detaches from every microphone in the center.
 */
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DevicePolarPatternChangedCommand : EventCommandBase<DevicePolarPatternChangedCommand, object,
        PolarPattern>
    {
        public string DeviceId { get; set; }
        public PolarPattern Pattern { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            if (!(SelviTecCenter.Center.FindDevice(DeviceId) is SelviTecMicrophoneDevice device)) return;

            device.PolarPatternChanged += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            if (!(SelviTecCenter.Center.FindDevice(DeviceId) is SelviTecMicrophoneDevice device)) return;

            device.PolarPatternChanged -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o =>
            {
                if (!(o is SelviTecMicrophoneDevice device)) return;

                device.PolarPatternChanged -= SubscribedObject.Event;
            });
        }

        protected override void Event(object o, PolarPattern e)
        {
            var device = o as SelviTecDevice;
            // An event whose sender is not an SelviTecDevice returns early. base.Event then never
            // runs, and DeviceId and Pattern keep their earlier values.
            if (device == null) return;

            DeviceId = device.DeviceID;
            Pattern = e;
            base.Event(o, e);
        }
    }
}
