/*
 * Relays headset surround sound changes, taken from the headset's DSPModeChanged event, as command
 * events that carry the device ID and an on/off flag. Only an SelviTecHeadsetDevice found by
 * DeviceId is subscribed, and CleanSubscriptions detaches from every headset.
 */
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceSurroundSoundChangedCommand : EventCommandBase<DeviceSurroundSoundChangedCommand, object, bool>
    {
        public string DeviceId { get; set; }
        public bool SurroundSound { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            if (!(SelviTecCenter.Center.FindDevice(DeviceId) is SelviTecHeadsetDevice device)) return;
            device.DSPModeChanged += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            if (!(SelviTecCenter.Center.FindDevice(DeviceId) is SelviTecHeadsetDevice device)) return;
            device.DSPModeChanged -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o =>
            {
                if (!(o is SelviTecHeadsetDevice device)) return;
                device.DSPModeChanged -= SubscribedObject.Event;
            });
        }

        /// <summary>
        /// The bool e from DSPModeChanged is stored as SurroundSound without change.
        /// </summary>
        protected override void Event(object o, bool e)
        {
            var device = o as SelviTecDevice;
            // Senders that are not devices are ignored and never reach base.Event.
            if (device != null)
            {
                DeviceId = device.DeviceID;
                SurroundSound = e;
                base.Event(o, e);
            }
        }
    }
}
