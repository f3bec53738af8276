using AudioEndpoints;
using DTS_APO_ControllerLib;
using ValriRex.Devices.Microphone.DuoCast;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// The audio stand-ins 002 runs against: the DTS APO controller keeps modes and controls, the
    /// Realtek service keeps what is set, the endpoints keep volume and mute per device.
    /// </summary>
    public class AudioStandInTests
    {
        [Fact]
        public void DtsEndpointSwitchesModesAndReadsControlsBack()
        {
            IDTSAPOSystem system = new DTSAPOSystemClass();
            system.InitializeSystem(null);
            var endpoint = system.EnumerateDTSEndpoints().GetEndpointFromDevice("{0.0.0.00000000}.{test}");

            var modes = endpoint.GetOpModeEnumerator();
            DTSOperatingMode mode, game2 = null;
            while ((mode = modes.Next()) != null)
            {
                if (mode.Name == "Game2") game2 = mode;
            }
            endpoint.OpMode = game2;
            endpoint.OpMode.SpatialEnable = 1;
            var controls = (IDTSAPOControlEnumerator2)endpoint.OpMode[DTSAPOControlType.kDTSAPO_Cont_Public];
            controls.GetControlFromName("SFX:Eagle-GEQ Band3 Gain").Value = -450;

            var again = new DTSAPOSystemClass();
            again.InitializeSystem(null);
            var same = again.EnumerateDTSEndpoints().GetEndpointFromDevice("{0.0.0.00000000}.{test}");
            Assert.Equal("Game2", same.OpMode.Name);
            Assert.Equal(1, same.OpMode.SpatialEnable);
            var read = (IDTSAPOControlEnumerator2)same.OpMode[DTSAPOControlType.kDTSAPO_Cont_Public];
            Assert.Equal(-450, read.GetControlFromName("SFX:Eagle-GEQ Band3 Gain").Value);
            Assert.Equal(0, read.GetControlFromName("SFX:Eagle-GEQ Band0 Gain").Value);
            Assert.Null(read.GetControlFromName("no such control"));
        }

        [Fact]
        public void RealtekServiceReadsBackWhatWasSet()
        {
            DuoCastAudUService service = new DuoCastAudUServiceClass();
            Assert.NotEqual(0, service.ServiceCommandIntWithIndex("ep", 0x10000222, 0, 0, out _));
            service.AllowAccess(0x9C6BE2);
            Assert.Equal(0, service.ServiceCommandIntWithIndex("", 0x20000008, 0, 0, out int support));
            Assert.Equal(1, support);
            service.ServiceCommandIntWithIndex("ep", 0x10000223, 0, 102, out _);
            service.ServiceCommandIntWithIndex("ep", 0x10000222, 0, 0, out int mode);
            Assert.Equal(102, mode);
            service.ServiceCommandIntWithIndex("other", 0x10000222, 0, 0, out int otherMode);
            Assert.Equal(0, otherMode);
        }

        [Fact]
        public void EndpointsKeepVolumeAndMutePerDevice()
        {
            var endpoints = EndpointHost.GetDeviceEndpoints(0x03F0, 0x0C9D, "Headset");
            Assert.Equal(new[] { EndpointFlow.Render, EndpointFlow.Capture }, new[] { endpoints[0].Flow, endpoints[1].Flow });
            endpoints[1].Volume = 1.5f;
            endpoints[1].Muted = true;
            endpoints[1].PeakLevel = 0.8f;

            var again = EndpointHost.GetDeviceEndpoints(0x03F0, 0x0C9D, "Headset");
            Assert.Same(endpoints[1], again[1]);
            Assert.Equal(1f, again[1].Volume);
            Assert.Equal(0f, again[1].GetPeakValue());
            again[1].Muted = false;
            Assert.Equal(0.8f, again[1].GetPeakValue(), 3);
            Assert.NotEqual(endpoints[0].Id, EndpointHost.GetDeviceEndpoints(0x0951, 0x16EA, "Other")[0].Id);
        }
    }
}
