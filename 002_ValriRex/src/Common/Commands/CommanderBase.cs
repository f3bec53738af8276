using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;

namespace ValriRex.Common.Commands
{
    public interface ICommand
    {
        /// <summary>
        /// Task execute
        /// </summary>
        /// <param name="request">Request</param>
        Task ExecuteAsync(AppServiceRequest request);

        /// <summary>
        /// This function is to duplicate the this command and copy to other targets.
        /// </summary>
        /// <param name="cmd">Target command object</param>
        /// <returns>Return true is duplication ok.</returns>
        bool DuplicateTo(ICommand cmd);

    }

    /// <summary>
    /// Mode is the EventCommandMode that chooses between subscribing, unsubscribing and delivering
    /// an event.
    /// </summary>
    public interface IEventCommand
    {
        EventCommandMode Mode { get; set; }

        void Subscribe();

        void Unsubscribe();

        /// <summary>
        /// Sender and arguments arrive untyped, so implementations must cast them.
        /// </summary>
        void Event(object o, object e);

        void Handler();



    }
}
