/*
 * Sends the same output report three times, changing only the byte at 0x0A from 0x01 to 0x02 to
 * 0x08. Enabled is encoded as 0x01 or 0x00 at 0x0E. Each send is followed by a 50 ms wait and an
 * ignored input read, so Execute takes at least 150 ms.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessSetDSPMode : CMDHSCloudIIWirelessBase
    {
        public byte Mode { set; get; }
        public bool Enabled { set; get; }

        public CMDHSCloudIIWirelessSetDSPMode() :
            base()
        {
            Mode = 0x01;
        }
        public override void Execute(SelviTecDevice device)
        {
            var buffer = device.CreateBuffer();
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x0D;
            buffer[0x04] = 0x9B;
            buffer[0x05] = 0x01;
            buffer[0x07] = 0x68;
            buffer[0x08] = 0x4A;
            buffer[0x09] = 0x8E;
            buffer[0x0A] = 0x01;
            buffer[0x0E] = (byte)(Enabled ? 0x01 : 0x00);
            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();

            // The buffer is not zeroed between sends, so every other byte, including the Enabled
            // flag, carries over unchanged.
            buffer[0x0A] = 0x02;
            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();

            buffer[0x0A] = 0x08;
            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
