namespace ValriRex.Devices.Microphone.DuoCast
{
    public class CMDMICDuoCastSetHighPass : CMDMICDuoCastCommandBase
    {
        public bool On { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // 0x01 turns the high-pass filter on, 0x00 turns it off.
            SendAudio(device, SetHighPassCode, On ? (byte)0x01 : (byte)0x00);
        }
    }
}
