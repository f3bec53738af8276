using System;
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
using ValriRex.Effects.Keyboard;
using ValriRex.Model;
using ValriRex.Model.Keyboard;
using Xunit;
using static ValriRex.Tests.HidDeviceTests;

namespace ValriRex.Tests
{
    /// <summary>
    /// A keyboard on the HID stand-in, plugged for each test and unplugged after it (a plugged
    /// keyboard streams its lighting to the log), and the jobs sent to it as the UI app sends them.
    /// </summary>
    public abstract class KeyboardJobBase : IDisposable
    {
        protected readonly ProgramFixture program;
        readonly string[] lines;
        protected readonly string Main;

        protected KeyboardJobBase(ProgramFixture program, string[] lines, string setUp)
        {
            this.program = program;
            this.lines = lines;
            Main = PathOf(lines[0]);
            var mark = Mark(program);
            Plug(program, lines);
            WaitReport(program, Main, setUp, null, mark);
        }

        public void Dispose()
        {
            Unplug(program, lines);
            for (int i = 0; i < 50 && SelviTecCenter.Center.FindDevice(Main) != null; i++) Thread.Sleep(100);
        }

        /// <summary>The effect with only Escape selected, in the given colour.</summary>
        protected KeyboardEffect OnlyEscape(Func<KeyMap[], KeyboardEffect> effect, Color escape)
        {
            var item = effect(SelviTecCenter.Center.FindDevice(Main).Keys.ToArray());
            item.AllowSelection = true;
            foreach (var lighting in item.SelectedLightings)
            {
                lighting.On = lighting.Key == KeyCode.Escape;
                lighting.Color = escape;
            }
            return item;
        }

        /// <summary>A preset added as the UI adds it, with one keyboard effect: Escape selected, in the given colour.</summary>
        protected Guid AddPreset(Func<KeyMap[], KeyboardEffect> effect, Color escape, Action<KeyboardPreset> setup = null)
        {
            var preset = new Preset { Name = "Keyboard job" };
            preset.Keyboard.Effects.Clear();
            preset.Keyboard.Effects.Add(OnlyEscape(effect, escape));
            setup?.Invoke(preset.Keyboard);
            program.Send(new PresetCommand { CommandType = PresetCommandType.Add, PresetId = preset.ID, Payload = preset.ToBuffer() });
            return preset.ID;
        }

        /// <summary>Sends the command and gives back where the reports it causes start in the log.</summary>
        protected long Run<T>(SelviTecDeviceCommandType target, T arg)
        {
            var mark = Mark(program);
            program.Send(new SelviTecDeviceCommand<T> { Target = target, DeviceId = Main, Arg1 = arg });
            return mark;
        }

        /// <summary>Escape, F1 (0,1) and a two-step macro on F1: the assignments the key-table jobs write.</summary>
        protected static void EscapeClicksF1PlaysAMacro(KeyboardPreset k)
        {
            var macro = new Macro { Name = "A" };
            macro.Items.Add(new MacroItem { Action = DataActionType.KeyDown, Key = KeyCode.A, Time = 50 });
            macro.Items.Add(new MacroItem { Action = DataActionType.KeyUp, Key = KeyCode.A, Time = 50 });
            k.Macros.Add(macro);
            k.Assignments.Add(new KeyAssignment { Key = KeyCode.Escape, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.Left, Path = "" });
            k.Assignments.Add(new KeyAssignment { Key = KeyCode.F1, AssignmentType = AssignmentType.Macro, MacroID = macro.ID, Path = "" });
        }
    }

    /// <summary>
    /// Keyboard and lighting jobs on an Alloy FPS, read back from the reports the keyboard is sent
    /// and the events it raises.
    /// </summary>
    [Collection("program")]
    public class KeyboardJobTests : KeyboardJobBase
    {
        static readonly string[] Fps =
        {
            @"\\?\hid#vid_0951&pid_16dc&mi_02&col05&rev_0900#8&a1&0&0004#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 0 0 264",
            @"\\?\hid#vid_0951&pid_16dc&mi_02&col07&rev_0900#8&a1&0&0006#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 2 65 0 0 00=090000 07=090000",
        };

        public KeyboardJobTests(ProgramFixture program) : base(program, Fps, "0004")
        {
        }

        void Press(string report) => File.AppendAllText(program.DeviceFile, "> " + PathOf(Fps[1]) + " " + report + "\n");

        /// <summary>A key's byte in a colour-plane report: the planes start at byte 8, Escape's LED is 0.</summary>
        static string Escape(string report) => report.Substring(16, 2);

        [Fact]
        public void ASolidEffectLightsItsKeysInTheColourPlanes()
        {
            var mark = Run(SelviTecDeviceCommandType.ApplyPresetAndEffects_Args, AddPreset(keys => new KeyboardSolidEffect(keys), Color.FromRGB(0xff, 0, 0x40)));

            WaitReport(program, Main, "001601", r => Escape(r) == "ff", mark);
            mark = Mark(program);
            WaitReport(program, Main, "001603", r => Escape(r) == "40", mark);
            Assert.Equal("00", Escape(Reports(program, Main, "001602", mark).Last()));
        }

        [Fact]
        public void AKeyReportTriggersTheReactiveEffectAtThatKey()
        {
            var mark = Run(SelviTecDeviceCommandType.ApplyPresetAndEffects_Args, AddPreset(keys => new KeyboardFadeEffect(keys), Color.FromRGB(0, 0, 0xff)));
            program.Send(new DeviceKeyReceivedCommand { Mode = EventCommandMode.Subscribe, DeviceId = Main });
            WaitReport(program, Main, "001603", r => Escape(r) == "00", mark);

            mark = Mark(program);
            Press("09f601000001");
            Assert.Equal(KeyCode.Escape, program.NextEvent<DeviceKeyReceivedCommand>().keyCode);
            WaitReport(program, Main, "001603", r => Escape(r) != "00", mark);
        }

        [Fact]
        public void BrightnessGoesToTheDeviceAndItsOwnLevelComesBack()
        {
            WaitReport(program, Main, "0004", r => r.Substring(8, 2) == "1e", Run(SelviTecDeviceCommandType.ChangeBrightness_Args, 30));

            program.Send(new DeviceBrightnessLevelChangedCommand { Mode = EventCommandMode.Subscribe, DeviceId = Main });
            Press("0904040404280000");
            Assert.Equal(40, program.NextEvent<DeviceBrightnessLevelChangedCommand>().LightLevel);
            Assert.Equal(40, Settings.Instance.KeyboardBrightness);
        }

        [Fact]
        public void GameModeAndLocksReachTheProfileAndTheDeviceToggleComesBack()
        {
            var preset = AddPreset(keys => new KeyboardSolidEffect(keys), Color.FromRGB(0, 0xff, 0), k => { k.GameMode = true; k.DisableAltF4 = true; });
            var mark = Run(SelviTecDeviceCommandType.ApplyPreset_Args, preset);
            // The profile image at byte 8: game mode, Alt+Tab, Alt+F4, Shift+Tab, Ctrl+Esc.
            WaitReport(program, Main, "0002", r => r.Substring(16, 10) == "0100010000", mark);

            program.Send(new DeviceGameModeChangedCommand { Mode = EventCommandMode.Subscribe, DeviceId = Main });
            Press("0904040402000600");
            Assert.False(program.NextEvent<DeviceGameModeChangedCommand>().GameMode);
        }

        [Fact]
        public void KeyAssignmentsWriteTheKeyTableAndOneMacro()
        {
            var preset = AddPreset(keys => new KeyboardSolidEffect(keys), Color.FromRGB(0, 0xff, 0), EscapeClicksF1PlaysAMacro);
            Run(SelviTecDeviceCommandType.ApplyPreset_Args, preset);

            var mark = Run(SelviTecDeviceCommandType.ApplyKeyAssignments_Args, preset);
            // The normal table (byte 3 = 1), index X + Y*10: Escape (0,0) clicks the left button.
            WaitReport(program, Main, "00030301", r => r.Substring(16, 2) == "ce", mark);
            // F1 (0,1) is key 10 and plays macro 0.
            WaitReport(program, Main, "0005030a0100", null, mark);
        }

        [Fact]
        public void SyncPresetUploadsTheFramesAndSwitchingProfilesIsReported()
        {
            program.Send(new DeviceSyncProcessUpdatedCommand { Mode = EventCommandMode.Subscribe, DeviceId = Main });
            var mark = Run(SelviTecDeviceCommandType.SyncPreset_Args, 1);
            program.NextEvent<DeviceSyncProcessUpdatedCommand>(e => e.Progress == 10000);
            // Frame planes go to report 7, in groups of 7 frames.
            Assert.NotEmpty(Reports(program, Main, "071801", mark));

            program.Send(new DeviceOnboardProfileChangedCommand { Mode = EventCommandMode.Subscribe, DeviceId = Main });
            Run(SelviTecDeviceCommandType.SwitchToOnboardProfile_Args, 1);
            Assert.Equal(1, program.NextEvent<DeviceOnboardProfileChangedCommand>().ProfileId);
        }
    }

    /// <summary>
    /// The same jobs on an Alloy Origins, whose commands wait for an ack (05 AC AC AC from the
    /// notification endpoint) and then read it back by GetFeature: byte 2 the command, byte 4 = 1.
    /// The main line answers each command code the jobs send with that ack.
    /// </summary>
    [Collection("program")]
    public class OriginsJobTests : KeyboardJobBase
    {
        static readonly string[] Origins =
        {
            @"\\?\hid#vid_0951&pid_16e5&mi_03&rev_0900#9&a1&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 0 0 65"
                + string.Concat("05 e0 f2 67 02 18 19 55 51 37 35 31 63 33 f0".Split(' ').Select(c => $" 0004{c}=0004{c}0001")),
            @"\\?\hid#vid_0951&pid_16e5&mi_01&col05&rev_0900#9&a1&0&0004#{4d1e55b2-f16f-11cf-88cb-001111000030} ff13 1 65 0 0 00=05acacac",
        };

        public OriginsJobTests(ProgramFixture program) : base(program, Origins, "0004f2")
        {
        }

        /// <summary>Escape's colour in a lighting report: 16 LEDs of 81 R G B from byte 1, Escape's LED is 0.</summary>
        static string Escape(string report) => report.Substring(4, 6);

        [Fact]
        public void BreathingDimsItsKeysAndAPreviewTakesOverTheClearedEngine()
        {
            var mark = Run(SelviTecDeviceCommandType.ApplyPresetAndEffects_Args, AddPreset(keys => new KeyboardBreathingEffect(keys), Color.FromRGB(0xff, 0, 0x40)));
            // Breathing scales ff 00 40 down, so a dimmed Escape keeps its red to blue ratio.
            Func<string, int, int> at = (r, i) => Convert.ToInt32(r.Substring(i, 2), 16);
            WaitReport(program, Main, "0081", r => at(r, 4) > 0 && at(r, 4) < 0xf0 && at(r, 6) == 0 && Math.Abs(at(r, 4) - 4 * at(r, 8)) <= 4, mark);

            program.Send(new SelviTecDeviceCommand { Target = SelviTecDeviceCommandType.ClearEngineEffects, DeviceId = Main });
            var preview = new MemoryStream();
            OnlyEscape(keys => new KeyboardSolidEffect(keys), Color.FromRGB(0x11, 0x22, 0x33)).Serialize(new BinaryWriter(preview));
            WaitReport(program, Main, "0081", r => Escape(r) == "112233", Run(SelviTecDeviceCommandType.AddPreviewEffect_Args, preview.ToArray()));
        }

        [Fact]
        public void BrightnessGoesOutInTheProfileRecord()
        {
            // The profile record follows its 04 67 header: brightness at byte 13, 50 % of 255 truncated.
            WaitReport(program, Main, "00000000", r => r.Substring(26, 2) == "7f", Run(SelviTecDeviceCommandType.ChangeBrightness_Args, 50));
        }

        [Fact]
        public void GameModeAndLocksReachTheProfileRecord()
        {
            var preset = AddPreset(keys => new KeyboardSolidEffect(keys), Color.FromRGB(0, 0xff, 0), k => { k.GameMode = true; k.DisableAltF4 = true; });
            Run(SelviTecDeviceCommandType.ApplyPreset_Args, preset);
            program.Send(new DeviceGameModeChangedCommand { Mode = EventCommandMode.Subscribe, DeviceId = Main });

            var mark = Mark(program);
            program.Send(new SelviTecDeviceCommand { Target = SelviTecDeviceCommandType.ApplyGameMode, DeviceId = Main });
            Assert.True(program.NextEvent<DeviceGameModeChangedCommand>(e => e.DeviceId == Main).GameMode);
            // The record: game mode at byte 5, Alt+F4 locked (bit 2) at byte 9.
            WaitReport(program, Main, "000000000001", r => r.Substring(18, 2) == "02", mark);
        }

        [Fact]
        public void KeyAssignmentsWriteTheKeyTableAndOneMacro()
        {
            var preset = AddPreset(keys => new KeyboardSolidEffect(keys), Color.FromRGB(0, 0xff, 0), EscapeClicksF1PlaysAMacro);
            Run(SelviTecDeviceCommandType.ApplyPreset_Args, preset);

            var mark = Run(SelviTecDeviceCommandType.ApplyKeyAssignments_Args, preset);
            // Four bytes a key at index X + Y*10: Escape (0,0) clicks the left button, F1 (0,1) plays macro 0.
            WaitReport(program, Main, "0001010100", r => r.Substring(82, 8) == "06000000", mark);
            // The macro block starts with its offset table: macro 0 at byte 400.
            WaitReport(program, Main, "0090010000", null, mark);
        }

        [Fact]
        public void SyncPresetUploadsTheProfileKeysAndFrames()
        {
            program.Send(new DeviceSyncProcessUpdatedCommand { Mode = EventCommandMode.Subscribe, DeviceId = Main });
            var mark = Run(SelviTecDeviceCommandType.SyncPreset_Args, 1);
            program.NextEvent<DeviceSyncProcessUpdatedCommand>(e => e.DeviceId == Main && e.Progress == 10000);
            // Slot 1: the record (04 37), the key table (04 31), the frames (04 63, then LEDs marked 80).
            foreach (var header in new[] { "000437", "000431", "000463", "0080" })
                Assert.NotEmpty(Reports(program, Main, header, mark));
        }
    }

    /// <summary>Keyboard records: effects in a preset the UI adds, and the Origins 60's profile record.</summary>
    [Collection("program")]
    public class KeyboardRecordTests
    {
        readonly ProgramFixture program;

        public KeyboardRecordTests(ProgramFixture program) => this.program = program;

        [Fact]
        public void ARoyalEffectLoadsBackAsRoyalAndTheEffectAfterItStaysInPlace()
        {
            var preset = new Preset { Name = "Royal" };
            preset.Keyboard.Effects.Clear();
            preset.Keyboard.Effects.Add(new KeyboardRoyalEffect((KeyMap[])null) { Speed = 1234 });
            preset.Keyboard.Effects.Add(new KeyboardSolidEffect((KeyMap[])null));
            program.Send(new PresetCommand { CommandType = PresetCommandType.Add, PresetId = preset.ID, Payload = preset.ToBuffer() });

            var effects = Preset.FindPresetByID(preset.ID).Keyboard.Effects;
            Assert.Equal(1234, Assert.IsType<KeyboardRoyalEffect>(effects[0]).Speed);
            Assert.IsType<KeyboardSolidEffect>(effects[1]);
        }

        [Fact]
        public void TheOrigins60ProfileRecordKeepsItsFunctionLock()
        {
            var profile = new ValriRex.Devices.Keyboard.Origins60.ProfileAlloyOrigins60 { FunctionLockSwitch = false, FunctionLockKey = 5, FunctionLockColor = Color.FromRGB(1, 2, 3) };
            var back = new ValriRex.Devices.Keyboard.Origins60.ProfileAlloyOrigins60();
            back.LoadBuffer(profile.ToBytes());
            Assert.False(back.FunctionLockSwitch);
            Assert.Equal(5, back.FunctionLockKey);
            Assert.Equal(3, back.FunctionLockColor.B);
        }
    }

    /// <summary>
    /// The Alloy MK-W100's six effects, which the program saves to Settings/mkw100.db when the UI
    /// app closes its channel and loads back on first use after a restart (in the program's folder).
    /// </summary>
    [Collection("program")]
    public class MKW100PresetTests
    {
        readonly ProgramFixture program;

        public MKW100PresetTests(ProgramFixture program) => this.program = program;

        [Fact]
        public void TheSixEffectsSavedLoadBackAfterARestart()
        {
            Assert.True(program.Reply<bool>(new AppCommand { CommandType = AppCommandType.CheckConnection }));
            var breathing = MKW100Preset.Instance.Effects[3];
            breathing.Speed = breathing.Speed == 12000 ? 12500 : 12000;
            MKW100Preset.Instance.Save();

            var restarted = new MKW100Preset();
            typeof(MKW100Preset).GetMethod("Load", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(restarted, null);
            Assert.Equal(6, restarted.Effects.Count);
            Assert.Equal(breathing.Speed, restarted.Effects[3].Speed);
        }
    }
}
