namespace ValriRex.Devices.Microphone.SoloCast
{
    public class CMDMICSoloCastGetMuteStatus : CMDMICSoloCastBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // The answer arrives as an input report, read by MicrophoneSoloCast.
            Send(device, GetMuteCode);
        }
    }
}
