namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// The device takes sidetone on as 1 and muted as 0, as its sidetone report carries it.
    /// </summary>
    public class CMDMICDuoCastSetSidetone : CMDMICDuoCastCommandBase
    {
        public bool Muted { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendAudio(device, SetSidetoneCode, Muted ? (byte)0x00 : (byte)0x01);
        }
    }
}
