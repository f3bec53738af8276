/*
 * Asks the headset for its status with one output report, then hands the raw input reply to
 * Handler instead of parsing it into properties.
 */
namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudAlphaSGetDeviceStatus : CMDHSCloudAlphaSBase
    {
        public CMDHSCloudAlphaSGetDeviceStatus() {}

        public override void Execute(SelviTecDevice device)
        {
            byte[] report = device.CreateBuffer();
            report[0] = 0x06;
            // ReportId[2:3] = { 0x01, 0x00 }
            report[2] = 0x01;
            report[4] = 0x9B;
            // ReportId[7:10] = { 0x68, 0x4A, 0x8E, 0x09 }
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x09;

            device.SetOutputReport(report);
            // Waits 100 ms, twice the pause of most commands here, before reading.
            System.Threading.Thread.Sleep(100);
            report = device.GetInputReport();
            // With no Handler or no reply, nothing is raised and the reply is dropped.
            if (Handler != null)
                if (report != null)
                    Handler(this, report);
        }
    }
}
