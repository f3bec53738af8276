/*
 * Resets the mousepad with a fixed sequence that is never verified: command 35 with byte 9 set to
 * 1, then a data report with 3 in byte 1, 50 in byte 60 and the 170, 85 trailer, then command 2.
 * Each report is followed by a fixed sleep, and the replies read back are ignored.
 */
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYUltraResetToDefault : CMDMSPadFURYUltraCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 35;
            byte[] buffer = device.CreateBuffer();
            this.InitCommand(buffer, cmd);
            buffer[9] = (byte) 1;
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
            this.ZeroBuffer(buffer);
            buffer[1] = (byte) 3;
            buffer[60] = (byte) 50;
            buffer[63] = (byte) 170;
            buffer[64] = (byte) 85;
            device.SetFeatureReport(buffer);
            Thread.Sleep(50);
            this.InitCommand(buffer, (byte) 2);
            device.SetFeatureReport(buffer);
            Thread.Sleep(10);
            device.GetFeatureReport();
        }
    }
}
