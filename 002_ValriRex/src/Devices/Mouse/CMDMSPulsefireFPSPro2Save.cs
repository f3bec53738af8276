/*
 * Sends one 0xDE report with SaveType in byte 2 (0xFF unless changed), raising device.Busy first.
 * After 50 ms it polls Busy every 50 ms, up to 100 times or about 5 seconds, and stops as soon as
 * it reads false.
 */
using System.Threading;

namespace ValriRex.Devices.Mouse
{
    public class CMDMSPulsefireFPSPro2Save : CMDMSPulsefireFPSPro2Base
    {
        public byte SaveType { get; set; }

        public CMDMSPulsefireFPSPro2Save()
        {
            Skip = false;
            SaveType = 0xFF;
        }

        public override void Execute(SelviTecDevice device)
        {
            var b = new byte[65];

            b[1] = 0xDE;
            b[2] = SaveType;

            device.Busy = true;
            device.SetOutputReport(b);
            Thread.Sleep(0x32);

            var to = 100;

            // wait for the device to complete
            while (to > 0 && device.Busy)
            {
                Thread.Sleep(50);
                to--;
            }
        }
    }
}
