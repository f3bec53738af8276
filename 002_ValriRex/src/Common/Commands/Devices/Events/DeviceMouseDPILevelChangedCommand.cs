/*
 * Relays mouse DPI level changes as command events that carry the device ID and level. Any device
 * found by DeviceId is subscribed with no type check, because MouseDPILevelChanged is reached on
 * the base device type. CleanSubscriptions detaches the handler from every device in the center.
 */
using System.Linq;
using Windows.Foundation;
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceMouseDPILevelChangedCommand : EventCommandBase<DeviceMouseDPILevelChangedCommand, object, int>
    {
        public DeviceMouseDPILevelChangedCommand()
        {
        }

        public DeviceMouseDPILevelChangedCommand(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; set; }
        public int DPILevel { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device != null) device.MouseDPILevelChanged += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            // Here the device is found by matching DeviceID across the Devices list rather than
            // through FindDevice; when no device matches, the removal is skipped.
            var device = SelviTecCenter.Center.Devices.FirstOrDefault(x => x.DeviceID == DeviceId);
            if (device != null) device.MouseDPILevelChanged -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o => { o.MouseDPILevelChanged -= SubscribedObject.Event; });
        }

        protected override void Event(object sender, int presetid)
        {
            lock (this)
            {
                // The event's int argument, named presetid here, is stored as DPILevel. The lock
                // keeps the ID, the level and the forward together for each instance.
                DeviceId = (sender as SelviTecDevice)?.DeviceID;
                DPILevel = presetid;
                base.Event(sender, presetid);
            }
        }
    }
}
