/*
 * Sends the low-battery threshold as a 0xd1 report with the value in byte 5, then reads the input
 * report. The threshold defaults to 15 and fits in one byte (0–255).
 */
namespace ValriRex.Devices.Mouse
{
    public class CMDMSPulsefireDartLowBatteryThreshold : CMDMSPulsefireDartBase
    {
        public CMDMSPulsefireDartLowBatteryThreshold()
        {
            Threshold = 15;
        }
        public byte Threshold { set; get; }
        public override void Execute(SelviTecDevice device)
        {
            var buffer = new byte[65];
            buffer[1] = 0xd1;//command
            buffer[4] = 0x01;//fixed
            buffer[5] = Threshold;
            device.SetOutputReport(buffer[1], buffer);
            device.GetInputReport(buffer[1]);
        }
    }
}
