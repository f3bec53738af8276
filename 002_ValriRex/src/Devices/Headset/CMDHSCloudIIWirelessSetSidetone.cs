/*
 * Turns sidetone on or off with one output report carrying 0x19 at offset 0x0F, the same value the
 * report handler checks for sidetone replies.
 */
using ValriRex.Model;
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessSetSidetone : CMDHSCloudIIWirelessBase
    {
        public bool Enabled { get; set; }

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
            buffer[0x0F] = 0x19;
            // When Enabled is false, offset 0x10 keeps the zero that a fresh 62-byte array from
            // HeadsetCloudIIWireless.CreateBuffer already holds.
            if (Enabled)
            {
                buffer[0x10] = 0x01;
            }

            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
