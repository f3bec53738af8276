using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ValriRex.Common;
using ValriRex.Common.Commands;
using ValriRex.Common.Commands.Devices;
using ValriRex.Common.Commands.Devices.Events;
using ValriRex.Common.Commands.Presets;
using ValriRex.Common.Communication;
using ValriRex.Devices;
using ValriRex.Model;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// The jobs that run from the program's start, sent over its channels as the UI app sends them.
    /// </summary>
    [Collection("program")]
    public class ProgramStartTests
    {
        readonly ProgramFixture program;

        public ProgramStartTests(ProgramFixture program) => this.program = program;

        [Fact]
        public void LinkCheckAndMachineInfoAnswer()
        {
            Assert.True(program.Reply<bool>(new AppCommand { CommandType = AppCommandType.CheckConnection }));
            // The machine's facts that wmic answers from (ProgramFixture): two 8 GB modules and an empty slot, one display adapter.
            var info = program.Reply<List<KeyValue>>(new AppCommand { CommandType = AppCommandType.GetMachineInfo }).ToDictionary(kv => (string)kv.Key, kv => (string)kv.Value);
            Assert.Equal("Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz", info["cpu"]);
            Assert.Equal("BFEBFBFF000906EA-180912345678", info["id"]);
            Assert.Equal("Kingston: KF3200C16D4/8GX, Kingston: KF3200C16D4/8GX", info["dramModel"]);
            Assert.Equal("16", info["memorySize(GB)"]);
            Assert.Equal("Advanced Micro Devices, Inc. [AMD/ATI] Ellesmere [Radeon RX 470/480/570/570X/580/580X/590]", info["gpuName"]);
            Assert.Equal("8", info["gpuMemorySize"]);
            Assert.Equal("Debian GNU/Linux 12 (bookworm), 6.1.0-18-amd64", info["osBuild"]);
            Assert.Equal("ASUSTeK COMPUTER INC., System Product Name", info["systemModel"]);
        }

        static Settings NewSettings() => (Settings)Activator.CreateInstance(typeof(Settings), true);

        [Fact]
        public void SyncedSettingsAreSavedAndLoadBack()
        {
            var loaded = program.Reply<byte[]>(new SettingsCommand { CommandType = SettingsCommand.SettingsCommandType.Load });
            var changed = NewSettings();
            changed.LoadBuffer(loaded);
            changed.KeyboardBrightness = changed.KeyboardBrightness == 37 ? 38 : 37;

            program.Send(new SettingsCommand { CommandType = SettingsCommand.SettingsCommandType.Sync, Payload = changed.ToBuffer() });

            var restarted = NewSettings();
            typeof(Settings).GetMethod("Load", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(restarted, null);
            Assert.Equal(changed.KeyboardBrightness, restarted.KeyboardBrightness);

            // A file from a version before the last field (its final byte) still loads its values.
            var buffer = changed.ToBuffer();
            var older = NewSettings();
            older.LoadBuffer(buffer.Take(buffer.Length - 1).ToArray());
            Assert.Equal(changed.KeyboardBrightness, older.KeyboardBrightness);
        }

        [Fact]
        public void PresetsAreListedAddedUpdatedMadeCurrentAndRemoved()
        {
            var all = program.Reply<string[]>(new LoadAllPresetsCommand());
            Assert.Equal(Preset.Presets.Count + 1, all.Length);
            Assert.Equal(Preset.BasePreset.ToBuffer().ToBase64(), all[0]);

            var preset = new Preset { Name = "Added" };
            var file = Path.Combine(program.LocalFolder, "Presets", preset.ID + ".hxp");
            program.Send(new PresetCommand { CommandType = PresetCommandType.Add, PresetId = preset.ID, Payload = preset.ToBuffer() });
            Assert.True(File.Exists(file));

            preset.Name = "Renamed";
            program.Send(new PresetCommand { CommandType = PresetCommandType.Update, PayloadType = PresetPayloadType.FullPreset, PresetId = preset.ID, Payload = preset.ToBuffer() });
            Assert.Equal("Renamed", Preset.FindPresetByID(preset.ID).Name);

            program.Send(new PresetCommand { CommandType = PresetCommandType.SetCurrentPreset, PresetId = preset.ID });
            Assert.Equal(preset.ID, Preset.CurrentPreset.ID);

            program.Send(new PresetCommand { CommandType = PresetCommandType.SetCurrentPreset, PresetId = Preset.BasePreset.ID });
            program.Send(new PresetCommand { CommandType = PresetCommandType.Remove, PresetId = preset.ID });
            Assert.False(File.Exists(file));
            Assert.Null(Preset.FindPresetByID(preset.ID));
        }

        [Fact]
        public void VirtualDevicesArriveAsDeviceAddedAndAreReplayed()
        {
            program.Send(new DeviceAddedCommand { Mode = EventCommandMode.Subscribe });
            var models = new[] { SelviTecDeviceModel.KeyboardAlloyElite, SelviTecDeviceModel.MousePulsefireHaste, SelviTecDeviceModel.Headset_CloudAlphaS };
            foreach (var model in models)
            {
                program.Send(new SelviTecCenterCommand<SelviTecDeviceModel> { CommandType = SelviTecCenterCommandType.AddVirtualDevice_Args, Arg1 = model });
                program.NextEvent<DeviceAddedCommand>(added => SelviTecCenter.Center.FindDevice(added.DeviceId)?.Model == model);
            }

            program.Send(new SelviTecCenterCommand { CommandType = SelviTecCenterCommandType.LoadAllDevices });
            var replayed = new HashSet<SelviTecDeviceModel>();
            while (!models.All(replayed.Contains))
                replayed.Add(SelviTecCenter.Center.FindDevice(program.NextEvent<DeviceAddedCommand>().DeviceId).Model);
        }

        [Fact]
        public void ClosingTheCommandChannelSavesTheSettings()
        {
            var file = Path.Combine(program.LocalFolder, "Settings", "setting.db");
            File.Delete(file);

            program.Commands.Dispose();
            for (int i = 0; i < 50 && !File.Exists(file); i++)
                System.Threading.Thread.Sleep(100);
            Assert.True(File.Exists(file));

            var reopened = Task.Run(() => ConnectionProvider.CurrentConnection.Open());
            program.AcceptChannels(1);
            Assert.True(reopened.Result);
        }
    }
}
