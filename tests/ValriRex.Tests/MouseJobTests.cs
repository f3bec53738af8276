using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRex.Common;
using ValriRex.Common.Commands;
using ValriRex.Common.Commands.Devices;
using ValriRex.Common.Commands.Devices.Events;
using ValriRex.Common.Commands.Presets;
using ValriRex.Devices;
using ValriRex.Devices.Keyboard;
using ValriRex.Model;
using ValriRex.Model.Mouse;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// Mouse, mouse pad and universal-device jobs, sent as the UI app sends them, on devices of the
    /// HID stand-in: each answers the universal protocol's requests through reply rules.
    /// </summary>
    [Collection("program")]
    public class MouseJobTests : IDisposable
    {
        readonly ProgramFixture program;

        public MouseJobTests(ProgramFixture program) => this.program = program;

        /// <summary>The universal protocol's acknowledgement: A7 01, the acked report and sub-report, result.</summary>
        static string Ack(string request, string result = "00") => request + "=a701" + request + result;

        /// <summary>A universal mouse's device information (Device/01): ID, vendor, product, firmware, category.</summary>
        static string Info(int pid, byte category)
        {
            var b = new byte[64];
            b[0] = 0xa8; b[1] = 1; b[2] = 7; b[35] = 0xf0; b[36] = 0x03;
            b[41] = (byte)pid; b[42] = (byte)(pid >> 8); b[43] = 5; b[44] = 1; b[53] = category;
            return "a801=" + string.Concat(b.Select(x => x.ToString("x2")));
        }

        /// <summary>
        /// Reports sent all the time: live lighting frames (universal per-key, HX SetLED, Haste and
        /// mouse pad ShowLighting, Dart / Haste Wireless ShowLighting) and the wireless mice's battery query.
        /// </summary>
        static readonly string[] LiveFrames = { "b101", "b102", "070400", "0004f2", "0081", "000000", "00d20000", "0051" };

        /// <summary>
        /// A universal Haste 2 (wired). Its reply rules: acks for its settings, a failure ack for
        /// the sensor settings (so the engine re-sends them), a DPI-level report when its brightness
        /// is set, and a left click in place of the ack of the key assignments' reset.
        /// </summary>
        SelviTecDevice Haste2()
        {
            var mark = Mark();
            var mouse = Plug(@"\\?\hid#vid_03f0&pid_0b97&mi_02#7&d1&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 64 64 64 "
                + string.Join(" ", Info(0x0b97, 0x01), "b001=ac0202", "ae05=ac01010001", Ack("ad01", "01"), Ack("ac01"),
                    Ack("af07"), Ack("b101"), Ack("b102"), Ack("b103"), Ack("b104"), Ack("b202")));
            // Set up once the start's settings are through: its last one resets the macros.
            Wait(() => Written(mouse, "af07", mark).Length > 0);
            return mouse;
        }

        readonly List<string> plugged = new List<string>();

        SelviTecDevice Plug(params string[] lines)
        {
            var path = lines[0].Split(' ')[0];
            program.Send(new DeviceAddedCommand { Mode = EventCommandMode.Subscribe });
            // Events of earlier plugs of the same device are stale now.
            while (program.Lights.TryTake(out _))
            {
            }
            plugged.AddRange(lines);
            File.AppendAllLines(program.DeviceFile, lines);
            // Arrivals queue behind the devices still being set up: up to half a minute.
            for (int i = 0; ; i++)
            {
                try
                {
                    program.NextEvent<DeviceAddedCommand>(e => e.DeviceId == path);
                    SelviTecDevice device = null;
                    Wait(() => (device = SelviTecCenter.Center.FindDevice(path)) != null);
                    return device;
                }
                catch (TimeoutException) when (i < 2)
                {
                }
            }
        }

        /// <summary>Unplugs this test's devices: their live frames stop filling the log.</summary>
        public void Dispose()
        {
            // Input lines stay, repeated ones too: the stand-in counts them.
            File.WriteAllLines(program.DeviceFile, File.ReadAllLines(program.DeviceFile).Where(l => !plugged.Contains(l)).ToArray());
            var paths = plugged.Select(l => l.Split(' ')[0]).ToList();
            Wait(() => paths.All(p => SelviTecCenter.Center.FindDevice(p) == null));
        }

        /// <summary>The interface at path sends one input report, as the device does.</summary>
        void Input(string path, string report) => File.AppendAllText(program.DeviceFile, "> " + path + " " + report + "\n");

        long Mark() => HidDeviceTests.Mark(program);

        /// <summary>The reports written to the device, from `from` bytes into the log, that start with prefix.</summary>
        string[] Written(SelviTecDevice device, string prefix, long from) => HidDeviceTests.Reports(program, device.DeviceID, prefix, from, writtenOnly: true);

        static void Wait(Func<bool> done)
        {
            for (int i = 0; i < 150 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        /// <summary>Where the last command run by WrittenBy starts in the log.</summary>
        long commandMark;

        /// <summary>Runs the command and gives back the reports with this prefix it wrote, once `count` of them are there.</summary>
        string[] WrittenBy(SelviTecDevice device, string prefix, Action command, int count = 1)
        {
            // Whatever is still queued goes first: settings are quiet for a second (the live
            // lighting frames run all the time).
            for (int i = 0; i < 10; i++)
            {
                var quiet = Mark();
                Thread.Sleep(1000);
                if (Written(device, "", quiet).All(r => LiveFrames.Any(r.StartsWith)))
                    break;
            }
            commandMark = Mark();
            command();
            for (int i = 0; i < 150; i++, Thread.Sleep(100))
            {
                var now = Written(device, prefix, commandMark);
                if (now.Length >= count)
                    return now;
            }
            throw new TimeoutException("no report " + prefix);
        }

        void Run(SelviTecDevice device, SelviTecDeviceCommandType target) =>
            program.Send(new SelviTecDeviceCommand { Target = target, DeviceId = device.DeviceID });

        void Run<T>(SelviTecDevice device, SelviTecDeviceCommandType target, T arg) =>
            program.Send(new SelviTecDeviceCommand<T> { Target = target, DeviceId = device.DeviceID, Arg1 = arg });

        /// <summary>Adds a preset as the UI does, with the mouse's own settings changed by setup, and applies it to the mouse.</summary>
        void ApplyOwnPreset(SelviTecDevice mouse, Action<MousePreset> setup)
        {
            var preset = new Preset { Name = "Mouse job" };
            preset.Mouse.LoadBuffer(mouse.GetSafePreset().Mouse.ToBuffer());
            setup(preset.Mouse);
            program.Send(new PresetCommand { CommandType = PresetCommandType.Add, PresetId = preset.ID, Payload = preset.ToBuffer() });
            Run(mouse, SelviTecDeviceCommandType.ApplyPreset_Args, preset.ID);
        }

        [Fact]
        public void Haste2SensorDPIsAreWrittenAndTheMouseReportsItsLevel()
        {
            var mouse = Haste2();
            var dpis = mouse.GetSafePreset().Mouse.DPIs;
            var report = WrittenBy(mouse, "ac01", () => Run(mouse, SelviTecDeviceCommandType.ApplySensorDPIs)).Last();
            // Each stage: 50-DPI steps less one, low byte first, then its colour.
            var first = (dpis[0].Dpi / 50 - 1).ToString("x4");
            Assert.Equal(first.Substring(2) + first.Substring(0, 2) + dpis[0].Color.R.ToString("x2"), report.Substring(14, 6));

            program.Send(new DeviceMouseDPILevelChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            Run(mouse, SelviTecDeviceCommandType.ChangeBrightness_Args, 50);
            Assert.Equal(2, program.NextEvent<DeviceMouseDPILevelChangedCommand>(e => e.DeviceId == mouse.DeviceID).DPILevel);
        }

        [Fact]
        public void Haste2SettingsCarryThePollingRateAndAreResentOnAFailureAck()
        {
            var mouse = Haste2();
            // The mouse answers the sensor settings (lift distance) with a failure: the engine
            // sends the queue again, three times at most.
            WrittenBy(mouse, "ad01", () => Run(mouse, SelviTecDeviceCommandType.ApplyBasicSettings), 4);
            Thread.Sleep(1500);
            Assert.Equal(4, Written(mouse, "ad01", commandMark).Length);
            // The resend covers the rest of the queue once: the key assignments go out one time.
            Assert.Single(Written(mouse, "ae05", commandMark));
            Assert.Equal(mouse.GetSafePreset().Mouse.PollingRate.ToString("x2"), Written(mouse, "ac01", commandMark).Last().Substring(8, 2));
        }

        [Fact]
        public void Haste2KeyAssignmentsAreSentAndAClickOfTheMouseReachesTheUI()
        {
            var mouse = Haste2();
            program.Send(new DeviceKeyReceivedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            // A preset the program does not hold sends nothing.
            var sent = WrittenBy(mouse, "ae05", () =>
            {
                Run(mouse, SelviTecDeviceCommandType.ApplyKeyAssignments_Args, Guid.NewGuid());
                Run(mouse, SelviTecDeviceCommandType.ApplyKeyAssignments_Args, mouse.GetSafePreset().ID);
            });
            Assert.Single(sent);
            Assert.Equal(KeyCode.MouseButtonLeft, program.NextEvent<DeviceKeyReceivedCommand>(e => e.DeviceId == mouse.DeviceID).keyCode);
            // The click came in place of the ack: after waiting for it, the macros follow.
            Wait(() => Written(mouse, "af07", commandMark).Length > 0);
        }

        [Fact]
        public void Haste2EffectsAreRenderedAndSyncedIntoAnOnboardProfile()
        {
            var mouse = Haste2();
            Assert.NotEmpty(WrittenBy(mouse, "b101", () => Run(mouse, SelviTecDeviceCommandType.ApplyEffects)));
            // The live frames carry the effect's colours (RGB from byte 4), not black.
            Wait(() => Written(mouse, "b10200", commandMark).Any(r => r.Substring(8, 6) != "000000"));

            program.Send(new DeviceSyncProcessUpdatedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            var frames = WrittenBy(mouse, "b2", () => Run(mouse, SelviTecDeviceCommandType.SyncPreset_Args, 0));
            // Onboard profile 1: bit 0 of the profile mask.
            Assert.Equal("0100", frames[0].Substring(4, 4));
            Assert.Equal(10000, program.NextEvent<DeviceSyncProcessUpdatedCommand>(e => e.Progress == 10000).Progress);
        }

        [Fact]
        public void AWirelessHaste2MiniWakesReportsItsBatteryAndSleeps()
        {
            // The dongle reports the mouse connected, at 50 % and charging; a low-battery
            // threshold of 5 is answered with 15 %, not charging; the onboard lighting with sleep.
            var mouse = Plug(@"\\?\hid#vid_03f0&pid_0da0&mi_02#7&d2&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 64 64 64 "
                + string.Join(" ", Info(0x0da0, 0x81), "ab01=ab0101", "aa02=aa023201", "aa0105=aa020f00", "b202=ac0400", Ack("aa01"),
                    Ack("ac01"), Ack("ad01"), Ack("ae05"), Ack("af07"), Ack("b001"), Ack("b101"), Ack("b102"), Ack("b103"), Ack("b104")));
            Wait(() => mouse.Battery == 50 && !mouse.Sleeping);
            program.Send(new DeviceBatteryUpdatedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            program.Send(new DeviceSleepingStatusChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });

            // 3 is below the mouse's range: 5 is sent.
            WrittenBy(mouse, "aa0105", () => Run(mouse, SelviTecDeviceCommandType.ApplyLowBatteryThreshold_Args, 3));
            Assert.Equal(15, program.NextEvent<DeviceBatteryUpdatedCommand>(e => e.DeviceId == mouse.DeviceID).Battery);
            // Its charging event may pass the battery's on the way: the state is read.
            Wait(() => mouse.ChargingStatus == ChargingStatus.NoCharging);

            Run(mouse, SelviTecDeviceCommandType.SyncPreset_Args, 0);
            Assert.True(program.NextEvent<DeviceSleepingStatusChangedCommand>(e => e.DeviceId == mouse.DeviceID).Sleeping);
        }

        [Fact]
        public void ASurgeTakesItsProfilePagesAckedOnItsNotificationEndpointAndReportsItsDPILevel()
        {
            // Its notification endpoint acks every report (00 00 00); applying a profile is
            // answered with the mouse's DPI-stage report (stage 2) instead.
            var mouse = Plug(@"\\?\hid#vid_03f0&pid_0490&mi_01&col05#7&f1&0&0004&rev_0500#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 65 65 65",
                @"\\?\hid#vid_03f0&pid_0490&mi_02#7&f2&0&0001&rev_0500#{4d1e55b2-f16f-11cf-88cb-001111000030} ff01 1 65 0 0 0703=00074104f002 07=000000");
            program.Send(new DeviceMouseDPILevelChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            string[] pages = null;
            // The stage's DPI is shown in the toast's text, from the program's string resources.
            const string toast = "Toast: SelviTec Pulsefire Surge|DPI set to 3200 [tag com.ngenuity.dpichange";
            Assert.Contains(toast, ProgramFixture.Printed(toast, () => pages = WrittenBy(mouse, "0701", () => Run(mouse, SelviTecDeviceCommandType.ApplyBasicSettings), 2)));
            // Report 7, SetProfileData, the running profile, sub-command 0, page 0 of 2.
            Assert.StartsWith("0701" + mouse.CurrentPresetID.ToString("x2") + "000002", pages[0]);
            Assert.Equal(2, program.NextEvent<DeviceMouseDPILevelChangedCommand>(e => e.DeviceId == mouse.DeviceID).DPILevel);
        }

        [Fact]
        public void ThePulsefireMatShowsItsEffectsAndIgnoresADPILevel()
        {
            var pad = Plug(@"\\?\hid#vid_03f0&pid_0f8d&mi_01#7&f3&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 65 65 65");
            // A DPI level is a mouse's: the pad leaves it.
            var color = new MemoryStream();
            new Color { R = 255 }.Serialize(new BinaryWriter(color));
            Run(pad, SelviTecDeviceCommandType.TriggerDPILevel_Args, color.ToArray());
            Assert.NotEmpty(WrittenBy(pad, "0004f2", () => Run(pad, SelviTecDeviceCommandType.ApplyEffects)));
        }

        /// <summary>
        /// A wired Pulsefire Haste. Its feature reports answer each request with the opcode in byte 2
        /// and 1 in byte 4, the device information with the skin in byte 21; its notification
        /// endpoint acks every report (05 AC AC AC). The key map's header is left unanswered.
        /// </summary>
        [Fact]
        public void AWiredHasteWritesItsProfileReportsItsDPILevelAndStopsAtAnUnackedKeyMap()
        {
            var notification = @"\\?\hid#vid_03f0&pid_0f8f&mi_01&col04#7&e2&0&0003#{4d1e55b2-f16f-11cf-88cb-001111000030}";
            var mark = Mark();
            var mouse = Plug(@"\\?\hid#vid_03f0&pid_0f8f&mi_03#7&e1&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 65 65 65 000405=0004050001"
                + new string('0', 32) + "01 " + string.Join(" ", new[] { "000466", "000467", "000477", "070402" }.Select(op => op + "=" + op + "0001")),
                notification + " ff13 1 65 0 0 00=05acacac 07=05acacac");
            Wait(() => Written(mouse, "070451", mark).Length > 0);
            Assert.Equal(Common.Devices.ColorSkins.WhiteWhite, mouse.ColorSkin);
            // The profile: each stage's sensor key from byte 21, low byte first.
            var dpis = mouse.GetSafePreset().Mouse.DPIs;
            var profile = WrittenBy(mouse, "000300", () => Run(mouse, SelviTecDeviceCommandType.ApplyBasicSettings))[0];
            Assert.Equal(((SelviTecMouseDevice)mouse).GetDPIKey(dpis[0].Dpi).ToString("x2") + "00", profile.Substring(42, 4));

            program.Send(new DeviceMouseDPILevelChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            Input(notification, "0509000002");
            Assert.Equal(2, program.NextEvent<DeviceMouseDPILevelChangedCommand>(e => e.DeviceId == mouse.DeviceID).DPILevel);

            // The key map's header goes out unanswered: neither the table nor the macros follow.
            WrittenBy(mouse, "070451", () => Run(mouse, SelviTecDeviceCommandType.ApplyKeyAssignments_Args, mouse.GetSafePreset().ID));
            Thread.Sleep(2000);
            Assert.Empty(Written(mouse, "070465", commandMark));
        }

        /// <summary>The wired Haste, its key map header and macro upload acked: a macro of more than 255 packets goes out whole.</summary>
        [Fact]
        public void AWiredHasteCountsTheReportsOfALongMacroInTwoBytes()
        {
            var mouse = Plug(@"\\?\hid#vid_03f0&pid_0f8f&mi_03#7&e7&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 65 65 65 "
                + string.Join(" ", new[] { "000405", "000466", "000467", "000477", "070402", "070451", "070465" }.Select(op => op + "=" + op + "0001")),
                @"\\?\hid#vid_03f0&pid_0f8f&mi_01&col04#7&e8&0&0003#{4d1e55b2-f16f-11cf-88cb-001111000030} ff13 1 65 0 0 00=05acacac 07=05acacac");
            var macro = new Macro { Name = "Long" };
            for (int i = 0; i < 4200; i++)
                macro.Items.Add(new MacroItem { Action = i % 2 == 0 ? DataActionType.KeyDown : DataActionType.KeyUp, Key = KeyCode.A, Time = 10 });
            // 400 bytes of offsets, an 8-byte header and 4 bytes an item: 269 reports of 64 bytes, low byte first.
            var start = WrittenBy(mouse, "070465", () => ApplyOwnPreset(mouse, m =>
            {
                m.Macros.Add(macro);
                m.Assignments.Insert(0, new KeyAssignment { Key = KeyCode.MouseButtonForward, AssignmentType = AssignmentType.Macro, MacroID = macro.ID, Path = "" });
            }))[0];
            Assert.Equal("0d01", start.Substring(18, 4));
        }

        /// <summary>
        /// A Pulsefire Haste Wireless dongle (firmware 0x100A, as bundled) whose mouse is connected:
        /// each output report is answered with the same command byte.
        /// </summary>
        [Fact]
        public void AHasteWirelessDongleSyncsItsLightingAndReportsDPIChargingAndSleep()
        {
            var mark = Mark();
            var mouse = Plug(@"\\?\hid#vid_03f0&pid_028e&mi_02&rev_100a#7&e3&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 65 65 0 0046=004600000101 "
                + "0057=005712010000000403020100 005000=005000000000000000000302 005004=00500400000200 005001=00500100008e04000000030201 0051=00510000005a0005 "
                + string.Join(" ", new[] { "00d0", "00d1", "00d2", "00d3", "00d4", "00de" }.Select(c => c + "=" + c)));
            // Set up once the low-battery threshold is through; the skin is the most frequent colour read.
            Wait(() => Written(mouse, "00d1", mark).Length > 0);
            Assert.Equal(Common.Devices.ColorSkins.WhiteWhite, mouse.ColorSkin);

            program.Send(new DeviceSyncProcessUpdatedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            Assert.NotEmpty(WrittenBy(mouse, "00da", () => Run(mouse, SelviTecDeviceCommandType.SyncPreset_Args, 0)));
            program.NextEvent<DeviceSyncProcessUpdatedCommand>(e => e.DeviceId == mouse.DeviceID && e.Progress == 10000);

            program.Send(new DeviceMouseDPILevelChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            program.Send(new DeviceChargingStatusChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            program.Send(new DeviceSleepingStatusChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            // Its status reports, one change each: stage 1 with the DPI button, charging by wire, then
            // the mouse gone to sleep.
            Input(mouse.DeviceID, "00ff03010001000020");
            Assert.Equal(2, program.NextEvent<DeviceMouseDPILevelChangedCommand>(e => e.DeviceId == mouse.DeviceID).DPILevel);
            Input(mouse.DeviceID, "00ff03010101000000");
            Assert.Equal(ChargingStatus.WireCharging, program.NextEvent<DeviceChargingStatusChangedCommand>(e => e.DeviceId == mouse.DeviceID).ChargingStatus);
            // With the DPI function on the back button, its bit in the status report (0x10) steps the level.
            ApplyOwnPreset(mouse, m => m.Assignments.Insert(0, new KeyAssignment { Key = KeyCode.MouseButtonBack, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.DPI, Path = "" }));
            var level = 3 % mouse.GetSafePreset().Mouse.DPIs.Count;
            Input(mouse.DeviceID, "00ff03020101000010");
            program.NextEvent<DeviceMouseDPILevelChangedCommand>(e => e.DeviceId == mouse.DeviceID && e.DPILevel == level);
            Input(mouse.DeviceID, "00ff03010100000000");
            Assert.True(program.NextEvent<DeviceSleepingStatusChangedCommand>(e => e.DeviceId == mouse.DeviceID && e.Sleeping).Sleeping);
        }

        /// <summary>A Pulsefire Dart dongle (firmware 0x1008, as bundled; its mouse 1230), connected.</summary>
        [Fact]
        public void ADartTakesItsPollingRateAndThresholdAndStepsItsDPIOnItsToggleButtonAlone()
        {
            var mark = Mark();
            var mouse = Plug(@"\\?\hid#vid_03f0&pid_068e&mi_02&rev_1008#7&e4&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 65 65 0 0046=004600000101 "
                + "0057=005712010000000403020100 005000=00500000000000000000000302010000 0051=0051000000460100 "
                + string.Join(" ", new[] { "00d0", "00d1", "00d2", "00d3", "00d4", "00d5", "00d6", "00de" }.Select(c => c + "=" + c)));
            Wait(() => Written(mouse, "00d1", mark).Length > 0);
            var preset = mouse.GetSafePreset().Mouse;
            // 8, 4, 2, 1 ms are the mouse's rates 0 to 3.
            var rate = WrittenBy(mouse, "00d0", () => Run(mouse, SelviTecDeviceCommandType.ApplyPollingRate)).Last();
            Assert.Equal("01" + Array.IndexOf(new[] { 8, 4, 2, 1 }, (int)preset.PollingRate).ToString("x2"), rate.Substring(8, 4));
            Assert.Equal("010f", WrittenBy(mouse, "00d1", () => Run(mouse, SelviTecDeviceCommandType.ApplyLowBatteryThreshold_Args, 15)).Last().Substring(8, 4));

            // Its status reports the stage before the step. With the left button also down, the
            // DPI button steps nothing.
            program.Send(new DeviceMouseDPILevelChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            int count = preset.DPIs.Count, skipped = (preset.DPIStage + 1) % count, taken = (preset.DPIStage + 2) % count;
            Input(mouse.DeviceID, "00ff03" + ((skipped + count - 1) % count).ToString("x2") + "0101000021");
            Input(mouse.DeviceID, "00ff03" + ((taken + count - 1) % count).ToString("x2") + "0101000020");
            Assert.Equal(taken, program.NextEvent<DeviceMouseDPILevelChangedCommand>(e => e.DeviceId == mouse.DeviceID).DPILevel);

            // The UI's DPI flash shows its colour on the mouse (over no other effect).
            Run(mouse, SelviTecDeviceCommandType.ClearEngineEffects);
            var color = new MemoryStream();
            new Color { R = 1, G = 2, B = 3 }.Serialize(new BinaryWriter(color));
            WrittenBy(mouse, "00d2000008010203", () => Run(mouse, SelviTecDeviceCommandType.TriggerDPILevel_Args, color.ToArray()));

            // A preset without mouse effects syncs the built-in effect off: type 0x40.
            ApplyOwnPreset(mouse, m => { m.Effects.Clear(); m.UseBaseEffects = false; });
            WrittenBy(mouse, "00d22040", () => Run(mouse, SelviTecDeviceCommandType.SyncPreset_Args, 0));
        }

        /// <summary>
        /// A Pulsefire Core (firmware 0x0462, as bundled): its notification endpoint acks every
        /// report; the device information is answered with the skin in the first data byte.
        /// </summary>
        [Fact]
        public void ACoreReadsItsSkinSyncsIntoTheNextOnboardProfileAndTakesOnlyItsDPIReports()
        {
            var notification = @"\\?\hid#vid_03f0&pid_0d8f&mi_02&rev_0462#7&e6&0&0001#{4d1e55b2-f16f-11cf-88cb-001111000030}";
            var mouse = Plug(@"\\?\hid#vid_03f0&pid_0d8f&mi_01&col05&rev_0462#7&e5&0&0004#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 65 65 65 07810002=078100020001000101",
                notification + " ff01 1 65 0 0 07=000000");
            Wait(() => mouse.ColorSkin == Common.Devices.ColorSkins.WhiteWhite);

            program.Send(new DeviceSyncProcessUpdatedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            // Preset 1 goes to onboard profile 2, its lighting frames with it.
            Assert.StartsWith("07010200", WrittenBy(mouse, "070102", () => Run(mouse, SelviTecDeviceCommandType.SyncPreset_Args, 1))[0]);
            program.NextEvent<DeviceSyncProcessUpdatedCommand>(e => e.DeviceId == mouse.DeviceID && e.Progress == 10000);
            Assert.NotEmpty(Written(mouse, "07040201", commandMark));

            // A DPI report whose kind is neither 1 nor 2 carries no level.
            program.Send(new DeviceMouseDPILevelChangedCommand(mouse.DeviceID) { Mode = EventCommandMode.Subscribe });
            Input(notification, "0007410403010000");
            Input(notification, "0007410401020000");
            Assert.Equal(2, program.NextEvent<DeviceMouseDPILevelChangedCommand>(e => e.DeviceId == mouse.DeviceID).DPILevel);
        }
    }
}
