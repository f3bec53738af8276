/*
 * Describes one wired mouse model for the shared mouse base. It sets the model, a 256-frame
 * trigger count, seven polling rates from 8 kHz down to 125 Hz, and a single top LED. It also
 * answers firmware-update questions: which device path means DFU mode, which endpoint to use,
 * which binary to flash, and which ODM to report.
 */
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Common.Updates;
using ValriRex.Common.Universls;
using System.Collections.Generic;

namespace ValriRex.Devices.Universals.Mouses
{
    public class MousePulsefireHaste2 : UniversalMouseBase, ICommandSetFirmware
    {
        private const int triggerModeFrameCount = 256;

        /// <summary>
        /// Ordered from fastest to slowest. The base class serializes these rates in this order.
        /// </summary>
        private readonly List<PollingRates> supportedPollingRates = new List<PollingRates>
        {
            PollingRates.Rate8KHz,
            PollingRates.Rate4KHz,
            PollingRates.Rate2KHz,
            PollingRates.Rate1KHz,
            PollingRates.Rate500Hz,
            PollingRates.Rate250Hz,
            PollingRates.Rate125Hz
        };

        public MousePulsefireHaste2() : base()
        {
            this.Model = SelviTecDeviceModel.UniversalMousePulsefireHaste2;
        }
        protected override int TriggerModeFrameCount => triggerModeFrameCount;
        protected override List<PollingRates> SupportedPollingRates => supportedPollingRates;

        protected override void SetupKeyLayouts()
        {
            // The only lit zone, so PerkeyLightCMD gets one key and sends a single frame.
            Keys.Add(new KeyMap(KeyCode.TopLed1, 433, 36, 23, 45));
        }

        public bool IsDFUMode()
        {
            // The device is in DFU mode when its ProductID matches the same path string that
            // GetDFUEndpoints returns.
            return SelviTecDeviceUtils.IsDevice(ProductID, new string[] { "HID#VID_03F0&PID_0C97" });
        }

        public string GetDFUEndpoints()
        {
            return "HID#VID_03F0&PID_0C97";
        }

        public string GetFirmwareBinFile()
        {
            // The WhiteWhite color skin gets its own firmware image, and every other skin shares
            // the default binary.
            if (ColorSkin == ColorSkins.WhiteWhite)
                return "03F00B97_White.bin";

            return "03F00B97.bin";
        }

        public FirmwareODM GetODM()
        {
            return FirmwareODM.InHouse;
        }

        public bool IsWiredConnectionSupported()
        {
            return true;
        }
    }
}
