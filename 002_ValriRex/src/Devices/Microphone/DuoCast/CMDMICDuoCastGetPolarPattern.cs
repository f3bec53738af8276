namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Asks for the polar pattern; the answer arrives as input report 66 0x85.
    /// </summary>
    public class CMDMICDuoCastGetPolarPattern : CMDMICDuoCastCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendAudio(device, 0x85);
        }
    }
}
