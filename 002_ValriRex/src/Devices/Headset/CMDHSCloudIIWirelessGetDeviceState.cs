/*
 * Reads headset state by sending five output reports in a row, each followed by a 200 ms wait and
 * an input read, about one second in all. Only the reply to the second report is parsed, and it
 * fills SurroundSound, MicMute and Sidetone. Callers read those properties after Execute returns,
 * as InitDevice does. The other four replies are read but never inspected.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessGetDeviceState : CMDHSCloudIIWirelessBase
    {
        public byte DongleState { set; get; }
        public bool SurroundSound { set; get; }
        public bool Sidetone { set; get; }
        public bool MicMute { set; get; }

        public override void Execute(SelviTecDevice device)
        {
            var buffer = device.CreateBuffer();
            Utils.ZeroBuffer(buffer);
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x02;
            buffer[0x04] = 0x9A;
            buffer[0x07] = 0x68;
            buffer[0x08] = 0x4A;
            buffer[0x09] = 0x8E;
            buffer[0x0A] = 0x0A;
            buffer[0x0E] = 0xBB;
            buffer[0x0F] = 0x01;
            device.SetOutputReport(buffer);
            Thread.Sleep(200);
            var buf = device.GetInputReport();

            // The buffer is reused, so it is zeroed before each request. Otherwise bytes 0x0A,
            // 0x0E and 0x0F from the first request would remain in this one, which sets none of
            // them.
            Utils.ZeroBuffer(buffer);
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x00;
            buffer[0x04] = 0xFF;
            buffer[0x07] = 0x68;
            buffer[0x08] = 0x4A;
            buffer[0x09] = 0x8E;
            device.SetOutputReport(buffer);
            Thread.Sleep(200);
            buf = device.GetInputReport();
            // Bit tests on the second reply: bit 0x02 of byte 0x0C is surround, and bits 0x02 and
            // 0x10 of byte 0x0E are mic mute and sidetone. For example, 0x12 at 0x0E sets both
            // MicMute and Sidetone true, while 0x10 sets only Sidetone. A null reply makes this
            // line throw a NullReferenceException.
            SurroundSound = (buf[0x0C] & 0x02) == 0x02;
            MicMute = (buf[0x0E] & 0x02) == 0x02;
            Sidetone = (buf[0x0E] & 0x10) == 0x10;

            Utils.ZeroBuffer(buffer);
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x02;
            buffer[0x04] = 0x9A;
            buffer[0x07] = 0x68;
            buffer[0x08] = 0x4A;
            buffer[0x09] = 0x8E;
            buffer[0x0A] = 0x0A;
            buffer[0x0E] = 0xBB;
            // This request and the two after it differ only in the byte at 0x0F (0x11, 0x1D,
            // 0x09).
            buffer[0x0F] = 0x11;
            device.SetOutputReport(buffer);
            Thread.Sleep(200);
            buf = device.GetInputReport(0x00);

            Utils.ZeroBuffer(buffer);
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x02;
            buffer[0x04] = 0x9A;
            buffer[0x07] = 0x68;
            buffer[0x08] = 0x4A;
            buffer[0x09] = 0x8E;
            buffer[0x0A] = 0x0A;
            buffer[0x0E] = 0xBB;
            buffer[0x0F] = 0x1D;
            device.SetOutputReport(buffer);
            Thread.Sleep(200);
            buf = device.GetInputReport(0x00);

            Utils.ZeroBuffer(buffer);
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x02;
            buffer[0x04] = 0x9A;
            buffer[0x07] = 0x68;
            buffer[0x08] = 0x4A;
            buffer[0x09] = 0x8E;
            buffer[0x0A] = 0x0A;
            buffer[0x0E] = 0xBB;
            buffer[0x0F] = 0x09;
            device.SetOutputReport(buffer);
            Thread.Sleep(200);
            buf = device.GetInputReport(0x00);
        }
    }
}
