using ValriRex.Common.Communication;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.Foundation;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Subscribe, Unsubscribe and Event all travel as the same command type T, and Mode picks which
    /// handler runs when it arrives.
    /// </summary>
    public abstract class EventCommandBase<T, TSender, TArg> : ICommand where T : EventCommandBase<T, TSender, TArg>, new()
    {
        /// <summary>
        /// Counts subscriptions handled by this instance; it can go below zero if more unsubscribes
        /// arrive than subscribes.
        /// </summary>
        private int subscribedCount = 0;
        protected AsyncOperationCompletedHandler<AppServiceResponse> completed = null;
        /// <summary>
        /// Static per closed type T, so each event command type has its own shared instance.
        /// </summary>
        private static T subscribedObject = null;

        public EventCommandMode Mode { get; set; }

        /// <summary>
        /// Mode values outside the three handled cases do nothing. The task is already complete, so
        /// no response is sent.
        /// </summary>
        public Task ExecuteAsync(AppServiceRequest request)
        {
            switch (Mode)
            {
                case EventCommandMode.Subscribe:
                    SubscribeHandler();
                    break;
                case EventCommandMode.Unsubscribe:
                    UnsubscribeHandler();
                    break;
                case EventCommandMode.Event:
                    EventHandler();
                    break;
            }

            return Task.CompletedTask;
        }

        protected abstract void CleanSubscriptions();

        public virtual bool DuplicateTo(ICommand cmd) { return false; }

        protected virtual void SubscribeHandler()
        {
            subscribedCount++;
            ConnectionProvider.CurrentConnection.ServiceClosed -= CurrentConnection_ServiceClosed;
            ConnectionProvider.CurrentConnection.ServiceClosed += CurrentConnection_ServiceClosed;
        }

        protected virtual void UnsubscribeHandler()
        {
            subscribedCount--;
            if (subscribedCount <= 0)
            {
                ConnectionProvider.CurrentConnection.ServiceClosed -= CurrentConnection_ServiceClosed;
            }
        }

        protected virtual void EventHandler()
        {
        }

        public void Subscribe()
        {
            Send(EventCommandMode.Subscribe);
        }

        public void Unsubscribe()
        {
            Send(EventCommandMode.Unsubscribe);
        }

        /// <summary>
        /// Sends the whole command back with Mode set to Event, so any fields a subclass sets
        /// before calling this go along with it.
        /// </summary>
        protected virtual void Event(TSender o, TArg e)
        {
            Send(EventCommandMode.Event);
        }

        protected void Send(EventCommandMode mode)
        {
            Mode = mode;

            var cmd = this as T;
            cmd.Mode = mode;
            Communication.ConnectionProvider.LightsConnection.SendAsync(cmd).Completed = this.completed;
        }

        /// <summary>
        /// Handlers are hooked through this one instance. Removing a handler then matches the
        /// delegate that was added earlier.
        /// </summary>
        protected static T SubscribedObject
        {
            get
            {
                if (subscribedObject == null) subscribedObject = new T();
                return subscribedObject;
            }
        }

        /// <summary>
        /// An instance hooks ServiceClosed for its own cleanup only while it holds subscriptions.
        /// </summary>
        public EventCommandBase()
        {
        }

        private void CurrentConnection_ServiceClosed(ConnectionProvider sender, AppServiceClosedEventArgs args)
        {
            sender.ServiceClosed -= CurrentConnection_ServiceClosed;
            // Only instances with open subscriptions clean up. More than one means several
            // subscribes were not balanced by unsubscribes, so that case is logged.
            if (subscribedCount > 0)
            {
                if (subscribedCount > 1)
                {
                    Logger.WriteLine($"{GetType()} Events: {subscribedCount}");
                }
                CleanSubscriptions();
            }
        }
    }

    public abstract class EventCommand<T> : EventCommandBase<T, object, object> where T : EventCommand<T>, new()
    {
    }
}
