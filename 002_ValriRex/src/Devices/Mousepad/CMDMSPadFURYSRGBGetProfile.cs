/*
 * Reads a stored lighting profile by sending a read command chosen by Mode. On a confirmed echo it
 * takes ProfileID from reply byte 1 and Brightness from byte 13, scaled from 0-255 to 0-100.
 */
namespace ValriRex.Devices.Mousepad
{
    public class CMDMSPadFURYSRGBGetProfile : CMDMSPadFURYSRGBCommandBase
    {
        public ProfileMode Mode { set; get; }

        public byte Brightness { set; get; }

        public enum ProfileMode
        {
            Onboard_1, Onboard_2, Onboard_3, CurrentProfile, AP
        }

        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0x0;
            switch (Mode)
            {
                case ProfileMode.Onboard_1:
                case ProfileMode.Onboard_2:
                case ProfileMode.Onboard_3:
                    // Onboard modes use ProfileID, not Mode: ProfileID 0, 1 and 2 give 0x26, 0x36
                    // and 0x46, and the default 3 gives 0x56.
                    cmd = (byte)(0x26 + ProfileID * 0x10);
                    break;
                case ProfileMode.CurrentProfile:
                    cmd = 0x56;
                    break;
                case ProfileMode.AP:
                    cmd = 0x66;
                    break;
            }

            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x1;

            // On this device RequestAck and WaitAck do nothing, so the echo check below is this
            // method's only confirmation.
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommandAsyc(device, cmd))
            {
                return;
            }
            buffer = device.GetFeatureReport();
            ProfileID = buffer[1];
            // For example, 255 gives 100, and 128 gives 50 after truncation.
            Brightness = (byte)(buffer[13] * 100m / 255.0m);

        }
    }
}
