namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Asks for the high-pass filter state; the answer arrives as input report 66 0x87.
    /// </summary>
    public class CMDMICDuoCastGetHighPass : CMDMICDuoCastCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendAudio(device, 0x87);
        }
    }
}
