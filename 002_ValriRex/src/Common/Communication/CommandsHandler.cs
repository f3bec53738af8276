/*
 * Hooks one handler onto the RequestReceived events of two connections. For each request the
 * handler unpacks the message as an ICommand and runs it against that request. A deferral keeps
 * the request open across the await until the handler finishes.
 */
using ValriRex.Common.Commands;
using Windows.ApplicationModel.AppService;

namespace ValriRex.Common.Communication
{
    public class CommandsHandler
    {
        static async void OnRequestReceived(ConnectionProvider sender, AppServiceRequestReceivedEventArgs args)
        {
            // The deferral is completed in finally, so it is released on every path, including a
            // rethrown exception.
            var deferral = args.GetDeferral();
            ICommand command = null;
            try
            {

                if (args.Request.Message.TryDeserialize(out command))
                {
                    try
                    {
                        // The request is passed in so the command itself can reply to it.
                        await command.ExecuteAsync(args.Request);
                    }
                    catch (System.Exception ex)
                    {
                        // A failing command only logs its message; the exception does not leave
                        // the handler.
                        Logger.WriteLine(ex.Message);
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Dumps every key and value of the message before rethrowing, to show what
                // arrived.
                foreach (var item in args.Request.Message)
                {
                    Logger.WriteLine($"[{item.Key}]:{item.Value}");
                }
                throw ex;
            }
            finally
            {
                deferral.Complete();
            }
        }

        /// <summary>
        /// Each call adds the handler again, so calling it twice makes every request run twice.
        /// </summary>
        public static void Connect()
        {
            ConnectionProvider.CurrentConnection.RequestReceived += OnRequestReceived;
            ConnectionProvider.LightsConnection.RequestReceived += OnRequestReceived;
        }
    }
}
