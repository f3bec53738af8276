namespace ValriRex.Devices.Microphone
{
    /// <summary>
    /// The QuadCast 2 S: same interfaces and reports as the QuadCast S, so it adds nothing.
    /// </summary>
    public class MicrophoneQuadCastS2S : MicrophoneQuadCastS
    {
    }
}
