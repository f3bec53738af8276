using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRex.Common.Commands;
using ValriRex.Common.Commands.Devices;
using ValriRex.Common.Commands.Devices.Events;
using ValriRex.Common.Communication;
using ValriRex.Common.Devices;
using ValriRex.Devices;
using Windows.ApplicationModel.AppService;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// The firmware jobs, started as the UI app starts them, on devices listed in the HID
    /// stand-in's device file, with images in the folder the updaters read.
    /// </summary>
    [Collection("program")]
    public class FirmwareJobTests
    {
        readonly ProgramFixture program;

        static bool subscribed;

        static readonly string FirmwareFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Firmware");

        public FirmwareJobTests(ProgramFixture program)
        {
            this.program = program;
            Directory.CreateDirectory(FirmwareFolder);
        }

        static string HidPath(string ids, string instance) => $@"\\?\hid#{ids}#7&{instance}&0&0000#{{4d1e55b2-f16f-11cf-88cb-001111000030}}";

        /// <summary>
        /// Lists the interfaces that are not listed yet (a bare path gets 65-byte reports) and waits
        /// until the first is found.
        /// </summary>
        SelviTecDevice Plug(params string[] lines)
        {
            var listed = File.ReadAllText(program.DeviceFile);
            File.AppendAllLines(program.DeviceFile, lines.Where(line => !listed.Contains(line.Split(' ')[0])).Select(line => line.Contains(" ") ? line : line + " ff13 1 65 65 65"));
            return Found(lines[0].Split(' ')[0]);
        }

        static SelviTecDevice Found(string path)
        {
            for (int i = 0; i < 100; i++)
            {
                var device = SelviTecCenter.Center.FindDevice(path);
                if (device != null)
                    return device;
                Thread.Sleep(100);
            }
            throw new TimeoutException("not found: " + path);
        }

        bool HasNewer(string deviceId) => program.Reply<bool>(new SelviTecCenterCommand<string> { CommandType = SelviTecCenterCommandType.HasNewerBuiltinFirmware, Arg1 = deviceId });

        /// <summary>
        /// Starts UpdateFirmware and gives the progress events up to its Success or Failure, once
        /// the device is found again.
        /// </summary>
        List<DeviceFirmwareUpdatingCommand> Update(string deviceId, SelviTecDeviceModel model)
        {
            Start(deviceId);
            return Events(deviceId, model);
        }

        void Start(string deviceId)
        {
            if (!subscribed)
                program.Send(new DeviceFirmwareUpdatingCommand { Mode = EventCommandMode.Subscribe });
            subscribed = true;
            program.Send(new SelviTecCenterCommand<string> { CommandType = SelviTecCenterCommandType.UpdateFirmware, Arg1 = deviceId });
        }

        List<DeviceFirmwareUpdatingCommand> Events(string deviceId, SelviTecDeviceModel model)
        {
            var events = new List<DeviceFirmwareUpdatingCommand>();
            do
                events.Add(program.NextEvent<DeviceFirmwareUpdatingCommand>(e => e.Model == model));
            while (events.Last().State != UpdateFirmwareState.Success && events.Last().State != UpdateFirmwareState.Failure);
            Found(deviceId);
            return events;
        }

        // The same interfaces as the headset tests' DuoCast: one device per VID/PID in the program.
        static readonly string[] Duocast =
        {
            @"\\?\hid#vid_03f0&pid_0a8c&mi_03#9&b15&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 64 64 64",
            @"\\?\hid#vid_03f0&pid_098c&mi_00#9&b15&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 64 64 64",
            HidPath("vid_03f0&pid_088c", "d3"),
        };

        static readonly string Cloud2Core = HidPath("vid_03f0&pid_0995&mi_03&col02&rev_0001", "f2");

        static void Image(string name, int size) => File.WriteAllBytes(Path.Combine(FirmwareFolder, name), new byte[size]);

        [Fact]
        public void BuiltinFirmwareIsNewerOnlyThanAnOlderDevice()
        {
            // The table holds 2122 (2.1.2.2) for both IDs; the device reports its version as bcdDevice.
            var older = Plug(HidPath("vid_0951&pid_16e5&mi_03&rev_0849", "b1")).DeviceID;
            var current = Plug(HidPath("vid_03f0&pid_0591&mi_03&rev_084a", "b2")).DeviceID;

            Assert.True(HasNewer(older));
            Assert.False(HasNewer(current));
            Assert.False(HasNewer("no such device"));
            Assert.Equal(new Version(2, 1, 2, 2), SelviTecCenter.Center.GetMinimunMainFirmwareVersion(0x095116E5));
        }

        [Fact]
        public void HidUpdateStreamsTheImageToADeviceThatAnswersItsQuery()
        {
            // An Origins 60 without its image, then without an answer to the query.
            var path = HidPath("vid_0951&pid_1734&mi_03&rev_0001", "c1");
            File.Delete(Path.Combine(FirmwareFolder, "09511734.bin"));
            Plug(path);
            Assert.Equal(UpdateFirmwareState.Failure, Assert.Single(Update(path, SelviTecDeviceModel.KeyboardAlloyOrigins60)).State);

            Image("09511734.bin", 200);
            var events = Update(path, SelviTecDeviceModel.KeyboardAlloyOrigins60);
            Assert.Equal(UpdateFirmwareState.Updating, events.First().State);
            Assert.Equal(UpdateFirmwareState.Failure, events.Last().State);

            // A Haste answers the query (02 01 aa 55) with 0xfa in byte 5: unlock, query, count, 3 blocks, finish.
            var haste = HidPath("vid_0951&pid_1727&mi_03&rev_0001", "c2");
            File.WriteAllBytes(Path.Combine(FirmwareFolder, "09511727.bin"), Enumerable.Range(0, 130).Select(i => (byte)i).ToArray());
            Plug(haste + " ff13 1 65 65 65 0201aa55=0201aa5500fa");
            events = Update(haste, SelviTecDeviceModel.MousePulsefireHaste);
            Assert.Equal(new[] { 0, 142, 285, 428, 571, 714, 857, 1000 }, events.Select(e => e.Progress));
            Assert.Equal(UpdateFirmwareState.Success, events.Last().State);
            var reports = File.ReadLines(program.DeviceLog).Where(line => line.StartsWith("feature " + haste)).Select(line => line.Split(' ')[2].TrimEnd('0')).ToList();
            var image = string.Concat(Enumerable.Range(0, 128).Select(i => i.ToString("x2")));
            Assert.Equal(new[] { "0205aa55000000000003", "02" + image.Substring(0, 128), "02" + image.Substring(128), "028081", "0407aa55" }, reports.Skip(reports.LastIndexOf("0201aa55") + 1).Take(5));
        }

        [Fact]
        public void DuocastFlashesItsCodecThrough003AndItsControllerBlocksOverHid()
        {
            var codec = Duocast[0].Split(' ')[0];
            File.Delete(Path.Combine(FirmwareFolder, "03F00A8C.rfw"));
            Plug(Duocast);
            Assert.Equal(UpdateFirmwareState.Failure, Update(codec, SelviTecDeviceModel.Microphone_Duocast).Last().State);

            Image("03F00A8C.rfw", 100);
            File.WriteAllBytes(Path.Combine(FirmwareFolder, "03F0098C.bin"), Enumerable.Range(0, 130).Select(i => (byte)i).ToArray());
            var events = Update(codec, SelviTecDeviceModel.Microphone_Duocast);

            Assert.Contains(events, e => e.State == UpdateFirmwareState.UpdatingProduct && e.Progress == 120000);
            Assert.Equal(UpdateFirmwareState.Success, events.Last().State);
            // Output reports reach the log from the stand-in's reader thread, a moment after the write.
            List<string> blocks = null;
            for (int i = 0; i < 50 && (blocks == null || blocks.Count < 3); i++, Thread.Sleep(100))
                blocks = File.ReadLines(program.DeviceLog).Where(line => line.Contains("pid_088c") && line.Contains(" 00c4")).ToList();
            Assert.Equal(3, blocks.Count);
            Assert.Contains(" 00c4003c00000102030405", blocks[0]);
        }

        [Fact]
        public void SolocastResultFollows003sExitCode()
        {
            var path = HidPath("vid_03f0&pid_098b&mi_02&rev_0001", "e1");
            File.Delete(Path.Combine(FirmwareFolder, "03F0098B.rfw"));
            Plug(path);
            Assert.Equal(UpdateFirmwareState.Failure, Update(path, SelviTecDeviceModel.Mircophone_Solocast).Last().State);

            Image("03F0098B.rfw", 300);
            Assert.Equal(UpdateFirmwareState.Success, Update(path, SelviTecDeviceModel.Mircophone_Solocast).Last().State);
        }

        [Fact]
        public void VendorLibraryUpdatesReportWhatTheLibrariesAnswered()
        {
            var dart = HidPath("vid_0951&pid_16f8&mi_01&rev_0001", "f1");
            File.Delete(Path.Combine(FirmwareFolder, "095116E2.sfw"));
            Plug(dart);
            Assert.Equal(UpdateFirmwareState.Failure, Update(dart, SelviTecDeviceModel.MousePulsefireDart).Last().State);
            Image("095116E2.sfw", 500);
            Assert.Equal(UpdateFirmwareState.Success, Update(dart, SelviTecDeviceModel.MousePulsefireDart).Last().State);

            Image("03F00795.bin", 4096);
            Image("03F00995.bin", 4096);
            Plug(Cloud2Core);
            // The library takes only a listed device: until the headset's own interface is
            // plugged, the updater asks for it and waits.
            Start(Cloud2Core);
            Assert.Equal(UpdateFirmwareState.PlugProduct, program.NextEvent<DeviceFirmwareUpdatingCommand>(e => e.Model == SelviTecDeviceModel.Headset_Cloud2CoreWireless).State);
            Assert.Throws<TimeoutException>(() => program.NextEvent<DeviceFirmwareUpdatingCommand>(e => e.Model == SelviTecDeviceModel.Headset_Cloud2CoreWireless, 5));
            File.AppendAllLines(program.DeviceFile, new[] { HidPath("vid_03f0&pid_0795", "f3") + " ff13 1 65 65 65" });
            Assert.Equal(UpdateFirmwareState.Success, Events(Cloud2Core, SelviTecDeviceModel.Headset_Cloud2CoreWireless).Last().State);
        }

        [Fact]
        public void UniversalDeviceUpdateRunsThroughItsFirmwareLibrary()
        {
            var path = HidPath("vid_03f0&pid_0d97&mi_02&rev_0001", "u1");
            File.Delete(Path.Combine(FirmwareFolder, "03F00D97.sfw"));
            Plug(path);
            Assert.Equal(UpdateFirmwareState.Failure, Update(path, SelviTecDeviceModel.UniversalMousePulsefireHaste2Wireless).Last().State);

            Image("03F00D97.sfw", 800);
            var events = Update(path, SelviTecDeviceModel.UniversalMousePulsefireHaste2Wireless);
            // The channel hands each event to its own task, so the stage may arrive after the library's first progress.
            Assert.Contains(events, e => e.State == UpdateFirmwareState.UpdatingProduct);
            Assert.Equal(UpdateFirmwareState.Success, events.Last().State);
        }

        /// <summary>Takes the interface out of the device file until the program lets it go, then plugs it again.</summary>
        SelviTecDevice Replug(string path)
        {
            HidDeviceTests.Unplug(program, new[] { path + " ff13 1 65 65 65" });
            for (int i = 0; i < 100 && SelviTecCenter.Center.FindDevice(path) != null; i++)
                Thread.Sleep(100);
            return Plug(path);
        }

        [Fact]
        public void InstallDriversAddsTheDtsPackagesThatADtsHeadsetPluggedAgainBinds()
        {
            // cmd.exe, pnputil (its store in the local folder) and the installer are stood in under stubs/.
            var stubs = ProgramFixture.Stubs;
            Environment.SetEnvironmentVariable("PATH", $"{stubs}/drivers:" + Environment.GetEnvironmentVariable("PATH"));
            var dts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Native", "AudioDTS");
            Directory.CreateDirectory(dts);
            foreach (var inf in Directory.GetFiles(Path.Combine(stubs, "drivers", "AudioDTS")))
                File.Copy(inf, Path.Combine(dts, Path.GetFileName(inf)), true);
            // A DTS headset whose packages the store lacks binds no APO; a DuoCast whose driver files are missing is left out.
            File.Delete(Path.Combine(program.LocalFolder, "DriverStore.txt"));
            program.Send(new DeviceUpdatedCommand { Mode = EventCommandMode.Subscribe });
            var headset = Replug(Cloud2Core);
            program.NextEvent<DeviceUpdatedCommand>(e => e.DeviceId == headset.DeviceID);
            Assert.Equal((DriverInstallationState.NotInstalled, false), (headset.DriverInstallationState, headset.DriverActivated));
            Plug(Duocast);
            var progress = new BlockingCollection<SelviTecCenterCommand<int, int>>();
            Windows.Foundation.TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> handler = (sender, e) =>
            {
                if (e.Request.Message.TryDeserialize(out SelviTecCenterCommand<int, int> command))
                    progress.Add(command);
            };
            program.Commands.RequestReceived += handler;
            try
            {
                program.Send(new SelviTecCenterCommand { CommandType = SelviTecCenterCommandType.InstallDrivers });
                Assert.True(progress.TryTake(out var end, TimeSpan.FromSeconds(10)));
                Assert.Equal((SelviTecCenterCommandType.UpdateDriverInstallationProgress, 1000, -10000), (end.CommandType, end.Arg1, end.Arg2));
                // Plugged again, it finds its packages in the store and binds its DTS endpoint.
                headset = Replug(Cloud2Core);
                program.NextEvent<DeviceUpdatedCommand>(e => e.DeviceId == headset.DeviceID);
                Assert.True(headset.DriverActivated);
            }
            finally
            {
                program.Commands.RequestReceived -= handler;
                Directory.Delete(dts, true);
            }
            var store = File.ReadLines(Path.Combine(program.LocalFolder, "DriverStore.txt")).Select(line => line.Split('|')[1]);
            Assert.Equal(new[] { "dtsapo4xhpxv2x64.inf", "dtshpxv2_selvitec_ext.inf", "dtshpxv2apo4xservice.inf" }, store.OrderBy(name => name));
        }

        [Fact]
        public void UpgradeModeHoldsArrivalsUntilItEnds()
        {
            var path = HidPath("vid_03f0&pid_0592&mi_02&col01&rev_0001", "g1");
            program.Send(new SelviTecCenterCommand<bool> { CommandType = SelviTecCenterCommandType.SetUpgradeMode, Arg1 = true });
            File.AppendAllLines(program.DeviceFile, new[] { path + " ff13 1 65 65 65" });
            Thread.Sleep(2000);
            Assert.Null(SelviTecCenter.Center.FindDevice(path));

            program.Send(new SelviTecCenterCommand<bool> { CommandType = SelviTecCenterCommandType.SetUpgradeMode, Arg1 = false });
            program.Send(new SelviTecCenterCommand { CommandType = SelviTecCenterCommandType.ScanUnloadedDevices });
            Assert.NotNull(Plug(path));
        }
    }
}
