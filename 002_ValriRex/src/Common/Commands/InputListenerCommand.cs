using ValriRex.Common.RPCFunctions;
using Windows.Foundation.Collections;
using Windows.Foundation;
using Windows.ApplicationModel.AppService;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Forwards hooked input events to the lights connection, with each event's InputData carried
    /// in Data.
    /// </summary>
    public class InputListenerCommand : EventCommandBase<InputListenerCommand, object, InputData>
    {
        public InputData Data { get; set; }

        /// <summary>
        /// Every subscribe installs the listener again, and every unsubscribe uninstalls it once.
        /// </summary>
        protected override void SubscribeHandler()
        {
            base.SubscribeHandler();
            InputListener.Listener.InputHooked += SubscribedObject.Event;
            InputListener.Listener.Install();
        }

        protected override void UnsubscribeHandler()
        {
            base.UnsubscribeHandler();
            InputListener.Listener.InputHooked -= SubscribedObject.Event;
            InputListener.Listener.Uninstall();
        }

        protected override void CleanSubscriptions()
        {
            InputListener.Listener.InputHooked -= SubscribedObject.Event;
            InputListener.Listener.Uninstall();
        }

        /// <summary>
        /// Data must be set before base.Event sends, or the event would go out without its input.
        /// </summary>
        protected override void Event(object o, InputData e)
        {
            this.Data = e;
            base.Event(o, e);
        }
    }
}
