/*
 * Runs the base step, then sends a request whose bytes 0 to 2 are 33, 187 and 6, and reads one
 * input report back from the device.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessGetSidetoneVolume : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 6;

            device.SetOutputReport(data);

            // No property is set and Handler is not called, whatever the reply holds.
            byte[] returnedData = device.GetInputReport();
            if (returnedData != null)
            {
                byte returnedValue = returnedData[2];
                byte requiredValue = data[2];
            }
        }
    }
}
