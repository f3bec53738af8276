using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRexGeneralHelper;
using ValriRexGeneralHelper.Common;
using ValriRexGeneralHelper.Devices.HID.Headset;
using ValriRexGeneralHelper.Models;
using ValriRexGeneralHelper.Models.HID;
using ValriRexGeneralHelper.Models.Monitors;
using Xunit;

namespace ValriRex.Tests
{
    /// <summary>
    /// 001's headset rules over the HID stand-in. 002 (the fixture's program) serves the Col03
    /// interfaces of these headsets, not the Col04 ones used here, so it leaves them alone.
    /// </summary>
    [Collection("program")]
    public class GeneralHelperTests
    {
        readonly ProgramFixture program;

        public GeneralHelperTests(ProgramFixture program) => this.program = program;

        string Plug(string id)
        {
            var path = $@"\\?\{id}#7&{Guid.NewGuid():N}&0&0003#{{4d1e55b2-f16f-11cf-88cb-001111000030}}";
            File.AppendAllText(program.DeviceFile, path + " ff90 01 264 264 0\n");
            return path;
        }

        List<string> Reports(string path, int count)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(5); ; Thread.Sleep(50))
            {
                var log = File.Exists(program.DeviceLog) ? File.ReadAllLines(program.DeviceLog) : new string[0];
                var reports = log.Where(l => l.StartsWith("output " + path + " ")).Select(l => l.Split(' ').Last()).ToList();
                if (reports.Count >= count || DateTime.UtcNow > deadline)
                    return reports;
            }
        }

        static List<WifiInterfaceInfo> WiFi(string state, int channel) =>
            new List<WifiInterfaceInfo> { new WifiInterfaceInfo { Name = "Wi-Fi", State = state, Channel = channel } };

        [Fact]
        public void ChannelChangesInTheBandReachTheHeadsetOnce()
        {
            var path = Plug("HID#VID_03F0&PID_099C&Col04");
            var info = new HidDeviceInfo(0x03F0, 0x099C, path);
            SelviTecCenter.Instance.AddDevice(info);
            var headset = (HeadsetRalphie)SelviTecCenter.Instance.FindDeviceByModel(SelviTecDeviceModel.Ralphie).Single(d => d.DeviceId == path.ToLowerInvariant());

            headset.SetWiFiChannel(WiFi("connected", 6));
            headset.SetWiFiChannel(WiFi("connected", 6));
            headset.SetWiFiChannel(WiFi("connected", 36));
            headset.SetWiFiChannel(WiFi("disconnected", 11));
            headset.SetWiFiChannel(WiFi("connected", 11));

            var tail = new string('0', 2 * 258);
            Assert.Equal(new[] { "08aea1070434" + tail, "08aea1070934" + tail }, Reports(path, 2));

            SelviTecCenter.Instance.RemoveDevice(info);
            Assert.DoesNotContain(SelviTecCenter.Instance.FindDeviceByModel(SelviTecDeviceModel.Ralphie), d => d.DeviceId == path.ToLowerInvariant());
        }

        [Fact]
        public void StartFindsTheTreadHeadsetInterface()
        {
            var path = Plug("HID#VID_03F0&PID_0AA0&MI_03&Col04");

            var found = DeviceDetection.DetectAllDevices().Single(d => d.DevicePath == path);

            Assert.Equal(0x0AA0, found.PID);
            Assert.True(Utils.IsCultureInvariantMatch(found.DevicePath.ToLowerInvariant(), GlobalValues.RalphieTreadDevicePath));
            Assert.False(Utils.IsCultureInvariantMatch(found.DevicePath.ToLowerInvariant(), GlobalValues.RalphieDevicePath));
        }
    }
}
