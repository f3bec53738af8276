/*
 * Requests battery information using the common header with 0x02 at offset 0x0F, then reads an
 * input report through the overload taking 0x00 and ignores the result.
 */
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessGetBatteryInfo : CMDHSCloudIIWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();
            data[0x00] = 0x06;
            data[0x02] = 0x02;
            data[0x04] = 0x9A;
            data[0x07] = 0x68;
            data[0x08] = 0x4A;
            data[0x09] = 0x8E;
            data[0x0A] = 0x0A;
            data[0x0E] = 0xBB;
            // The report handler treats a 0x0B report with 0xBB and 0x02 at offsets 2 and 3 as a
            // battery level, and reads that level from offset 7.
            data[0x0F] = 0x02;

            device.SetOutputReport(data);
            Thread.Sleep(50);
            device.GetInputReport(0x00);
        }
    }
}
