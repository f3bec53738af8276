/*
 * Queries the auto power off setting. It writes the shared report header with 0x1A at offset 0x0F,
 * waits 50 ms after sending, and reads one input report whose return value is dropped.
 */
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessGetAutoPowerOff : CMDHSCloudIIWirelessBase
    {
        public CMDHSCloudIIWirelessGetAutoPowerOff() :
            base()
        {
        }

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
            // 0x1A is also the value OnDeviceInputReportReceived checks at offset 3 before it
            // stores AutoPowerOff from offset 4.
            buffer[0x0F] = 0x1A;
            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
