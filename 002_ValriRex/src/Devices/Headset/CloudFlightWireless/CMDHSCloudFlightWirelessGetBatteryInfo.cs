/*
 * Writes one report with bytes 0x21, 0xFF, 0x05 and returns without reading a reply. The class has
 * no access modifier, so it is internal.
 */
namespace ValriRex.Devices.Headset.CloudFlightWireless
{
    class CMDHSCloudFlightWirelessGetBatteryInfo : CMDHSCloudFlightWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[0] = 0x21;
            data[1] = (byte)0xFF;
            data[2] = 0x05;

            device.SetOutputReport(data);
        }
    }
}
