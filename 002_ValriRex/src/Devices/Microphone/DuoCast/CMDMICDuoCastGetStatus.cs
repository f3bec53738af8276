namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Asks for the microphone mute status; the answer arrives as input report 66 0x86.
    /// </summary>
    public class CMDMICDuoCastGetStatus : CMDMICDuoCastCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendAudio(device, 0x86);
        }
    }
}
