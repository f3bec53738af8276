using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PublisherStorageLib;
using PublisherStorageLib.Models;
using ValriRex.Common;
using ValriRex.Common.Commands;
using ValriRex.Common.Commands.Devices;
using ValriRex.Common.Communication;
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices;
using ValriRex.VideoCaptureForms;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// The app-level jobs, sent as the UI app sends them; what the program sends back to the UI
    /// comes on the command channel.
    /// </summary>
    [Collection("program")]
    public class AppJobTests
    {
        /// <summary>
        /// The fixture is shared by the whole "program" collection, so every test here talks to the
        /// same running program and device file.
        /// </summary>
        readonly ProgramFixture program;

        public AppJobTests(ProgramFixture program) => this.program = program;

        /// <summary>Sends the commands and waits for the program's next message to the UI of type T.</summary>
        T ToUi<T>(Func<T, bool> match, params object[] commands)
        {
            // Messages are queued from the moment the handler is attached, so a reply that comes
            // before the first TryTake is not lost.
            var messages = new BlockingCollection<ValueSet>();
            Windows.Foundation.TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> handler = (sender, e) => messages.Add(e.Request.Message);
            // Subscribed before any command is sent; attaching after Send could miss a fast reply.
            program.Commands.RequestReceived += handler;
            try
            {
                foreach (var command in commands)
                    program.Send(command);
                // The 30 s limit applies to each wait, not to the whole call, so a steady stream
                // of non-matching messages keeps it waiting.
                while (messages.TryTake(out var message, TimeSpan.FromSeconds(30)))
                {
                    // Messages of another type fail TryDeserialize and are skipped, as are
                    // messages of type T that don't match.
                    if (message.TryDeserialize(out T value) && match(value))
                        return value;
                }
                throw new TimeoutException("no " + typeof(T).Name + " to the UI");
            }
            finally
            {
                // Detached in finally so a timed-out call doesn't keep collecting messages into a
                // dead queue during later tests.
                program.Commands.RequestReceived -= handler;
            }
        }

        /// <summary>Runs a protected handler of the open form of type T on the UI thread.</summary>
        static void OnForm<T>(string handler, EventArgs args) where T : Form
        {
            // Polls up to 300 × 100 ms = 30 s for the form; OpenForms is read on the UI thread
            // through Invoke.
            for (int i = 0; i < 300 && !(bool)MainForm.CurrentForm.Invoke(new Func<bool>(() => Application.OpenForms.OfType<T>().Any())); i++)
                Thread.Sleep(100);
            // The most recently opened form of type T is used when more than one is open.
            MainForm.CurrentForm.Invoke(new Action(() =>
                typeof(T).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Application.OpenForms.OfType<T>().Last(), new object[] { args })));
        }

        [Fact]
        public void InterferingSoftwareSecureBootAndStartupTask()
        {
            var exe = Path.Combine(program.LocalFolder, "NGenuity.exe");
            // A long-lived process named like the interfering software; "30" keeps it alive long
            // enough for the check and the kill.
            File.Copy("/bin/sleep", exe, true);
            using (var process = Process.Start(exe, "30"))
            {
                var notice = ToUi<AppCommand<string>>(c => c.CommandType == AppCommandType.NotifyBlockedApps, new AppCommand { CommandType = AppCommandType.CheckInterferingSoftware });
                // Names come back joined with a trailing '|', even for a single name.
                Assert.Equal("NGenuity.exe|", notice.Parameter);

                program.Send(new AppCommand { CommandType = AppCommandType.KillInterferingSoftware });
                // Exiting within 5 s, well short of its 30 s, shows the kill reached the process.
                Assert.True(process.WaitForExit(5000));
            }

            Assert.False(program.Reply<bool>(new AppCommand { CommandType = AppCommandType.CheckSecureBootStatus }));
            // Disabled first, so the Enabled reply on the next line can only come from the enable
            // request.
            Assert.Equal(StartupTaskState.Disabled, program.Reply<StartupTaskState>(new StartupTaskCommand { Action = StartupTaskAction.Disable }));
            Assert.Equal(StartupTaskState.Enabled, program.Reply<StartupTaskState>(new StartupTaskCommand { Action = StartupTaskAction.RequestEnableAsync }));
            Assert.Equal(StartupTaskState.Enabled, program.Reply<StartupTaskState>(new StartupTaskCommand { Action = StartupTaskAction.GetState }));
        }

        [Fact]
        public void ShortcutsSendVolumeMessagesAndMediaKeys()
        {
            program.Send(new WindowsShortcutCommand { CommandType = WindowsShortcutCommandType.VolumeUp });
            program.Send(new WindowsShortcutCommand { CommandType = WindowsShortcutCommandType.NextTrack });
            program.Send(new WindowsShortcutCommand { CommandType = WindowsShortcutCommandType.OpenControlPanel });

            var log = File.ReadAllText(program.DeviceLog);
            // Single fails if the volume message is logged more than once for one VolumeUp.
            Assert.Contains("lparam=0xa0000", log.Split('\n').Single(line => line.StartsWith("user32: message 0x319") && line.Contains("lparam=0xa0000")));
            Assert.Contains("user32: input type=1 vk=0xb0", log);
        }

        [Fact]
        public void ColourPickerSendsThePickedColour()
        {
            // ToUi blocks this thread, so the click has to come from another one, after 500 ms so
            // the picker form has time to open.
            new Thread(() => { Thread.Sleep(500); OnForm<EyeDropper>("OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)); }).Start();
            var picked = ToUi<AppCommand<Color>>(c => c.CommandType == AppCommandType.ShowColorPicker, new AppCommand { CommandType = AppCommandType.ShowColorPicker });
            // A click at (0, 0) is expected to pick black: all three channels 0.
            Assert.Equal(0, picked.Parameter.R + picked.Parameter.G + picked.Parameter.B);
        }

        [Fact]
        public void ALowBatteryReportRaisesAToast()
        {
            // A Cloud Alpha Wireless linked, at 50 %, not charging; it stays plugged, as the headset tests' do.
            var alpha = @"\\?\hid#vid_0951&pid_1743&mi_03&col01#9&a18&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
            File.AppendAllLines(program.DeviceFile, new[] { alpha + " ff13 1 64 64 0 21bb03=21bb0302 21bb0b=21bb0b32 21bb0c=21bb0c00" });
            // Waits up to 600 × 100 ms = 60 s, until the headset is listed and has its audio
            // devices, before the battery report is sent.
            for (int i = 0; i < 600 && !(SelviTecCenter.Center.FindDevice(alpha) is SelviTecDevice h && h.AudioDevices.Count > 0 && SelviTecCenter.Center.Devices.Contains(h)); i++)
                Thread.Sleep(100);
            // The headset reports 5 %.
            const string toast = "Toast: SelviTec Cloud Alpha Wireless|Battery 5% [tag com.ngenuity.battery";
            Assert.Contains(toast, ProgramFixture.Printed(toast, () => File.AppendAllLines(program.DeviceFile, new[] { "> " + alpha + " 21bb0b05" })));
        }

        [Fact]
        public void AFailureIsReportedToTheSentryDsn()
        {
            var listener = new HttpListener();
            // The listener takes the port from SENTRY_DSN, so the program's reports come here.
            listener.Prefixes.Add($"http://127.0.0.1:{new Uri(Environment.GetEnvironmentVariable("SENTRY_DSN")).Port}/");
            listener.Start();
            try
            {
                // The sound control panel (rundll32.exe) can't be started here: the failure is reported.
                program.Send(new AudioCommand { CommandType = AudioCommandType.ChangeAudioDevice });
                // Other reports may come first; they are read and dropped until the one for this
                // failure arrives.
                for (string report = ""; !report.Contains("\"message\":\"AudioFunctions.ChangeDevice\""); )
                {
                    var context = listener.GetContextAsync();
                    Assert.True(context.Wait(TimeSpan.FromSeconds(30)), "no crash report");
                    var body = context.Result.Request.InputStream;
                    // The body is decompressed only when the request says it is gzip.
                    using (var reader = new StreamReader(context.Result.Request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(body, CompressionMode.Decompress) : body))
                        report = reader.ReadToEnd();
                    // Each request is answered so the sender isn't left waiting on its response.
                    context.Result.Response.Close();
                }
            }
            finally
            {
                // Closed in finally so the port is released even when the report never comes.
                listener.Close();
            }
        }

        /// <summary>The recordings as the program stores them in its user settings.</summary>
        static string Recordings()
        {
            var settings = typeof(MainForm).Assembly.GetType("ValriRex.Properties.Settings").GetProperty("Default").GetValue(null);
            // A null setting is read as "", so the Contains checks below work before anything is
            // saved.
            return (string)settings.GetType().GetProperty("RecordingSettings").GetValue(settings) ?? "";
        }

        [Fact]
        public void RecorderEndsWithTheSavedFramesOrTheNormalWindow()
        {
            // Escape closes the recorder without frames, and the program sends the UI back to its
            // normal window.
            new Thread(() => { Thread.Sleep(500); OnForm<CaptureForm>("OnKeyDown", new KeyEventArgs(Keys.Escape)); }).Start();
            ToUi<AppCommand>(c => c.CommandType == AppCommandType.RequestUWP_NormalWindow, new AppCommand { CommandType = AppCommandType.RequestWin32_RecorderShow });

            // A drag from (10, 10) to (40, 30), then Enter, saves frames; the program answers with
            // their id.
            new Thread(() =>
            {
                Thread.Sleep(500);
                OnForm<CaptureForm>("OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                OnForm<CaptureForm>("OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 40, 30, 0));
                OnForm<CaptureForm>("OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 40, 30, 0));
                OnForm<CaptureForm>("OnKeyDown", new KeyEventArgs(Keys.Enter));
            }).Start();
            var framesId = (string)ToUi<AppCommand>(c => c.CommandType == AppCommandType.RequestUWP_RecorderSaveShow, new AppCommand { CommandType = AppCommandType.RequestWin32_RecorderShow }).Parameter;

            // The saved profile is named "effect-" followed by the frames id, for both save and
            // delete.
            program.Send(new AppCommand { CommandType = AppCommandType.RequestWin32_RecorderSave, Parameter = "effect-" + framesId });
            // The settings are written asynchronously; polled for up to 50 × 100 ms = 5 s.
            for (int i = 0; i < 50 && !(Recordings()).Contains(framesId); i++)
                Thread.Sleep(100);
            Assert.Contains(framesId, Recordings());

            program.Send(new AppCommand { CommandType = AppCommandType.RequestWin32_RecorderDeleteProfile, Parameter = "effect-" + framesId });
            for (int i = 0; i < 50 && Recordings().Contains(framesId); i++)
                Thread.Sleep(100);
            Assert.DoesNotContain(framesId, Recordings());
        }

        [Fact]
        public void DeviceControlGoesToTheOtherHostAndComesBack()
        {
            var path = @"\\?\hid#vid_03f0&pid_0f8f&mi_03&rev_0001#7&h1&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
            File.AppendAllLines(program.DeviceFile, new[] { path + " ff13 1 65 65 65" });
            SelviTecDevice device = null;
            for (int i = 0; i < 100 && (device = SelviTecCenter.Center.FindDevice(path)) == null; i++)
                Thread.Sleep(100);
            Assert.NotNull(device);

            var other = new ShareStorage(Path.Combine(program.LocalFolder, "PublisherCache", PublisherStorageLib.Utils.STORAGE_FOLDER_NAME), PublisherStorageLib.Utils.STORAGE_FILE_NAME);
            var config = other.Read<ConfigModels>();
            // The device is picked out by the VID/PID in its path (03f0, 0f8f).
            config.DeviceConfigs.Single(d => d.DeviceInfo.VendorId == 0x03F0 && d.DeviceInfo.ProductId == 0x0F8F).ControlledBy = "OLS";
            config.UpdateBy = "OLS";
            other.Write(config);
            // The program picks up the other host's change from the shared storage; polled for up
            // to 5 s.
            for (int i = 0; i < 50 && device.ControlBy != SelviTecDevice.ControlBySoftware.OLS; i++)
                Thread.Sleep(100);
            Assert.Equal(SelviTecDevice.ControlBySoftware.OLS, device.ControlBy);

            program.Send(new SelviTecDeviceCommand { Target = SelviTecDeviceCommandType.ControlByNG2, DeviceId = path });
            Assert.Equal(SelviTecDevice.ControlBySoftware.NGENUITY, device.ControlBy);
            // Taking control back is also written to the shared storage, where the other host
            // reads it.
            Assert.Equal("NGENUITY", other.Read<ConfigModels>().DeviceConfigs.Single(d => d.DeviceInfo.ProductId == 0x0F8F).ControlledBy);
        }
    }
}
