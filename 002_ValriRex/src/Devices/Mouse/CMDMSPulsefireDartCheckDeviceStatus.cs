using ValriRex.Common;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Asks the dongle whether the mouse is connected. A wired mouse is always connected.
    /// </summary>
    public class CMDMSPulsefireDartCheckDeviceStatus : CMDMSPulsefireDartBase
    {
        public bool Connected { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            // Only the dongle interfaces are queried; any other product ID is connected.
            if (!SelviTecDeviceUtils.IsDevice(device.ProductID, new string[] { "HID#VID_0951&PID_16E1&MI_02", "HID#VID_03F0&PID_068E&MI_02" }))
            {
                Connected = true;
                return;
            }

            byte[] request = new byte[65];
            request[0x01] = 0x46;

            byte[] resp = Execute(device, request, true);
            if (resp == null)
            {
                Connected = false;
                Logger.WriteLine("Pulsefire Dart: Could not obtain connection status.");
                return;
            }

            // Connected only when both status bytes are 1.
            Connected = (resp[4] == 0x01 && resp[5] == 0x01);
        }
    }
}
