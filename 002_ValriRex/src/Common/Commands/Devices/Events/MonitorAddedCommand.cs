/*
 * Relays three center-wide monitor events as command events whose data is turned into JSON with
 * Newtonsoft.Json. MonitorAddedCommand and MonitorDataRefreshCommand take a SelviTecMonitorBase as
 * the event argument and serialize its OsdData, and the first also serializes its PhysicalData.
 * AllMonitorChangedCommand serializes the List<ScreenMirrorInfo> raised by AllMirrorChanged. Each
 * subscribes on the center itself, ignores arguments of the wrong type, and prints any exception
 * to the console instead of forwarding.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ValriRex.Common.Monitors.Models;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class MonitorAddedCommand : EventCommand<MonitorAddedCommand>
    {
        public string PhysicalJson { get; set; }
        public string OsdJson { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.MonitorAdded += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.MonitorAdded -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            ValriRex.Devices.SelviTecCenter.Center.MonitorAdded -= SubscribedObject.Event;
        }

        protected override void Event(object o, object e)
        {
            // The monitor arrives as e; a null or non-monitor argument returns before any property
            // is set.
            var device = e as ValriRex.Devices.Monitors.SelviTecMonitorBase;
            if (device == null) return;
            try
            {
                PhysicalJson = JsonConvert.SerializeObject(device.PhysicalData);
                OsdJson = JsonConvert.SerializeObject(device.OsdData);
                base.Event(o, e);
            }
            catch (Exception x)
            {
                // A serialization error skips base.Event. If PhysicalJson was already written when
                // OsdData failed, the instance then pairs a new PhysicalJson with an old OsdJson.
                Console.WriteLine(x);
            }
        }
    }

    /// <summary>
    /// Sends the whole list of screen mirror entries, as JSON in MonitorJson, whenever the center
    /// raises AllMirrorChanged.
    /// </summary>
    public class AllMonitorChangedCommand : EventCommand<AllMonitorChangedCommand>
    {
        public string MonitorJson { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.AllMirrorChanged += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.AllMirrorChanged -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            ValriRex.Devices.SelviTecCenter.Center.AllMirrorChanged -= SubscribedObject.Event;
        }

        protected override void Event(object o, object e)
        {
            // Only a List<ScreenMirrorInfo> is accepted; an array or other collection, even one
            // holding the same items, fails the cast and is ignored.
            var device = e as List<ScreenMirrorInfo>;
            if (device == null) return;
            try
            {
                MonitorJson = JsonConvert.SerializeObject(device);
                base.Event(o, e);
            }
            catch (Exception x)
            {
                Console.WriteLine(x);
            }
        }
    }

    /// <summary>
    /// Sends a refreshed OSD snapshot of one monitor, identified by its physical DeviceID, when the
    /// center raises MonitorDataRefreshed.
    /// </summary>
    public class MonitorDataRefreshCommand : EventCommand<MonitorDataRefreshCommand>
    {
        public string DeviceId { get; set; }
        public string OsdJson { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.MonitorDataRefreshed += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.MonitorDataRefreshed -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            ValriRex.Devices.SelviTecCenter.Center.MonitorDataRefreshed -= SubscribedObject.Event;
        }

        protected override void Event(object o, object e)
        {
            var device = e as ValriRex.Devices.Monitors.SelviTecMonitorBase;
            if (device == null) return;
            try
            {
                // DeviceId is read from PhysicalData, so a null PhysicalData throws here; the
                // catch below takes it and the event is not forwarded.
                DeviceId = device.PhysicalData.DeviceID;
                OsdJson = JsonConvert.SerializeObject(device.OsdData);
                base.Event(o, e);
            }
            catch (Exception x)
            {
                Console.WriteLine(x);
            }
        }
    }
}
