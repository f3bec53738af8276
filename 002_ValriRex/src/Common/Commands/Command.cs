using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace ValriRex.Common.Commands
{
    /// <summary>
    /// Base for commands sent over the app service connection. A command replies only when its
    /// RunAsync override returns a value set.
    /// </summary>
    public abstract class Command : ICommand
    {
        /// <summary>
        /// Errors are logged and never rethrown, so a failing command sends no response at all.
        /// </summary>
        public async System.Threading.Tasks.Task ExecuteAsync(AppServiceRequest request)
        {
            try
            {
                var response = await RunAsync();

                // A null result means no reply is sent; the caller's request gets no response.
                if (response != null)
                {
                    var status = await request.SendResponseAsync(response);
                    if (status != AppServiceResponseStatus.Success)
                    {
                        Logger.WriteLine(status);
                    }
                }
            }
            catch (Exception ex)
            {                
                Logger.WriteLine(ex);
            }
        }

        /// <summary>
        /// The default returns a null ValueSet, so commands that don't override this never reply.
        /// </summary>
        protected virtual Task<ValueSet> RunAsync()
        {
            return Task.FromResult(default(ValueSet));
        }

        public IAsyncOperation<AppServiceResponse> SendAsync()
        {
            return Communication.ConnectionProvider.CurrentConnection.SendAsync(this);
        }

        public AppServiceResponse Send()
        {
            return Communication.ConnectionProvider.CurrentConnection.Send(this);
        }

        /// <summary>
        /// By default no command counts as a duplicate of another.
        /// </summary>
        public virtual bool DuplicateTo(ICommand cmd)
        {
            return false;
        }
    }
}
