/*
 * Sends a VirtualSurroundProfile's nine speaker and zoom values to the headset in one output
 * report, then waits 50 ms and reads the reply without using it. Apart from byte 4 and the Zoom
 * value, the report's layout matches the angle command.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudAlphaSSet7_1Gains : CMDHSCloudAlphaSBase
    {
        public VirtualSurroundProfile Profile { get; private set; }

        public CMDHSCloudAlphaSSet7_1Gains(VirtualSurroundProfile profile)
        {
            Profile = profile;
        }

        public override void Execute(SelviTecDevice device)
        {
            // A null profile returns before any report is built or sent.
            if (Profile is null) return;

            byte[] report = device.CreateBuffer();
            report[0] = 0x06;
            report[2] = 0x0D;
            // The only header byte that differs from the angle command: 0x42 here, 0x41 there.
            report[4] = 0x42;
            report[6] = 0x02;
            report[7] = 0x30;
            report[8] = 0x2B;
            report[9] = 0xAE;
            // Nine values, four bytes apart, from RightSpeaker at offset 10 to Zoom at offset 42;
            // each goes through the Q8_23 float helper, not the integer one.
            Utils.ConvertQ8_23Float2Bytes(Profile.RightSpeaker, report, 10);
            Utils.ConvertQ8_23Float2Bytes(Profile.LeftSpeaker, report, 14);
            Utils.ConvertQ8_23Float2Bytes(Profile.SurroundRightSpeaker, report, 18);
            Utils.ConvertQ8_23Float2Bytes(Profile.SurroundLeftSpeaker, report, 22);
            Utils.ConvertQ8_23Float2Bytes(Profile.RearRightSpeaker, report, 26);
            Utils.ConvertQ8_23Float2Bytes(Profile.RearLeftSpeaker, report, 30);
            Utils.ConvertQ8_23Float2Bytes(Profile.CenterSpeaker, report, 34);
            Utils.ConvertQ8_23Float2Bytes(Profile.BiasSpeaker, report, 38);
            Utils.ConvertQ8_23Float2Bytes(Profile.Zoom, report, 42);

            device.SetOutputReport(report);
            System.Threading.Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
