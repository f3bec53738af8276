/*
 * Delivers byte payloads arriving on the shared data connection. Connect subscribes
 * OnRequestReceived to DataConnection.RequestReceived. Each request whose "Content" value is a
 * byte array is then passed to DataReceiver. Subscriber exceptions are logged, while message read
 * errors dump the message and are rethrown.
 */
using System;
using ValriRex.Common.RPCFunctions;
using ValriRex.Model;
using Windows.ApplicationModel.AppService;
using Newtonsoft.Json;

namespace ValriRex.Common.Communication
{
    class DataHandler
    {
        /// <summary>
        /// A public static field, so any code can replace the delegate or combine more handlers
        /// into it.
        /// </summary>
        public static EventHandler<byte[]> DataReceiver;

        private static void OnRequestReceived(ConnectionProvider sender, AppServiceRequestReceivedEventArgs args)
        {
            var deferral = args.GetDeferral();
            try
            {
                // Indexing a missing "Content" key throws. The outer catch then logs every key and
                // value before rethrowing. A value that is present but not a byte array is
                // ignored.
                if (args.Request.Message["Content"] is byte[] data)
                {
                    try
                    {
                        DataReceiver?.Invoke(sender, data);
                    }
                    catch (Exception e)
                    {
                        // A subscriber's failure is logged by message only and does not stop the
                        // request from completing.
                        Logger.WriteLine(e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                foreach (var item in args.Request.Message)
                {
                    Logger.WriteLine($"[{item.Key}]:{item.Value}");
                }
                throw e;
            }
            finally
            {
                deferral.Complete();
            }
        }
        /// <summary>
        /// Each call adds another subscription, so calling it twice delivers every payload twice.
        /// </summary>
        public static void Connect()
        {
            ConnectionProvider.DataConnection.RequestReceived += OnRequestReceived;
        }
    }
}
