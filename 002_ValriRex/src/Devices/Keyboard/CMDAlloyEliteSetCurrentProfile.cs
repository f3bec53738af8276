namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Selects the active profile with its LED intensity (0 to 100) and whether the app drives the
    /// lighting (EP3Enabled). Profile 3 unless the caller changes ProfileID.
    /// </summary>
    public sealed class CMDAlloyEliteSetCurrentProfile : CMDAlloyEliteBase
    {
        public bool EP3Enabled { get; set; }
        public byte Intensity { get; set; }

        public CMDAlloyEliteSetCurrentProfile()
        {
            Type = AlloyEliteCommandType.SetCurrentProfile;
            ProfileID = 3;
            Intensity = 100;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte)Type;
            buffer[2] = BoardProfileID;
            buffer[3] = (byte)(EP3Enabled ? 1 : 0);
            buffer[4] = Intensity;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
        }
    }
}
