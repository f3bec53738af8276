/*
 * Republishes the center's MonitorRemoved event through SubscribedObject's Event, after setting
 * DeviceId from the removed monitor.
 */
using ValriRex;
using ValriRex.Devices;
using ValriRex.Devices.Monitors;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class MonitorRemovedCommand : EventCommand<MonitorRemovedCommand>
    {
        public string DeviceId { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();

            SelviTecCenter.Center.MonitorRemoved += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();

            SelviTecCenter.Center.MonitorRemoved -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.MonitorRemoved -= SubscribedObject.Event;
        }

        protected override void Event(object o, object e)
        {
            var monitor = e as SelviTecMonitorBase;
            // Locking this instance keeps setting DeviceId and publishing together, so two
            // removals raised on different threads can't swap DeviceId between the set and the
            // publish.
            lock(this)
            {
                DeviceId = monitor.PhysicalData.DeviceID;
                base.Event(o, e);
            }
        }
    }
}
