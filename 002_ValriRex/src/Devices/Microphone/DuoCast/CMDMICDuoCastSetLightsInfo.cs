namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Brightness (0..100) in byte 2 and the reversed LED order as 1 or 0 in byte 3.
    /// </summary>
    public class CMDMICDuoCastSetLightsInfo : CMDMICDuoCastCommandBase
    {
        public byte Brightness { get; set; }

        public bool ReverseLights { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendLights(device, LightsInfo, Brightness, ReverseLights ? (byte)0x01 : (byte)0x00);
        }
    }
}
