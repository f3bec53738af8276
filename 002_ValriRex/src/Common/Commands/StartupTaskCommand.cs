using ValriRex.Common.Communication;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation.Collections;

namespace ValriRex.Common.Commands
{
    public class StartupTaskCommand : Command
    {
        public StartupTaskAction Action { get; set; }

        /// <summary>
        /// Disable and GetState reply with the task state, and RequestEnableAsync replies with the
        /// state it returns. Other actions reply with nothing.
        /// </summary>
        protected async override Task<ValueSet> RunAsync()
        {
            var task = await StartupTask.GetAsync("selvitec.valrirex.startup");

            switch (Action)
            {
                case StartupTaskAction.GetState:
                    return task.State.Serialize();
                case StartupTaskAction.Disable:
                    task.Disable();
                    // Falls through so the reply shows the state after disabling.
                    goto case StartupTaskAction.GetState;
                case StartupTaskAction.RequestEnableAsync:
                    return (await task.RequestEnableAsync()).Serialize();
                default:
                    break;
            }

            return null;
        }
    }
}
