using System;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRex.Common.Commands;
using ValriRex.Common.Commands.Devices.Events;
using ValriRex.Devices;
using ValriRex.Devices.Keyboard;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// Devices listed in the HID stand-in's device file reach the program through its real HID
    /// path: arrival, opening both endpoints, the reports they are sent, and removal.
    /// </summary>
    [Collection("program")]
    public class HidDeviceTests
    {
        readonly ProgramFixture program;

        public HidDeviceTests(ProgramFixture program) => this.program = program;

        /// <summary>The two interfaces of an Alloy Elite whose notification endpoint acks every feature report.</summary>
        internal static string[] AlloyElite(string rev) => new[]
        {
            $@"\\?\hid#vid_0951&pid_16be&mi_02&col05&rev_{rev}#8&{rev}&0&0004#{{4d1e55b2-f16f-11cf-88cb-001111000030}} ff00 1 0 0 264",
            $@"\\?\hid#vid_0951&pid_16be&mi_02&col07&rev_{rev}#8&{rev}&0&0006#{{4d1e55b2-f16f-11cf-88cb-001111000030}} ff00 2 65 0 0 00=090000",
        };

        internal static string PathOf(string line) => line.Split(' ')[0].ToLowerInvariant();

        internal static void Plug(ProgramFixture program, string[] lines) => File.AppendAllLines(program.DeviceFile, lines);

        internal static void Unplug(ProgramFixture program, string[] lines)
            => File.WriteAllLines(program.DeviceFile, File.ReadAllLines(program.DeviceFile).Where(l => !lines.Contains(l)).ToArray());

        /// <summary>Where the stand-in's log ends now: reports written later are read from there.</summary>
        internal static long Mark(ProgramFixture program) => File.Exists(program.DeviceLog) ? new FileInfo(program.DeviceLog).Length : 0;

        /// <summary>
        /// The reports on a device's interface since the mark, as hex, from the stand-in's log; with
        /// writtenOnly, those the program wrote (feature and output), not the device's input.
        /// </summary>
        internal static string[] Reports(ProgramFixture program, string path, string prefix, long from = 0, bool writtenOnly = false)
        {
            if (!File.Exists(program.DeviceLog)) return new string[0];
            using (var stream = new FileStream(program.DeviceLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                stream.Position = from;
                return reader.ReadToEnd().Split('\n').Select(l => l.Split(' ')).Where(f => f.Length == 3 && (!writtenOnly || f[0] != "input") && f[1] == path && f[2].StartsWith(prefix)).Select(f => f[2]).ToArray();
            }
        }

        internal static string WaitReport(ProgramFixture program, string path, string prefix, Func<string, bool> match = null, long from = 0)
        {
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
            {
                var reports = Reports(program, path, prefix, from);
                var report = reports.LastOrDefault(r => match == null || match(r));
                if (report != null) return report;
            }
            throw new TimeoutException("no report " + prefix + " to " + path);
        }

        [Fact]
        public void AListedKeyboardIsOpenedOnBothEndpointsAndRemovedOnUnplug()
        {
            var lines = AlloyElite("0200");
            var path = PathOf(lines[0]);
            program.Send(new DeviceAddedCommand { Mode = EventCommandMode.Subscribe });
            program.Send(new DeviceRemovedCommand { Mode = EventCommandMode.Subscribe });

            var mark = Mark(program);
            Plug(program, lines);
            program.NextEvent<DeviceAddedCommand>(e => e.DeviceId == path);
            var keyboard = Assert.IsType<KeyboardAlloyElite>(SelviTecCenter.Center.FindDevice(path));
            Assert.Equal(PathOf(lines[1]), keyboard.NotificationDeviceID);
            Assert.False(keyboard.UpgradeMode);
            // SetCurrentProfile from InitDevice, acked on the notification endpoint: profile 3, at the saved brightness.
            WaitReport(program, path, "00040301", null, mark);

            Unplug(program, lines);
            program.NextEvent<DeviceRemovedCommand>(e => e.DeviceId == path);
            Assert.Null(SelviTecCenter.Center.FindDevice(path));
        }

        [Fact]
        public void AKeyboardBelowVersion3IsListedInUpgradeModeAndNotSetUp()
        {
            var lines = AlloyElite("0002");
            var path = PathOf(lines[0]);
            program.Send(new DeviceAddedCommand { Mode = EventCommandMode.Subscribe });

            var mark = Mark(program);
            Plug(program, lines);
            program.NextEvent<DeviceAddedCommand>(e => e.DeviceId == path);
            Assert.True(SelviTecCenter.Center.FindDevice(path).UpgradeMode);
            Assert.Empty(Reports(program, path, "", mark));

            Unplug(program, lines);
            for (int i = 0; i < 50 && SelviTecCenter.Center.FindDevice(path) != null; i++) Thread.Sleep(100);
        }
    }
}
