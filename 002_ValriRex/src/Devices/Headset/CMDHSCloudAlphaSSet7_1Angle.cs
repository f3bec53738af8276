/*
 * Sends eight speaker angles from a SpeakerAngle to the headset in a single output report, then
 * waits 50 ms and reads the reply without looking at it. The header bytes 0 to 9 match the gains
 * command except byte 4, which is 0x41 here.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudAlphaSSet7_1Angle : CMDHSCloudAlphaSBase
    {
        public SpeakerAngle Angle { get; private set; }

        public CMDHSCloudAlphaSSet7_1Angle(SpeakerAngle angle)
        {
            Angle = angle;
        }

        public override void Execute(SelviTecDevice device)
        {
            // A null angle returns before any report is built or sent.
            if (Angle is null) return;

            byte[] report = device.CreateBuffer();
            report[0] = 0x06;
            report[2] = 0x0D;
            report[4] = 0x41;
            report[6] = 0x02;
            report[7] = 0x30;
            report[8] = 0x2B;
            report[9] = 0xAE;
            // The eight values are spaced four bytes apart, from RightSpeaker at offset 10 to
            // BiasSpeaker at offset 38, each converted as an integer.
            Utils.ConvertInt2Bytes(Angle.RightSpeaker, report, 10);
            Utils.ConvertInt2Bytes(Angle.LeftSpeaker, report, 14);
            Utils.ConvertInt2Bytes(Angle.SurroundRightSpeaker, report, 18);
            Utils.ConvertInt2Bytes(Angle.SurroundLeftSpeaker, report, 22);
            Utils.ConvertInt2Bytes(Angle.RearRightSpeaker, report, 26);
            Utils.ConvertInt2Bytes(Angle.RearLeftSpeaker, report, 30);
            Utils.ConvertInt2Bytes(Angle.CenterSpeaker, report, 34);
            Utils.ConvertInt2Bytes(Angle.BiasSpeaker, report, 38);

            device.SetOutputReport(report);
            System.Threading.Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
