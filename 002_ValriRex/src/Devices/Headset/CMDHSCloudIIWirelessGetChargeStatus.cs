/*
 * Requests charging status with the same header as the other status queries and 0x03 at offset
 * 0x0F, waits 50 ms after sending, and discards the input report.
 */
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessGetChargeStatus : CMDHSCloudIIWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            var buffer = device.CreateBuffer();
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x02;
            buffer[0x04] = 0x9A;
            buffer[0x07] = 0x68;
            buffer[0x08] = 0x4A;
            buffer[0x09] = 0x8E;
            buffer[0x0A] = 0x0A;
            buffer[0x0E] = 0xBB;
            // Matches the 0x03 value that the report handler maps, through offset 4, to a
            // ChargingStatus.
            buffer[0x0F] = 0x03;
            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
