namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Runs an audio-service request on the device: the handler receives ExtraInfo.
    /// </summary>
    public class CMDMICDuoCastAPOCommand : CMDMICDuoCastCommandBase
    {
        public CMDMICDuoCastAPOCommand(HXCommandHandler handler)
        {
            Force = true;

            Handler = handler;
        }

        public DuoCastAPOCommandType Type { get; set; }

        public object ExtraInfo { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            Handler?.Invoke(this, ExtraInfo);
        }
    }
}
