/*
 * Relays onboard profile switches as command events that carry the device ID and profile number.
 * Subscription works on whichever device DeviceId names, of any device type, and Event fills the
 * properties before forwarding to the base.
 */
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceOnboardProfileChangedCommand : EventCommandBase<DeviceOnboardProfileChangedCommand, object, int>
    {
        public string DeviceId { get; set; }
        public int ProfileId { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            // Attaches SubscribedObject.Event, so the Unsubscribe that arrives later as another
            // instance removes the same handler.
            if (device != null) device.OnboardProfileChanged += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            // Nothing is removed here when DeviceId no longer matches a device; CleanSubscriptions
            // instead detaches from every listed device.
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device != null) device.OnboardProfileChanged -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            // Clears the handler from every known device, so none keeps calling SubscribedObject.
            SelviTecCenter.Center.Devices.ForEach(o => { o.OnboardProfileChanged -= SubscribedObject.Event; });
        }

        protected override void Event(object o, int profileId)
        {
            // The sender is taken as an SelviTecDevice and its DeviceID is read directly.
            // ProfileId is then set and the event forwarded, with no lock around these writes.
            var device = o as SelviTecDevice;
            DeviceId = device.DeviceID;
            ProfileId = profileId;
            base.Event(o, profileId);
        }
    }
}
