/*
 * Writes a profile's brightness in three reports: a select command chosen by Mode and confirmed
 * through Execute, a payload carrying the slot and the brightness, and a closing command 0x02 that
 * is also confirmed. If the select command is not confirmed, nothing else is sent.
 */
using System.Threading;

namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYSRGBSetProfile : CMDMSPadFURYSRGBCommandBase
    {
        public byte Brightness { set; get; }

        public enum ProfileMode
        {
            Onboard_1, Onboard_2, Onboard_3, CurrentProfile, AP
        }

        public ProfileMode Mode { set; get; }

        public CMDMSPadFURYSRGBSetProfile()
        {
            Skip = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] cmd = device.CreateBuffer();
            cmd[1] = 0x4;
            cmd[9] = 0x1;

            switch (Mode)
            {
                case ProfileMode.Onboard_1:
                case ProfileMode.Onboard_2:
                case ProfileMode.Onboard_3:
                    // As in GetProfile, onboard codes come from ProfileID: 0 to 3 give 0x27, 0x37,
                    // 0x47 and 0x57.
                    cmd[2] = (byte)(0x27 + ProfileID * 0x10);
                    break;
                case ProfileMode.CurrentProfile:
                    cmd[2] = 0x57;
                    break;
                case ProfileMode.AP:
                    cmd[2] = 0x67;
                    break;
            }

            if (!Execute(device, cmd)) return;

            Common.Utils.ZeroBuffer(cmd);
            switch (Mode)
            {
                case ProfileMode.Onboard_1:
                case ProfileMode.Onboard_2:
                case ProfileMode.Onboard_3:
                case ProfileMode.CurrentProfile:
                    cmd[1] = ProfileID;
                    break;
                case ProfileMode.AP:
                    // AP mode writes slot 3 whatever ProfileID holds.
                    cmd[1] = 0x3;
                    break;
            }
            // Maps 0-100 to 0-255, so 50 gives 127 after truncation; values above 100 exceed the
            // byte range, and the decimal cast throws OverflowException.
            cmd[13] = (byte)(Brightness * 255.0m / 100.0m);
            cmd[17] = 0x1;

            cmd[63] = 0xAA;
            cmd[64] = 0x55;
            device.SetFeatureReport(cmd);
            Thread.Sleep(10);

            InitCommand(cmd, 0x2);
            Execute(device, cmd);
        }
    }
}
