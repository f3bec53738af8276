namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Asks for the sidetone state; the answer arrives as input report 66 0x89.
    /// </summary>
    public class CMDMICDuoCastGetSidetone : CMDMICDuoCastCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendAudio(device, 0x89);
        }
    }
}
