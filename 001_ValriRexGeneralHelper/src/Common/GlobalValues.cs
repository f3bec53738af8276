/*
 * Shared constants: the device path fragments the app supports, the accepted Wi-Fi channel range,
 * and a byte sent in the headset's channel report.
 */
using ValriRexGeneralHelper.Common;
using ValriRexGeneralHelper.Models.HID;
using System;
using System.Collections.Generic;

namespace ValriRexGeneralHelper.Common
{
    public static class GlobalValues
    {
        // SelviTec Device Paths
        public static List<String> SupportedDevicePaths {
            get;
            private set;
        } = new List<String>();

        public const string BrunobearWiFiInterfaceDescription = "Intel(R) Wi-Fi 6E AX211 160MHz";
        public const string RalphieDevicePath = "HID#VID_03F0&PID_099C&Col04";
        public const string RalphieTreadDevicePath = "HID#VID_03F0&PID_0AA0&MI_03&Col04";

        /// <summary>
        /// Inclusive bounds checked in HeadsetRalphie.SetWiFiChannel; channels outside 1 to 14 are
        /// not sent.
        /// </summary>
        public const int MinWiFiChannel = 1;
        public const int MaxWiFiChannel = 14;

        public const byte RalphieBlockingBandwidth = 52;

        /// <summary>
        /// Fills SupportedDevicePaths once before first use; SelviTecCenter passes this list to
        /// Utils.IsSupportedDevice.
        /// </summary>
        static GlobalValues()
        {
            SupportedDevicePaths.Add(RalphieDevicePath);
            SupportedDevicePaths.Add(RalphieTreadDevicePath);
        }
    }
}
