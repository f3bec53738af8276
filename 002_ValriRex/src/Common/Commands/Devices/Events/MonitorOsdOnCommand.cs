/*
 * Republishes the center's MonitorOsdOn event with the monitor's device id and its OSD data
 * serialized to JSON. The center event is wired to SubscribedObject's Event, so this override runs
 * on that instance.
 */
using System;
using ValriRex;
using ValriRex.Common.Commands;
using ValriRex.Devices;
using ValriRex.Devices.Monitors;
using Newtonsoft.Json;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class MonitorOsdOnCommand : EventCommand<MonitorOsdOnCommand>
    {
        public string DeviceId { get; set; }

        public string OsdJson { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();

            SelviTecCenter.Center.MonitorOsdOn += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();

            SelviTecCenter.Center.MonitorOsdOn -= SubscribedObject.Event;
        }


        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.MonitorOsdOn -= SubscribedObject.Event;
        }

        protected override void Event(object o, object e)
        {
            var monitor = e as SelviTecMonitorBase;
            // Events whose argument isn't a SelviTecMonitorBase are dropped. Any exception from
            // reading the monitor, serializing or publishing is written to the console and goes no
            // further.
            if (monitor == null) return;
            try
            {
                DeviceId = monitor.PhysicalData.DeviceID;
                OsdJson = JsonConvert.SerializeObject(monitor.OsdData);

                base.Event(o, e);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
