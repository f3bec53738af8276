using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MediaFoundation;
using Newtonsoft.Json.Linq;
using ValriRex.Common;
using ValriRex.Common.Commands;
using ValriRex.Common.Commands.Devices;
using ValriRex.Common.Commands.Devices.Events;
using ValriRex.Common.Commands.Presets;
using ValriRex.Devices;
using ValriRex.Effects.Composite;
using ValriRex.Effects.DRAM;
using ValriRex.Model;
using ValriRex.Model.Composite;
using ValriRex.Model.Dram;
using Xunit;
using static ValriRex.Devices.UVC.DirectShow.Win32API;
using static ValriRex.Devices.UVC.WebcamModel;
using static ValriRex.Model.CaptureAdvanceModel;

namespace ValriRex.Tests
{
    /// <summary>
    /// The webcam, monitor, DRAM and composite-lighting jobs, sent over the program's channels as
    /// the UI app sends them. The webcam (a Vision S) and the monitor (an HX Armada on Xvfb's
    /// screen) are the ones the stand-ins simulate by default; the program's watchers find them.
    /// </summary>
    [Collection("program")]
    public class WebcamMonitorDramTests
    {
        static Task dataChannel;
        readonly ProgramFixture program;

        public WebcamMonitorDramTests(ProgramFixture program) => this.program = program;

        static void Until(Func<bool> condition, string what)
        {
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition(), what);
        }

        static UVCDeviceBase Webcam()
        {
            Until(() => SelviTecCenter.Center.Devices.OfType<UVCDeviceBase>().Any(), "no webcam");
            return SelviTecCenter.Center.Devices.OfType<UVCDeviceBase>().First();
        }

        static SelviTecDeviceCommand Camera<T1, T2>(SelviTecDeviceCommandType target, T1 arg1, T2 arg2, string deviceId = null)
            => new SelviTecDeviceCommand<T1, T2> { Target = target, DeviceId = deviceId ?? Webcam().DeviceID, Arg1 = arg1, Arg2 = arg2 };

        /// <summary>The first command that needs the capture SDK makes the program open the data channel.</summary>
        void SendOpeningDataChannel(object command)
        {
            lock (typeof(WebcamMonitorDramTests))
                dataChannel = dataChannel ?? Task.Run(() => program.AcceptChannels(1));
            program.Send(command);
            Assert.True(dataChannel.Wait(10000), "no data channel");
        }

        /// <summary>A control's value and auto flag as the camera answers them.</summary>
        static Tuple<int, bool> Read(string getter, object property)
        {
            var args = new object[] { property, 0, false };
            Assert.True((bool)typeof(UVCDeviceBase).GetMethod(getter, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Webcam(), args));
            return Tuple.Create((int)args[1], (bool)args[2]);
        }

        static T Config<T>(string name) => (T)typeof(UVCDeviceBase).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Webcam());

        [Fact]
        public void WebcamSettingsReachTheCamera()
        {
            program.Send(Camera(SelviTecDeviceCommandType.CameraValSetting, CameraControlProperty.Zoom, 150));
            program.Send(new SelviTecDeviceCommand<CameraControlProperty, int, CameraControlFlags> { Target = SelviTecDeviceCommandType.CameraAutoSetting, DeviceId = Webcam().DeviceID, Arg1 = CameraControlProperty.Focus, Arg3 = CameraControlFlags.Auto });
            program.Send(Camera(SelviTecDeviceCommandType.VideoValSetting, VideoProcAmpProperty.Brightness, 100));
            program.Send(new SelviTecDeviceCommand<VideoProcAmpProperty, int, VideoProcAmpFlags> { Target = SelviTecDeviceCommandType.VideoAutoSetting, DeviceId = Webcam().DeviceID, Arg1 = VideoProcAmpProperty.WhiteBalance, Arg3 = VideoProcAmpFlags.Manual });
            program.Send(Camera(SelviTecDeviceCommandType.CameraCommon, ValriRex.Devices.UVC.Common.AdjustmentCheck, 1));
            SendOpeningDataChannel(Camera(SelviTecDeviceCommandType.CaptureAdvanceSetting, CommandType.AutoFraming, true));
            program.Send(Camera(SelviTecDeviceCommandType.CaptureAdvanceSetting, CommandType.HDR, true));
            // A camera setting for a device that is no webcam is refused.
            program.Send(Camera(SelviTecDeviceCommandType.CameraValSetting, CameraControlProperty.Zoom, 333, SelviTecCenter.Center.CompositeDevice.DeviceID));

            Assert.Equal(Tuple.Create(150, false), Read("GetCameraCurrenValue", CameraControlProperty.Zoom));
            Assert.True(Read("GetCameraCurrenValue", CameraControlProperty.Focus).Item2);
            Assert.Equal(Tuple.Create(100, false), Read("GetVideoCurrenValue", VideoProcAmpProperty.Brightness));
            Assert.False(Read("GetVideoCurrenValue", VideoProcAmpProperty.WhiteBalance).Item2);
            Assert.True(Config<WebcamConfig>("WebcamConfig").IsAdjustmentCheck);
            var advanced = Config<CaptureAdvancedConfig>("CaptureAdvancedConfig");
            Assert.True(advanced.HDR && advanced.WELDEVIKConfig.AutoFrame);
        }

        [Fact]
        public void WebcamPreviewFramesReachTheDataChannel()
        {
            var format = new VideoFormat(320, 240, 10, MFMediaType.MJPG);
            SendOpeningDataChannel(Camera(SelviTecDeviceCommandType.CaptureAdvanceSetting, CommandType.Resolution, format));
            Assert.True(program.Data.TryTake(out var frame, 10000), "no frame");
            Assert.Equal(320 * 240 * 2, ((byte[])frame["Content"]).Length);

            // Switching HDR stops the capture.
            program.Send(Camera(SelviTecDeviceCommandType.CaptureAdvanceSetting, CommandType.HDR, false));
            Thread.Sleep(300);
            while (program.Data.TryTake(out _)) { }
            Assert.False(program.Data.TryTake(out _, 500));
        }

        [Fact]
        public void MonitorIsAnnouncedAndItsOsdChanges()
        {
            var osdOpen = Path.Combine(program.LocalFolder, "osd-open");
            Environment.SetEnvironmentVariable("VALRIREX_MONITOR_OSD_FILE", osdOpen);
            program.Send(new MonitorAddedCommand { Mode = EventCommandMode.Subscribe });
            program.Send(new AllMonitorChangedCommand { Mode = EventCommandMode.Subscribe });
            program.Send(new MonitorDataRefreshCommand { Mode = EventCommandMode.Subscribe });
            program.Send(new MonitorOsdOnCommand { Mode = EventCommandMode.Subscribe });
            program.Send(new SelviTecCenterCommand { CommandType = SelviTecCenterCommandType.LoadAllDevices });
            var id = (string)JObject.Parse(program.NextEvent<MonitorAddedCommand>(m => m.PhysicalJson.Contains("HPN380C")).PhysicalJson)["DeviceID"];
            Assert.Equal(1280, (int)JArray.Parse(program.NextEvent<AllMonitorChangedCommand>().MonitorJson)[0]["Mirror"]["Width"]);

            // An OSD change for a monitor that is not there is dropped.
            program.Send(new SelviTecCenterCommand<string, string> { CommandType = SelviTecCenterCommandType.SendOsdData, Arg1 = "no monitor", Arg2 = "{\"Brightness\":{\"CurrentValue\":10,\"MaxValue\":100}}" });
            program.Send(new SelviTecCenterCommand<string, string> { CommandType = SelviTecCenterCommandType.SendOsdData, Arg1 = id, Arg2 = "{\"Brightness\":{\"CurrentValue\":40,\"MaxValue\":100}}" });
            Assert.Contains("\"Brightness\":{\"CurrentValue\":40,", program.NextEvent<MonitorDataRefreshCommand>().OsdJson);
            // A value above the monitor's maximum is refused, and the UI is told the one it holds.
            program.Send(new SelviTecCenterCommand<string, string> { CommandType = SelviTecCenterCommandType.SendOsdData, Arg1 = id, Arg2 = "{\"Brightness\":{\"CurrentValue\":150,\"MaxValue\":100}}" });
            Assert.Contains("\"Brightness\":{\"CurrentValue\":40,", program.NextEvent<MonitorDataRefreshCommand>().OsdJson);

            File.WriteAllText(osdOpen, "");
            Assert.Equal(id, program.NextEvent<MonitorOsdOnCommand>().DeviceId);
            File.Delete(osdOpen);

            // After a factory reset the settings are read from the monitor again.
            program.Send(new SelviTecCenterCommand<string, string> { CommandType = SelviTecCenterCommandType.SendResetOsdData, Arg1 = id, Arg2 = "{\"Factory\":true}" });
            Assert.Contains("\"Brightness\":{\"CurrentValue\":80,", program.NextEvent<MonitorDataRefreshCommand>().OsdJson);
        }

        [Fact]
        public void VirtualMemoryPlaysTheDramPreset()
        {
            program.Send(new SelviTecCenterCommand<byte[]> { CommandType = SelviTecCenterCommandType.AddVirtualMemory_Args, Arg1 = new byte[] { 1, 0, 1, 250, 0, 0, 0, 0 } });
            // A second memory device is refused.
            program.Send(new SelviTecCenterCommand<byte[]> { CommandType = SelviTecCenterCommandType.AddVirtualMemory_Args, Arg1 = new byte[] { 1, 1, 1, 1 } });
            var dram = SelviTecCenter.Center.Devices.OfType<SelviTecDramDevice>().Single();
            Assert.Equal(10, dram.Keys.Count);

            var preset = new DramPreset();
            preset.Effects.Clear();
            preset.Effects.Add(new DramSolidEffect((IReadOnlyList<KeyMap>)null) { Color = new ColorItem(Color.FromRGB(255, 0, 0)) });
            program.Send(new PresetCommand { CommandType = PresetCommandType.Update, PayloadType = PresetPayloadType.Memory, PresetId = dram.GetSafePreset().ID, Payload = preset.ToBuffer() });
            program.Send(new SelviTecDeviceCommand { Target = SelviTecDeviceCommandType.ApplyEffects, DeviceId = dram.DeviceID });
            Until(() => dram.Keys.All(k => k.Color.R == 255 && k.Color.G == 0 && k.Color.B == 0), "memory not red");
        }

        [Fact]
        public void CompositeLightsTheLinkedKeyboardAndMouse()
        {
            var models = new[] { SelviTecDeviceModel.KeyboardAlloyOrigins, SelviTecDeviceModel.MousePulsefireSurge };
            foreach (var model in models)
                program.Send(new SelviTecCenterCommand<SelviTecDeviceModel> { CommandType = SelviTecCenterCommandType.AddVirtualDevice_Args, Arg1 = model });
            var devices = models.Select(m => SelviTecCenter.Center.Devices.First(d => d.Model == m)).ToArray();
            var composite = program.Reply<string>(new SelviTecCompositeDeviceCommand<string, string> { CommandType = SelviTecCompositeDeviceCommandType.CreateCompositeDevice, Arg1 = devices[0].DeviceID, Arg2 = devices[1].DeviceID });
            var preset = new CompositePreset();
            preset.Effects.Add(new CompositeSolidEffect(null) { Color = new ColorItem(Color.FromRGB(0, 255, 0)) });
            program.Send(new PresetCommand { CommandType = PresetCommandType.Update, PayloadType = PresetPayloadType.Composite, PresetId = SelviTecCenter.Center.FindDevice(composite).GetSafePreset().ID, Payload = preset.ToBuffer() });

            SelviTecDeviceCommand Link(string to, SelviTecDevice device, CompositeDeviceDirection direction)
                => new SelviTecDeviceCommand<string, CompositeDeviceDirection> { Target = SelviTecDeviceCommandType.LinkDevice_Args, DeviceId = to, Arg1 = device.DeviceID, Arg2 = direction };
            // Linking to a device that is no composite does nothing.
            program.Send(Link(devices[0].DeviceID, devices[1], CompositeDeviceDirection.Right));
            Assert.False(devices[1].Linked);
            program.Send(Link(composite, devices[0], CompositeDeviceDirection.Auto));
            program.Send(Link(composite, devices[1], CompositeDeviceDirection.Right));
            Until(() => devices.All(d => d.Linked && d.Keys.All(k => k.Color.R == 0 && k.Color.G == 255 && k.Color.B == 0)), "linked devices not green");

            foreach (var device in devices)
                program.Send(new SelviTecDeviceCommand<string> { Target = SelviTecDeviceCommandType.UnlinkDevice_Args, DeviceId = composite, Arg1 = device.DeviceID });
            Assert.False(devices.Any(d => d.Linked));
            Assert.Empty(SelviTecCenter.Center.CompositeDevice.Keys);

            // Dismissed, it gives a linked device its own lighting back and leaves the list; the
            // next light sync makes a new one.
            program.Send(Link(composite, devices[0], CompositeDeviceDirection.Auto));
            program.Send(new SelviTecCompositeDeviceCommand { CommandType = SelviTecCompositeDeviceCommandType.DismissCompositeDevice });
            Assert.False(devices[0].Linked);
            Assert.Null(SelviTecCenter.Center.FindDevice(composite));
            Assert.Equal(composite, program.Reply<string>(new SelviTecCompositeDeviceCommand<string, string> { CommandType = SelviTecCompositeDeviceCommandType.CreateCompositeDevice }));
        }
    }
}
