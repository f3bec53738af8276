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
    /// Keyboard and lighting jobs, sent as the UI app sends them to an Alloy FPS on the HID
    /// stand-in, and read back from the reports the keyboard is sent and the events it raises.
    /// </summary>
    [Collection("program")]
    public class KeyboardJobTests : IDisposable
    {
        static readonly string[] Fps =
        {
            @"\\?\hid#vid_0951&pid_16dc&mi_02&col05&rev_0900#8&a1&0&0004#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 1 0 0 264",
            @"\\?\hid#vid_0951&pid_16dc&mi_02&col07&rev_0900#8&a1&0&0006#{4d1e55b2-f16f-11cf-88cb-001111000030} ff00 2 65 0 0 00=090000 07=090000",
        };

        static readonly string Main = PathOf(Fps[0]);

        readonly ProgramFixture program;

        /// <summary>The keyboard is plugged for each test and unplugged after it: a plugged keyboard streams its lighting to the log.</summary>
        public KeyboardJobTests(ProgramFixture program)
        {
            this.program = program;
            var mark = Mark(program);
            Plug(program, Fps);
            WaitReport(program, Main, "0004", null, mark);
        }

        public void Dispose()
        {
            Unplug(program, Fps);
            for (int i = 0; i < 50 && SelviTecCenter.Center.FindDevice(Main) != null; i++) Thread.Sleep(100);
        }

        /// <summary>A preset added as the UI adds it, with one keyboard effect: Escape selected, in the given colour.</summary>
        Guid AddPreset(Func<KeyMap[], KeyboardEffect> effect, Color escape, Action<KeyboardPreset> setup = null)
        {
            var preset = new Preset { Name = "Keyboard job" };
            var item = effect(SelviTecCenter.Center.FindDevice(Main).Keys.ToArray());
            item.AllowSelection = true;
            foreach (var lighting in item.SelectedLightings)
            {
                lighting.On = lighting.Key == KeyCode.Escape;
                lighting.Color = escape;
            }
            preset.Keyboard.Effects.Clear();
            preset.Keyboard.Effects.Add(item);
            setup?.Invoke(preset.Keyboard);
            program.Send(new PresetCommand { CommandType = PresetCommandType.Add, PresetId = preset.ID, Payload = preset.ToBuffer() });
            return preset.ID;
        }

        /// <summary>Sends the command and gives back where the reports it causes start in the log.</summary>
        long Run<T>(SelviTecDeviceCommandType target, T arg)
        {
            var mark = Mark(program);
            program.Send(new SelviTecDeviceCommand<T> { Target = target, DeviceId = Main, Arg1 = arg });
            return mark;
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
            var macro = new Macro { Name = "A" };
            macro.Items.Add(new MacroItem { Action = DataActionType.KeyDown, Key = KeyCode.A, Time = 50 });
            macro.Items.Add(new MacroItem { Action = DataActionType.KeyUp, Key = KeyCode.A, Time = 50 });
            var preset = AddPreset(keys => new KeyboardSolidEffect(keys), Color.FromRGB(0, 0xff, 0), k =>
            {
                k.Macros.Add(macro);
                k.Assignments.Add(new KeyAssignment { Key = KeyCode.Escape, AssignmentType = AssignmentType.MouseFunction, MouseFunction = MouseFunctionType.Left, Path = "" });
                k.Assignments.Add(new KeyAssignment { Key = KeyCode.F1, AssignmentType = AssignmentType.Macro, MacroID = macro.ID, Path = "" });
            });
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
}
