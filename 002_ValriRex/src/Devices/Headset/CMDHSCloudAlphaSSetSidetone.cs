/*
 * Sends one output report with the same bytes 0 to 9 as the status request, but with byte 10
 * ending as 0x07. It then waits 50 ms and reads the reply without inspecting it.
 */
using System.Threading;
using ValriRex.Common;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudAlphaSSetSidetone : CMDHSCloudAlphaSBase
    {
        public bool On { get; set; }

        public CMDHSCloudAlphaSSetSidetone()
        {
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] report = device.CreateBuffer();
            report[0] = 0x06;
            report[2] = 0x01;
            report[4] = 0x9B;
            // ReportId[7:10] == { 0x68, 0x4A, 0x8E, 0x09 }
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x09;
            report[10] = 0x07;

            device.SetOutputReport(report);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }
}
