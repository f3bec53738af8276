/*
 * Sends command 0x23 with byte 9 set to 1, then a class-3 report with 0x32 in byte 60 and 0xAA
 * 0x55 in bytes 63-64, then command 0x02. It pauses after each report and reads a reply after the
 * first and the last without checking them.
 */
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYSRGBResetToDefault : CMDMSPadFURYSRGBCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0x23;
            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x1;
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();

            ZeroBuffer(buffer);
            buffer[1] = 0x03;
            buffer[60] = 0x32;     // interval ms
            buffer[63] = 0xAA;
            buffer[64] = 0x55;

            device.SetFeatureReport(buffer);
            Thread.Sleep(50);

            InitCommand(buffer, 0x02);
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
        }
    }
}
