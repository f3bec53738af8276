namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Cardioid is sent as 1 and omnidirectional as 2, the values the device reports.
    /// </summary>
    public class CMDMICDuoCastSetPolarPattern : CMDMICDuoCastCommandBase
    {
        public PolarPattern Pattern { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendAudio(device, SetPolarPatternCode, Pattern == PolarPattern.Omnidirectional ? (byte)0x02 : (byte)0x01);
        }
    }
}
