namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Returns the lights controller to its factory lighting.
    /// </summary>
    public class CMDMICDuoCastResetLights : CMDMICDuoCastCommandBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            SendLights(device, LightsReset);
        }
    }
}
