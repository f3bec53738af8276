/*
 * Sends nine gain values, eight speakers plus Zoom, as Q8.23 fixed-point numbers in one output
 * report. The header matches the angle command except for 0x42 at offset 0x04. A null Profile
 * skips sending altogether.
 */
using ValriRex.Common;
using System.Threading;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessSet7_1Gains : CMDHSCloudIIWirelessBase
    {
        public VirtualSurroundProfile Profile { get; private set; }

        public CMDHSCloudIIWirelessSet7_1Gains(VirtualSurroundProfile profile)
        {
            Profile = profile;
        }

        public override void Execute(SelviTecDevice device)
        {
            if (Profile == null)
            {
                return;
            }

            var buffer = device.CreateBuffer();
            buffer[0x00] = 0x06;
            buffer[0x02] = 0x0D;
            buffer[0x04] = 0x42;
            buffer[0x06] = 0x02;
            buffer[0x07] = 0x30;
            buffer[0x08] = 0x2B;
            buffer[0x09] = 0xAE;

            // Q8.23 scales a value by 2^23, so 1.0 becomes 8388608 and 0.5 becomes 4194304. The
            // byte order inside each four-byte slot is decided by Utils.
            Utils.ConvertQ8_23Float2Bytes(Profile.RightSpeaker, buffer, 0x0A);
            Utils.ConvertQ8_23Float2Bytes(Profile.LeftSpeaker, buffer, 0x0E);
            Utils.ConvertQ8_23Float2Bytes(Profile.SurroundRightSpeaker, buffer, 0x12);
            Utils.ConvertQ8_23Float2Bytes(Profile.SurroundLeftSpeaker, buffer, 0x16);
            Utils.ConvertQ8_23Float2Bytes(Profile.RearRightSpeaker, buffer, 0x1A);
            Utils.ConvertQ8_23Float2Bytes(Profile.RearLeftSpeaker, buffer, 0x1E);
            Utils.ConvertQ8_23Float2Bytes(Profile.CenterSpeaker, buffer, 0x22);
            Utils.ConvertQ8_23Float2Bytes(Profile.BiasSpeaker, buffer, 0x26);
            // Zoom occupies bytes 0x2A to 0x2D, the highest offsets any of these commands writes.
            Utils.ConvertQ8_23Float2Bytes(Profile.Zoom, buffer, 0x2A);

            device.SetOutputReport(buffer);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
