using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ValriRex.Common.Communication;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// Runs 002 in this process from its own Program.Main, with the fixture as the UI app at the
    /// other end of the command and lights channels. The program's files go to a fresh local folder;
    /// the HID stand-in's device list (empty at the start) and its report log are kept there too.
    /// </summary>
    public sealed class ProgramFixture
    {
        public string LocalFolder { get; } = Path.Combine(Path.GetTempPath(), "valrirex-" + Guid.NewGuid().ToString("N"));

        public string DeviceFile => Path.Combine(LocalFolder, "devices.txt");

        public string DeviceLog => Path.Combine(LocalFolder, "hid.log");

        /// <summary>The checkout's stubs folder.</summary>
        public static string Stubs { get; } = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));

        public AppServiceConnection Commands { get; private set; }

        /// <summary>What the program sent on the lights channel: the events the UI subscribed to.</summary>
        public BlockingCollection<ValueSet> Lights { get; } = new BlockingCollection<ValueSet>();

        /// <summary>Messages on the data channel (webcam frames); while four wait untaken, later ones are dropped.</summary>
        public BlockingCollection<ValueSet> Data { get; } = new BlockingCollection<ValueSet>(4);

        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public ProgramFixture()
        {
            // Mono reads each HID interface on a pool thread for the device's life (Windows waits
            // on the overlapped read without one): with a pool as small as the cores, the
            // program's own work then waits for threads the pool adds only while the CPU is idle.
            ThreadPool.SetMinThreads(64, 64);
            Directory.CreateDirectory(LocalFolder);
            File.WriteAllText(DeviceFile, "");
            Environment.SetEnvironmentVariable("VALRIREX_HID_DEVICES", DeviceFile);
            Environment.SetEnvironmentVariable("VALRIREX_HID_LOG", DeviceLog);
            listener.Start();
            Environment.SetEnvironmentVariable("VALRIREX_LOCALFOLDER", LocalFolder);
            Environment.SetEnvironmentVariable("VALRIREX_APPSERVICE_PORT", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            // Crash reports go to a free loopback port: AppJobTests listens there for one.
            var sentry = new TcpListener(IPAddress.Loopback, 0);
            sentry.Start();
            Environment.SetEnvironmentVariable("SENTRY_DSN", $"http://key@127.0.0.1:{((IPEndPoint)sentry.LocalEndpoint).Port}/1");
            sentry.Stop();
            // wmic, which the program runs at its start, answers from the machine facts in MachineFacts.
            Environment.SetEnvironmentVariable("PATH", $"{Stubs}/wlan:" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("VALRIREX_WMIC_ROOT", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../MachineFacts")));
            var main = typeof(MainForm).Assembly.GetType("ValriRex.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            new Thread(() => main.Invoke(null, null)) { IsBackground = true }.Start();
            AcceptChannels(2);
        }

        /// <summary>Takes the channels the program opens until `count` of them are open.</summary>
        public void AcceptChannels(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var channel = AppServiceConnection.Accept(listener, (sender, e) =>
                {
                    if (sender.AppServiceName == MainForm.LightsServiceName)
                        Lights.Add(e.Request.Message);
                    else if (sender.AppServiceName == "selvitec.ngenuity.data")
                        Data.TryAdd(e.Request.Message);
                });
                if (channel.AppServiceName == "selvitec.ngenuity.service1")
                    Commands = channel;
            }
        }

        /// <summary>Sends a command as the UI app does and gives back the program's reply.</summary>
        public ValueSet Send(object command)
        {
            var message = command.Serialize();
            var reply = System.Threading.Tasks.Task.Run(() => Commands.SendMessageAsync(message).GetAwaiter().GetResult());
            Assert.True(reply.Wait(TimeSpan.FromSeconds(60)), "no reply to " + command.GetType().Name);
            return reply.Result.Message;
        }

        public T Reply<T>(object command)
        {
            Assert.True(Send(command).TryDeserialize(out T value), "no reply of type " + typeof(T));
            return value;
        }

        /// <summary>What the program prints on its standard output and error while run runs and until it has printed expected (at most 15 s more).</summary>
        public static string Printed(string expected, Action run)
        {
            var (output, error) = (Console.Out, Console.Error);
            var printed = new StringWriter();
            var writer = TextWriter.Synchronized(printed);
            // The synchronized writer locks itself while it writes: read the text under the same lock.
            string Text() { lock (writer) return printed.ToString(); }
            Console.SetOut(writer);
            Console.SetError(writer);
            try
            {
                run();
                for (int i = 0; i < 150 && !Text().Contains(expected); i++)
                    Thread.Sleep(100);
            }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }
            return Text();
        }

        /// <summary>The next lights-channel message of type T within the seconds given (half a minute).</summary>
        public T NextEvent<T>(Func<T, bool> match = null, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (Lights.TryTake(out var message, deadline - DateTime.UtcNow > TimeSpan.Zero ? deadline - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (message.TryDeserialize(out T value) && (match == null || match(value)))
                    return value;
            }
            throw new TimeoutException("no " + typeof(T).Name + " on the lights channel");
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
