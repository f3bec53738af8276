/*
 * Relays sleep status changes as command events that carry the device ID and a sleeping flag. It
 * subscribes on any device found by DeviceId and detaches from all devices on CleanSubscriptions.
 */
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceSleepingStatusChangedCommand : EventCommandBase<DeviceSleepingStatusChangedCommand, object, bool>
    {
        public DeviceSleepingStatusChangedCommand()
        {
        }

        /// <summary>
        /// Sets the device to watch before subscribing; with the parameterless form, DeviceId has
        /// to be set through the property.
        /// </summary>
        public DeviceSleepingStatusChangedCommand(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; set; }
        public bool Sleeping { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device != null) device.SleepingStatusChanged += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device != null) device.SleepingStatusChanged -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o => { o.SleepingStatusChanged -= SubscribedObject.Event; });
        }

        protected override void Event(object sender, bool sleeping)
        {
            // Under the lock, DeviceId and Sleeping are written and the event forwarded as one
            // step for each instance. A sender that is not a device gives a null DeviceId but is
            // still forwarded.
            lock (this)
            {
                DeviceId = (sender as SelviTecDevice)?.DeviceID;
                Sleeping = sleeping;
                base.Event(sender, sleeping);
            }
        }
    }
}
