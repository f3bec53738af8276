/*
 * Reads one 64-byte profile block, passes it to ProfileAlloyOrigins60.LoadBuffer and raises
 * Handler with the profile. IsCurrentProfile selects the fixed command 0x56; otherwise the command
 * is 0x26 + ProfileID*16, so ProfileID 2 gives 0x46.
 */
using System;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60GetProfile : CMDKBAlloyOrigins60Base
    {
        public bool IsCurrentProfile { get; set; }

        public ProfileAlloyOrigins60 Profile { get; private set; }

        public CMDKBAlloyOrigins60GetProfile() : base()
        {
            Profile = new ProfileAlloyOrigins60();
            IsCurrentProfile = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0x00;
            if (IsCurrentProfile)
            {
                cmd = 0x56;
            }
            else
            {
                cmd = (byte)(0x26 + ProfileID * 16);
            }

            byte[] buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x01;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
            if (!VerifyCommand(device, cmd))
            {
                // Without verification, Handler is not raised and Profile stays freshly
                // constructed.
                return;
            }

            buffer = device.GetFeatureReport();
            byte[] profileBuffer = new byte[64];
            // Skips report byte 0 so that the profile data starts at index 0.
            Array.Copy(buffer, 1, profileBuffer, 0, profileBuffer.Length);

            Profile.LoadBuffer(profileBuffer);

            if (Handler != null)
            {
                Handler(this, Profile);
            }
        }
    }
}
