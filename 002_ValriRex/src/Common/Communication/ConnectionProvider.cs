/*
 * Wraps a Windows AppServiceConnection with lazy opening, send helpers and close handling. Three
 * shared instances exist, one each for commands, lights and data. Each one holds a connection only
 * after Open succeeds, and loses it when the service closes. Incoming requests are forwarded to
 * RequestReceived subscribers. Send helpers return a completed null response while no connection
 * is held. Closing the command service also saves settings and presets and stops device audio.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ValriRex.Analytics;
using ValriRex.Common.Commands;
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices;
using ValriRex.Model;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace ValriRex.Common.Communication
{


    public partial class ConnectionProvider
    {
        /// <summary>
        /// The constructor ignores its name argument, so these three instances differ only in which
        /// Open call they receive.
        /// </summary>
        public static ConnectionProvider CurrentConnection { get; } = new ConnectionProvider("CurrentConnection");
        public static ConnectionProvider LightsConnection { get; } = new ConnectionProvider("LightsConnection");
        public static ConnectionProvider DataConnection { get; } = new ConnectionProvider("DataConnection");

        /// <summary>
        /// Stays null until OpenAsync reports Success. OnServiceClosed sets it back to null.
        /// </summary>
        private AppServiceConnection connection;

        /// <summary>
        /// With a count of 1, this lets only one Open run its check-and-connect at a time. That way
        /// two callers cannot both create a connection.
        /// </summary>
        private readonly Semaphore semaphore = new Semaphore(1, 1);

        public ConnectionProvider([CallerMemberName]string memberName = "")
        {
        }
        /// <summary>
        /// True from a successful open until the service closes.
        /// </summary>
        public bool Connected => connection != null;
        public event TypedEventHandler<ConnectionProvider, AppServiceRequestReceivedEventArgs> RequestReceived;

        public event TypedEventHandler<ConnectionProvider, AppServiceClosedEventArgs> ServiceClosed;

        /// <summary>
        /// Without a connection, the caller gets an already completed operation whose result is
        /// null instead of an exception.
        /// </summary>
        public IAsyncOperation<AppServiceResponse> SendAsync(object data)
            => connection?.Send(data) ?? Task.FromResult<AppServiceResponse>(null).AsAsyncOperation();

        public IAsyncOperation<AppServiceResponse> SendRawAsync(ValueSet data)
            => connection?.SendMessageAsync(data) ?? Task.FromResult<AppServiceResponse>(null).AsAsyncOperation();
        /// <summary>
        /// Turns the async send into a blocking call. The Completed handler stores the result,
        /// closes the operation and signals the event that WaitOne is blocked on.
        /// </summary>
        public AppServiceResponse Send(object data)
        {
            AppServiceResponse result = default;
            var mre = new ManualResetEvent(false);
            SendAsync(data).Completed += (r, s) =>
            {
                result = r.GetResults();
                r.Close();
                mre.Set();
            };
            mre.WaitOne();
            return result;
        }
        /// <summary>
        /// Makes count tries. With the defaults that is 4 tries with a 64 ms Thread.Sleep after
        /// each failure, or about 256 ms of waiting before it gives up and returns false. A try
        /// counts as a success only when the reply deserializes to true.
        /// </summary>
        public async Task<bool> CheckConnectionAsync(uint count = 4, int timeout = 64)
        {
            do
            {
                if (Connected)
                {
                    var response = await SendAsync(new AppCommand<object> { CommandType = AppCommandType.CheckConnection });
                    if (response.TryDeserialize(out bool reply) && reply)
                        return true;
                }
                Thread.Sleep(timeout);
            } while (--count > 0);

            return false;
        }

        /// <summary>
        /// The deferral keeps the request open while subscribers run. The finally block completes
        /// it even if a subscriber throws.
        /// </summary>
        private void OnRequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            var deferral = args.GetDeferral();
            try
            {
                RequestReceived?.Invoke(this, args);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                deferral.Complete();
            }
        }
        public static bool IsFullTrustProcess { get; }

        /// <summary>
        /// Any exception from Package.Current is treated as running without package identity.
        /// </summary>
        static ConnectionProvider()
        {
            try
            {
                IsFullTrustProcess = Package.Current != null;
            }
            catch (Exception)
            {
                IsFullTrustProcess = false;
            }
        }

        /// <summary>
        /// The default name selects the command service, and with it the close handler that saves
        /// state. Returns true without reopening when a connection is already held.
        /// </summary>
        public async Task<bool> Open(string appServiceName = "selvitec.ngenuity.service1")
        {
            try
            {
                semaphore.WaitOne();
                if (!Connected)
                {
                    var appService = new AppServiceConnection()
                    {
                        PackageFamilyName = Package.Current.Id.FamilyName,
                        AppServiceName = appServiceName,
                    };
                    appService.RequestReceived += OnRequestReceived;
                    // Only the command service gets OnCommandServiceClosing. Every other service
                    // name gets the plain close handler.
                    if (appServiceName == "selvitec.ngenuity.service1")
                    {
                        appService.ServiceClosed += OnCommandServiceClosing;
                    }
                    else
                    {
                        appService.ServiceClosed += OnServiceClosing;
                    }

                    var status = await appService.OpenAsync();
                    if (status == AppServiceConnectionStatus.Success)
                    {
                        // A failed open status is only logged. The new AppServiceConnection is
                        // dropped and Connected stays false.
                        connection = appService;
                    }
                    else
                    {
                        Logger.WriteLine($"ConnectionProvider.Open status: {status}");
                    }
                }
            }
            catch (Exception e)
            {
                // In a packaged process the exception is logged and Open returns false. Elsewhere
                // it is rethrown. The semaphore is released in both cases.
                if (IsFullTrustProcess)
                {
                    Logger.WriteLine(e);
                }
                else
                {
                    throw;
                }
            }
            finally
            {
                semaphore.Release();
            }
            return Connected;
        }

        /// <summary>
        /// Forgets the closed connection, so the next Open connects again, and tells the
        /// ServiceClosed subscribers.
        /// </summary>
        private void OnServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            connection = null;
            ServiceClosed?.Invoke(this, args);
        }

        private void OnServiceClosing(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {

            System.Console.WriteLine(sender.AppServiceName + " Closed!");
            OnServiceClosed(sender, args);
        }

        private void OnCommandServiceClosing(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            System.Console.WriteLine("CommandConnection Closed!");
            OnServiceClosed(sender, args);

            // Runs after subscribers have been told of the close. It hides the window and saves
            // presets, settings and MKW100Preset before stopping each device's audio.
            AppFunctions.Ready = false;

            Settings.Instance.FirstUse = false;
            AppFunctions.SetWindowVisible(false);

            ValriRex.Model.Preset.SaveAllUpdatedPresets();
            ValriRex.Model.Settings.Instance.Save();
            MKW100Preset.Instance.Save();
            SelviTecCenter.Center.Devices.ForEach(o => o.StopAudioDevices());
        }
    }
}
