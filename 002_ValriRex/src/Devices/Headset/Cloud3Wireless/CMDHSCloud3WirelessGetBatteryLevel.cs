/*
 * Writes the battery-level request, code 0x89, and nothing more: no reply is read, no value is
 * kept and Handler is not called.
 */
namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    public class CMDHSCloud3WirelessGetBatteryLevel : CMDHSCloud3WirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x89;

            device.SetOutputReport(data);
        }
    }
}
