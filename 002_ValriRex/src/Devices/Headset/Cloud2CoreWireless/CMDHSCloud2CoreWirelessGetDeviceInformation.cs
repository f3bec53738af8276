/*
 * Sends the device-information request (code 0x81) and reads one input report; no field of the
 * reply is kept, and Handler is called with null only when a reply arrives.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    /// <summary>
    /// A CMD_HS_CLOUD_2_CORE_W__GET_DEVICE_INFO command.
    /// </summary>
    public class CMDHSCloud2CoreWirelessGetDeviceInformation : CMDHSCloud2CoreWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x81;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData == null) return;

            Handler?.Invoke(this, null);
        }
    }
}
