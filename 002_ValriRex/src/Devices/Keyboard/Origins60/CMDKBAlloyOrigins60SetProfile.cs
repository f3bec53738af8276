/*
 * Writes one Origins 60 profile's settings. It picks a command byte and lets the caller's handler
 * fill a fresh ProfileAlloyOrigins60. It then announces one data packet, sends the profile's bytes
 * with the 0xaa 0x55 trailer, and closes with command 0x02. The profile data goes out only if the
 * device confirms the header.
 */
namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60SetProfile : CMDKBAlloyOrigins60Base
    {
        /// <summary>
        /// Called with a new profile to fill in; when it is null, only Brightness is set.
        /// </summary>
        private CMDKBAlloyOrigins60InitProfileHandler _setProfileDataHandler = null;


        public bool ChangeBrightness { get; set; }

        public bool IsCurrentProfile { get; set; }

        public bool APMode { get; set; }

        public CMDKBAlloyOrigins60SetProfile(CMDKBAlloyOrigins60InitProfileHandler handler) : base()
        {
            this.Skip = false;
            this._setProfileDataHandler = handler;
            this.ChangeBrightness = false;
            this.IsCurrentProfile = false;
            // APMode starts true, so unless a caller clears it the command is 0x67, whatever
            // IsCurrentProfile and ProfileID hold.
            this.APMode = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte command = 0x00;

            // 0x57 is used for the current profile, else 0x27 + ProfileID*0x10 (0x37 for profile
            // 1). APMode then overrides both.
            if (this.IsCurrentProfile)
                command = 0x57;
            else
                command = (byte)(0x27 + ((int)ProfileID) * 0x10);

            // Active profile will not write to EEPROM
            if (this.APMode)
                command = 0x67;

            ProfileAlloyOrigins60 profile = new ProfileAlloyOrigins60();

            if (this._setProfileDataHandler == null)
            {
                profile.Brightness = 0xff;
            }
            else
            {
                this._setProfileDataHandler(profile);
            }

            // Set after the handler runs, so any ProfileID the handler writes is replaced; ToBytes
            // later clamps it to at most 3.
            profile.ProfileID = (byte)ProfileID;

            byte[] buffer = device.CreateBuffer();

            InitCommand(buffer, command);

            buffer[9] = 1;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // IMPORTANT!!! ALWAYS VERIFY COMMAND!!! IF WRONG, THEN EXIT
            // WE SHOULDN'T WRITE EEPROM IF NOT!!
            if (!VerifyCommand(device, command))
                return;

            ZeroBuffer(buffer);

            // The buffer must hold at least 65 bytes. ToBytes fills nothing past index 22, so the
            // trailer at 63 and 64 overwrites only unused profile bytes 62 and 63.
            System.Array.Copy(profile.ToBytes(), 0, buffer, 1, 64);

            buffer[63] = 0xaa;
            buffer[64] = 0x55;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            InitCommand(buffer, 0x02);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // The result is not checked; Execute ends either way.
            VerifyCommand(device, 2);
        }
    }
}
