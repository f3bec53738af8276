using Microsoft.Toolkit.Uwp.Notifications;
using Newtonsoft.Json;
using ValriRex.Common;
using ValriRex.Common.Communication.Commands.Device.Arx;
using ValriRex.Common.Utilities.Helpers;
using ValriRex.Common.Views;
using ValriRex.Controllers;
using ValriRex.Devices.Arx;
using ValriRex.Devices.Arx.Serial;
using ValriRex.Devices.Arx.Serial.Commands;
using ValriRex.Devices.UVC;
using ValriRex.Devices.UVC.Serial;
using ValriRex.Devices.UVC.Utilities.NGenuityDFU;
using ValriRex.Devices.UVC.Webcam;
using ValriRex.Devices.UVC.WebcamModel;
using ValriRex.MicrosoftInfrastructre.ValriRex.MicrosoftInfrastructre;
using ValriRex.Model;
using ValriRex.ViewModel;
using Sentry;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using static ValriRex.Common.KeyboardPageHelper;

namespace ValriRex.Updaters
{
    /// <summary>
    /// Identifies a device by USB vendor and product id and names the firmware file and latest
    /// version for it.
    /// </summary>
    public class FirmwareUpdateInfo
    {
        public ushort VID { get; set; }
        public ushort PID { get; set; }
        public string FirmwareFileName { get; set; }
        /// <summary>
        /// Held as a 16-bit value, so versions range from 0 to 65535.
        /// </summary>
        public ushort LatestFirmwareVersion { get; set; }
    }
}
