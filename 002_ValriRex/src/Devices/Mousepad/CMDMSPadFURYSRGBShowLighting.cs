/*
 * Shows two colors live. It sends a confirmed 0xF2 command with byte 9 set to 2, then a report
 * carrying both LEDs' RGB values, each preceded by 0x81, and then a blank report.
 */
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYSRGBShowLighting : CMDMSPadFURYSRGBCommandBase
    {
        /// <summary>
        /// Index 0 and 1 hold the two LEDs' colors; the constructor fills both so that Execute can
        /// read every slot even if a caller sets none.
        /// </summary>
        public Common.Color[] Colors { private set; get; }

        public CMDMSPadFURYSRGBShowLighting()
        {
            ProfileID = 0x0;
            Skip = false;

            Colors = new Common.Color[2];
            for (int i = 0; i < Colors.Length; i++)
            {
                Colors[i] = new Common.Color();
            }
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] cmd = device.CreateBuffer();
            cmd[1] = 0x4;
            cmd[2] = 0xF2;
            cmd[9] = 0x2;

            if (!Execute(device, cmd)) return;

            ZeroBuffer(cmd);
            cmd[1] = 0x81;
            cmd[2] = Colors[0].R;
            cmd[3] = Colors[0].G;
            cmd[4] = Colors[0].B;
            cmd[5] = 0x81;
            cmd[6] = Colors[1].R;
            cmd[7] = Colors[1].G;
            cmd[8] = Colors[1].B;
            device.SetFeatureReport(cmd);

            ZeroBuffer(cmd);
            device.SetFeatureReport(cmd);
            Thread.Sleep(5);
        }
    }
}
