namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Gain is the device's gain byte (0x25..0x5D), sent unchanged.
    /// </summary>
    public class CMDMICDuoCastSetMicGain : CMDMICDuoCastCommandBase
    {
        public byte Gain { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendAudio(device, SetGainCode, Gain);
        }
    }
}
