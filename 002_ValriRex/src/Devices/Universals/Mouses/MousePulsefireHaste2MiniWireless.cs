/*
 * Describes a mouse that can run wired or through a wireless receiver. It works out the connection
 * type from ProductID once and caches it. GetDFUEndpoints and GetFirmwareBinFile both branch on
 * that connection type, so a wired device is handled as the mouse itself and a wireless one as the
 * dongle. It supports polling rates from 1 kHz down to 125 Hz and reports HeatMoving as its ODM.
 */
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Common.Updates;
using ValriRex.Common.Universls;

namespace ValriRex.Devices.Universals.Mouses
{
    class MousePulsefireHaste2MiniWireless : UniversalMouseWirelessBase, ICommandSetFirmware
    {
        /// <summary>
        /// Stays null until ConnectionType is first read, then holds the result, so ProductID is
        /// matched only once per instance.
        /// </summary>
        private ConnectionInterface? _connectionType;

        public MousePulsefireHaste2MiniWireless() : base()
        {
            this.Model = SelviTecDeviceModel.UniversalMousePulsefireHaste2MiniWireless;
        }

        protected override int TriggerModeFrameCount => 256;
        /// <summary>
        /// Builds a new list on every read, so changes made by a caller never reach the device's
        /// set.
        /// </summary>
        protected override List<PollingRates> SupportedPollingRates => new List<PollingRates> { PollingRates.Rate1KHz, PollingRates.Rate500Hz, PollingRates.Rate250Hz, PollingRates.Rate125Hz };

        public override ConnectionInterface ConnectionType
        {
            get
            {
                if (!_connectionType.HasValue)
                {
                    // The wired list includes PID_0CA0, which is also the wired DFU path. A mouse
                    // already in wired DFU mode therefore still reads as Wired, while any path not
                    // listed counts as Hz24G.
                    if (SelviTecDeviceUtils.IsDevice(ProductID, new string[] { "HID#VID_03F0&PID_0BA0&MI_02", "HID#VID_03F0&PID_0CA0" }))
                    {
                        _connectionType = ConnectionInterface.Wired;
                    }
                    else
                    {
                        _connectionType = ConnectionInterface.Hz24G;
                    }
                }

                return _connectionType.Value;
            }
        }

        protected override void SetupKeyLayouts() => Keys.Add(new KeyMap(KeyCode.TopLed1, 433, 36, 23, 45));

        public bool IsDFUMode()
        {
            // Either DFU path counts as DFU mode, whether it is the wired one or the receiver's.
            if (SelviTecDeviceUtils.IsDevice(ProductID, new string[] { "HID#VID_03F0&PID_0CA0", "HID#VID_03F0&PID_0EA0" }))
                return true;

            return false;
        }

        public string GetDFUEndpoints()
        {
            if (ConnectionType == ConnectionInterface.Wired)
                return "HID#VID_03F0&PID_0CA0";

            return "HID#VID_03F0&PID_0EA0";
        }

        public string GetFirmwareBinFile()
        {
            // Picks the firmware image by connection: Wired flashes the mouse image, and any other
            // connection flashes the dongle image.
            if (ConnectionType == ConnectionInterface.Wired)
                return "03F00DA0_Mouse.bin";

            return "03F00DA0_Dongle.bin";
        }

        public FirmwareODM GetODM()
        {
            return FirmwareODM.HeatMoving;
        }

        public bool IsWiredConnectionSupported() => true;
    }
}
