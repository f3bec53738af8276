/*
 * Sends the host's current Wi-Fi channel to the headset as an output report and logs the headset's
 * acknowledgement. HeadsetRalphie extends SelviTecHidDevice, so Start must have opened _hidDevice
 * before SetWiFiChannel can send anything. SetWiFiChannel is called from the Wi-Fi monitor's
 * thread on every poll and writes only when the channel differs from CurrentWiFiChannel. Incoming
 * reports reach the override below through the base class's InputReportReceived subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRexGeneralHelper.Common;
using ValriRexGeneralHelper.Models;
using ValriRexGeneralHelper.Models.Monitors;

namespace ValriRexGeneralHelper.Devices.HID.Headset
{
    public class HeadsetRalphie : SelviTecHidDevice
    {

        /// <summary>
        /// Maps a Wi-Fi channel number to the byte placed at buf[4]; keys cover exactly 1 to 14,
        /// the range checked before lookup, and several channels share a byte (1 and 5 both give
        /// 0x03).
        /// </summary>
        private Dictionary<int, int> _wifiChannelMappingTable;
        /// <summary>
        /// Last channel accepted for sending; it starts at 0, so the first valid channel always
        /// counts as a change.
        /// </summary>
        public int CurrentWiFiChannel { get; private set; }


        public HeadsetRalphie() : base()
        {
            Model = SelviTecDeviceModel.Ralphie;
            _wifiChannelMappingTable = new Dictionary<int, int>();
            _wifiChannelMappingTable.Add(1, 0x03);
            _wifiChannelMappingTable.Add(2, 0x04);
            _wifiChannelMappingTable.Add(3, 0x05);
            _wifiChannelMappingTable.Add(4, 0x06);
            _wifiChannelMappingTable.Add(5, 0x03);
            _wifiChannelMappingTable.Add(6, 0x04);
            _wifiChannelMappingTable.Add(7, 0x05);
            _wifiChannelMappingTable.Add(8, 0x06);
            _wifiChannelMappingTable.Add(9, 0x07);
            _wifiChannelMappingTable.Add(10, 0x08);
            _wifiChannelMappingTable.Add(11, 0x09);
            _wifiChannelMappingTable.Add(12, 0x0A);
            _wifiChannelMappingTable.Add(13, 0x0B);
            _wifiChannelMappingTable.Add(14, 0x0B);
        }

        public void SetWiFiChannel(List<WifiInterfaceInfo> infos)
        {
            try
            {
                var channel = 0;
                // Only the first interface in the list is used.
                var wifiInterfaceInfo = infos.FirstOrDefault();
                if (wifiInterfaceInfo == null)
                {
                    Logger.WriteLine("No available Wi-Fi interfaces");
                    return;
                }
                Logger.WriteLine($"Name: {wifiInterfaceInfo.Name}, Desc: {wifiInterfaceInfo.Description}, State: {wifiInterfaceInfo.State}, Band: {wifiInterfaceInfo.Band}, Channel: {wifiInterfaceInfo.Channel}");
                // The channel is taken only when it lies in 1 to 14 and State equals "connected"
                // exactly (ordinal, case-sensitive); otherwise channel stays 0 and nothing is
                // sent.
                if (wifiInterfaceInfo.Channel >= GlobalValues.MinWiFiChannel && wifiInterfaceInfo.Channel <= GlobalValues.MaxWiFiChannel
                    && String.Equals(wifiInterfaceInfo.State, "connected"))
                {
                    channel = (int)wifiInterfaceInfo.Channel;
                }

                if (channel == 0)
                {
                    Logger.WriteLine("No available Wi-Fi channel");
                    return;
                }

                var needsUpdate = false;
                // CurrentWiFiChannel is updated before the report is written, so across repeated
                // polls a channel is sent once and again only after it changes.
                lock (this)
                {
                    if (CurrentWiFiChannel != channel)
                    {
                      needsUpdate = true;
                      CurrentWiFiChannel = channel;
                    }
                }
                Logger.WriteLine($"Needs update: {needsUpdate}");
                if (needsUpdate)
                {
                    lock (_hidDevice)
                    {
                        if (_hidDevice.IsValid)
                        {
                            // Report layout: bytes 0 to 3 a fixed header, byte 4 the mapped
                            // channel, byte 5 the blocking bandwidth, the rest zero. Example:
                            // connected on channel 11 gives buf[4] = 0x09 and buf[5] = 52.
                            var buf = new byte[8 + 256];
                            buf[0] = 8;
                            buf[1] = 174;
                            buf[2] = 161;
                            buf[3] = 7;
                            buf[4] = (byte)_wifiChannelMappingTable[wifiInterfaceInfo.Channel];
                            buf[5] = GlobalValues.RalphieBlockingBandwidth;

                            _hidDevice.SetOutputReport(buf);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(e.Message);
            }
            
        }

        // Methods
        protected override void HidDeviceInputReportReceived(HidDevice sender, Byte[] args)
        {
            if (args[0] == 8 && args[1] == 190 && args[2] == 161 && args[3] == 7)
            {
                Logger.WriteLine($"Received WiFi Blocking command Ack, Status: {args[4]}");
            }
        }

    }
}
