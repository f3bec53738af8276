/*
 * Writes one profile block built by the handler given to the constructor. The command is 0x67
 * while APMode is true, which is the default. Otherwise it is 0x57 for the active profile or 0x27
 * + ProfileID * 0x10 for a stored one. The block goes out as one report with a 0xAA 0x55 trailer,
 * followed by closing command 0x02.
 */
using System;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65SetProfile : CMDKBAlloyOrigins65Base
    {
        private CMDKBAlloyOrigins65InitProfileHandler _setProfileDataHandler;

        public bool ChangeBrightness { get; set; }
        public bool IsCurrentProfile { get; set; }
        public bool APMode { get; set; }

        public CMDKBAlloyOrigins65SetProfile(CMDKBAlloyOrigins65InitProfileHandler handler)
        {
            Skip = false;
            _setProfileDataHandler = handler;
            ChangeBrightness = false;
            IsCurrentProfile = false;
            APMode = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte cmd = 0x00;
            if (IsCurrentProfile)
            {
                cmd = 0x57;
            }
            else
            {
                cmd = (byte)(0x27 + ProfileID * 0x10);
            }

            if (APMode)
            {
                cmd = 0x67;
            }

            var profile = new ProfileAlloyOrigins65();

            // Without a handler the block is all zero apart from Brightness 0xFF.
            if (_setProfileDataHandler == null)
            {
                profile.Brightness = 0xFF;
            }
            else
            {
                _setProfileDataHandler(profile);
            }

            // In APMode the block keeps whatever ProfileID the handler set, and ToBytes clamps it
            // to at most 3.
            if (!APMode)
            {
                profile.ProfileID = ProfileID;
            }

            var buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = 0x01;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, cmd)) return;

            ZeroBuffer(buffer);
            Array.Copy(profile.ToBytes(), 0, buffer, 1, 64);
            // The trailer lands on block bytes 62 and 63, which ToBytes always leaves zero.
            buffer[63] = 0xAA;
            buffer[64] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            VerifyCommand(device, 0x02);
        }
    }
}
