/*
 * Relays pairing state reports as command events that carry the device ID and a PairingStates
 * value. Only devices that implement IPairing expose PairingStateReport, so each handler checks
 * for that interface and skips any device without it. CleanSubscriptions walks every device in the
 * center.
 */
using System.Linq;
using Windows.Foundation;
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DevicePairingStateReportCommand : EventCommandBase<DevicePairingStateReportCommand, object,
        PairingStates>
    {
        public string DeviceId { get; set; }
        public PairingStates PairingState { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            if (device is IPairing pairingDevice) pairingDevice.PairingStateReport += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            // The device is located by comparing DeviceID across Devices. A null result fails the
            // IPairing test, so nothing is removed.
            var device = SelviTecCenter.Center.Devices.FirstOrDefault(x => x.DeviceID == DeviceId);
            if (device is IPairing pairingDevice) pairingDevice.PairingStateReport -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(device =>
            {
                if (device is IPairing pairingDevice) pairingDevice.PairingStateReport -= SubscribedObject.Event;
            });
        }

        protected override void Event(object sender, PairingStates pairingState)
        {
            // The lock makes the ID and state written here match the values forwarded in
            // base.Event.
            lock (this)
            {
                DeviceId = (sender as SelviTecDevice)?.DeviceID;
                PairingState = pairingState;
                base.Event(sender, pairingState);
            }
        }
    }
}
