/*
 * Relays sync progress updates from SyncProgressUpdated as command events that carry the device ID
 * and a progress value. It subscribes on any device found by DeviceId and detaches from all
 * devices on CleanSubscriptions.
 */
using System;
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceSyncProcessUpdatedCommand : EventCommandBase<DeviceSyncProcessUpdatedCommand, object, int>
    {
        public DeviceSyncProcessUpdatedCommand()
        {
        }

        /// <summary>
        /// Names the device whose progress is watched; the parameterless form leaves DeviceId to be
        /// set through the property.
        /// </summary>
        public DeviceSyncProcessUpdatedCommand(string deviceId)
        {
            DeviceId = deviceId;
        }

        public string DeviceId { get; set; }
        public int Progress { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device != null) device.SyncProgressUpdated += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device != null) device.SyncProgressUpdated -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o => { o.SyncProgressUpdated -= SubscribedObject.Event; });
        }

        protected override void Event(object o, int e)
        {
            lock (this)
            {
                // A direct cast is used, so the sender must be an SelviTecDevice. Any other type
                // throws InvalidCastException inside the lock before base.Event runs.
                DeviceId = ((SelviTecDevice) o).DeviceID;
                Progress = e;
                base.Event(o, e);
            }
        }
    }
}
