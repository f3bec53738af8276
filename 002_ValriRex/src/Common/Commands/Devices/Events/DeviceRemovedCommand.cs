/*
 * Relays the removal of a device from the center as command events that carry the removed device's
 * ID. It subscribes to the center's DeviceRemoved event, not to a single device, so DeviceId plays
 * no part in subscribing.
 */
using Newtonsoft.Json;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceRemovedCommand : EventCommand<DeviceRemovedCommand>
    {
        public string DeviceId { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.DeviceRemoved += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.DeviceRemoved -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            ValriRex.Devices.SelviTecCenter.Center.DeviceRemoved -= SubscribedObject.Event;
        }

        protected override void Event(object o, object e)
        {
            // The removed device arrives as the event argument e, not as the sender o.
            var device = e as ValriRex.Devices.SelviTecDevice;
            lock (this)
            {
                DeviceId = device.DeviceID;
                base.Event(o, e);
            }
        }
    }
}
