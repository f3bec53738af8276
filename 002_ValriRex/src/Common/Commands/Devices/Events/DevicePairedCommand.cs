/*
 * Relays pairing changes as command events that carry the device ID and a paired flag.
 * SubscribeHandler and UnsubscribeHandler act on the device that DeviceId looks up, of any device
 * type, and CleanSubscriptions detaches from all devices in the center.
 */
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DevicePairedCommand : EventCommandBase<DevicePairedCommand, object, bool>
    {
        public DevicePairedCommand()
        {
        }

        /// <summary>
        /// The ID passed here decides which device the subscribe and unsubscribe handlers touch;
        /// the parameterless form leaves DeviceId null until an event sets it.
        /// </summary>
        public DevicePairedCommand(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; set; }
        public bool Paired { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device != null) device.DevicePaired += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device != null) device.DevicePaired -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o => { o.DevicePaired -= SubscribedObject.Event; });
        }

        protected override void Event(object sender, bool paired)
        {
            // A sender that is not an SelviTecDevice gives a null DeviceId. base.Event then
            // receives null rather than the original sender.
            var device = sender as SelviTecDevice;
            // The lock keeps DeviceId, Paired and the forward consistent when events for the same
            // instance arrive on several threads.
            lock (this)
            {
                DeviceId = device?.DeviceID;
                Paired = paired;
                base.Event(device, paired);
            }
        }
    }
}
