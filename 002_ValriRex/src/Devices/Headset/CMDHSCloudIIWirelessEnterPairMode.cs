/*
 * Command that sends one fixed output report with 0x0E at offset 0x0F, then reads one input report
 * and discards it. The constructor sets the base flags Force and ResetLighting.
 */
using System.Threading;
using ValriRex.Model;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessEnterPairMode : CMDHSCloudIIWirelessBase
    {
        public CMDHSCloudIIWirelessEnterPairMode() :
            base()
        {
            Force = true;
            ResetLighting = true;
        }

        public byte AutoPowerOff { set; get; }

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
            buffer[0x0F] = 0x0E;
            // The thread running Execute is held for five seconds before the report goes out, and
            // the 50 ms pause comes only after the send.
            Thread.Sleep(5000);
            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
