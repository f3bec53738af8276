namespace ValriRex.Devices.Microphone.SoloCast
{
    /// <summary>
    /// Declares no members; the SoloCast lights only its mute LED, which the device drives itself.
    /// </summary>
    public class CMDMICSoloCastShowLighting : CMDMICSoloCastBase
    {
    }
}
