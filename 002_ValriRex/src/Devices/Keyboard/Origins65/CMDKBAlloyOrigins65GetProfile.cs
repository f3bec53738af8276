/*
 * Reads one profile block, using command 0x56 for the active profile or 0x26 + ProfileID * 0x10
 * for a stored one (ProfileID 1 gives 0x36), then decodes it into Profile and passes Profile to
 * Handler.
 */
using System;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65GetProfile : CMDKBAlloyOrigins65Base
    {
        public bool IsCurrentProfile { get; set; }
        public ProfileAlloyOrigins65 Profile { get; private set; }

        public CMDKBAlloyOrigins65GetProfile()
        {
            Profile = new ProfileAlloyOrigins65();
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
                cmd = (byte)(0x26 + ProfileID * 0x10);
            }
            
            var buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x01;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, cmd)) return;

            buffer = device.GetFeatureReport();

            var result = new byte[64];
            // Skips the reply's leading byte so that the 64 bytes line up with the zero-based
            // offsets LoadBuffer reads.
            Array.Copy(buffer, 1, result, 0, result.Length);
            Profile.LoadBuffer(result);

            Handler?.Invoke(this, Profile);
        }
    }
}
