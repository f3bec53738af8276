/*
 * Sends eight per-speaker angle values to the headset in a single output report, then waits 50 ms
 * and reads an input report without using it.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessSet7_1Angle : CMDHSCloudIIWirelessBase
    {
        public SpeakerAngle Angle { get; private set; }
        public CMDHSCloudIIWirelessSet7_1Angle(SpeakerAngle angle)
        {
            Angle = angle;
        }

        public override void Execute(SelviTecDevice device)
        {
            // A null Angle makes Execute return without touching the device.
            if (Angle == null)
            {
                return;
            }

            var buffer = device.CreateBuffer();
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x0D;
            buffer[0x04] = 0x41;
            buffer[0x06] = 0x02;
            buffer[0x07] = 0x30;
            buffer[0x08] = 0x2B;
            buffer[0x09] = 0xAE;

            // Each integer goes into a slot whose offset steps by four, from 0x0A for RightSpeaker
            // to 0x26 for BiasSpeaker. The last slot therefore ends at byte 0x29, inside the
            // 62-byte buffer that HeadsetCloudIIWireless creates.
            Utils.ConvertInt2Bytes(Angle.RightSpeaker, buffer, 0x0A);
            Utils.ConvertInt2Bytes(Angle.LeftSpeaker, buffer, 0x0E);
            Utils.ConvertInt2Bytes(Angle.SurroundRightSpeaker, buffer, 0x12);
            Utils.ConvertInt2Bytes(Angle.SurroundLeftSpeaker, buffer, 0x16);
            Utils.ConvertInt2Bytes(Angle.RearRightSpeaker, buffer, 0x1A);
            Utils.ConvertInt2Bytes(Angle.RearLeftSpeaker, buffer, 0x1E);
            Utils.ConvertInt2Bytes(Angle.CenterSpeaker, buffer, 0x22);
            Utils.ConvertInt2Bytes(Angle.BiasSpeaker, buffer, 0x26);

            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
