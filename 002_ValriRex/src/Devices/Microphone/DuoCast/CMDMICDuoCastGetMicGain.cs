namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Asks for the microphone gain; the answer arrives as input report 66 0x88.
    /// </summary>
    public class CMDMICDuoCastGetMicGain : CMDMICDuoCastCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendAudio(device, 0x88);
        }
    }
}
