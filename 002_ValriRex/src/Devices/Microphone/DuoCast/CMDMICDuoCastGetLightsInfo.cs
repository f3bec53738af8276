namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Asks the lights controller for its brightness and LED order.
    /// </summary>
    public class CMDMICDuoCastGetLightsInfo : CMDMICDuoCastCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendLights(device, LightsGetInfo);
        }
    }
}
