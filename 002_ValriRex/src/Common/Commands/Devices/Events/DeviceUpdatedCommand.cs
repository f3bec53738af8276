/*
 * Relays device updates from the center as command events that carry the device ID and a binary
 * snapshot of the device. Event writes the device through its own Serialize method into a byte
 * array, stores it in Payload, then forwards.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceUpdatedCommand : EventCommand<DeviceUpdatedCommand>
    {
        public string DeviceId { get; set; }
        public byte[] Payload { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.DeviceUpdated += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            ValriRex.Devices.SelviTecCenter.Center.DeviceUpdated -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            ValriRex.Devices.SelviTecCenter.Center.DeviceUpdated -= SubscribedObject.Event;
        }

        protected override void Event(object o, object e)
        {
            var device = e as ValriRex.Devices.SelviTecDevice;
            // The updated device comes in as e; any other argument is ignored.
            if (device == null) return;
            try
            {
                DeviceId = device.DeviceID;
                using (var stream = new MemoryStream())
                {
                    // Disposing the writer flushes it into the stream. MemoryStream.ToArray still
                    // returns the bytes after that dispose has closed the stream.
                    using (var writer = new BinaryWriter(stream))
                    {
                        device.Serialize(writer);
                    }
                    Payload = stream.ToArray();
                }

                base.Event(o, e);
            }
            catch (Exception x)
            {
                // A failure while reading the ID or serializing is printed to the console and the
                // event is not forwarded, so listeners miss that update.
                Console.WriteLine(x);
            }
        }
    }
}
