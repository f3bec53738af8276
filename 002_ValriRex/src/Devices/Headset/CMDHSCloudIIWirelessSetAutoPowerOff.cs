/*
 * Sends the AutoPowerOff byte at offset 0x10, using the common header with 0x18 at 0x0F, then
 * waits 50 ms and reads a reply it ignores.
 */
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessSetAutoPowerOff : CMDHSCloudIIWirelessBase
    {
        public CMDHSCloudIIWirelessSetAutoPowerOff() :
            base()
        {
        }

        /// <summary>
        /// ChangeAutoPowerOff sets this from an int cast to byte, and Execute sends it as is.
        /// </summary>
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
            buffer[0x0F] = 0x18;
            buffer[0x10] = AutoPowerOff;
            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
