/*
 * Relays a headset's game/chat balance changes as command events that carry the device ID and the
 * new balance. SubscribeHandler and UnsubscribeHandler attach or detach SubscribedObject.Event on
 * the one device named by DeviceId. CleanSubscriptions detaches it from every headset in the
 * center, and Event fills the properties before forwarding to the base.
 */
using ValriRex.Devices;

namespace ValriRex.Common.Commands.Devices.Events
{
    public class DeviceGameChatBalanceChangedCommand : EventCommandBase<DeviceGameChatBalanceChangedCommand, object,
        int>
    {
        public string DeviceId { get; set; }
        public int GameChatBalance { get; set; }

        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            // Nothing is attached when DeviceId matches no device or the device is not an
            // SelviTecHeadsetDevice, because GameChatBalanceChanged is reached only through that
            // type.
            if (!(SelviTecCenter.Center.FindDevice(DeviceId) is SelviTecHeadsetDevice device)) return;

            device.GameChatBalanceChanged += SubscribedObject.Event;
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            if (!(SelviTecCenter.Center.FindDevice(DeviceId) is SelviTecHeadsetDevice device)) return;

            device.GameChatBalanceChanged -= SubscribedObject.Event;
        }

        protected override void CleanSubscriptions()
        {
            SelviTecCenter.Center.Devices.ForEach(o =>
            {
                if (!(o is SelviTecHeadsetDevice device)) return;

                device.GameChatBalanceChanged -= SubscribedObject.Event;
            });
        }

        protected override void Event(object o, int gamebalance)
        {
            var device = o as SelviTecDevice;
            // An event from a sender that is not an SelviTecDevice is dropped and never reaches
            // base.Event.
            if (device != null)
            {
                DeviceId = device.DeviceID;
                GameChatBalance = gamebalance;
                base.Event(o, gamebalance);
            }
        }
    }
}
