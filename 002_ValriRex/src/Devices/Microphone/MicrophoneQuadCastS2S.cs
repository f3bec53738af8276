namespace ValriRex.Devices.Microphone
{
    /// <summary>
    /// The edition with product ID 03F0:028C: same interfaces and reports as the QuadCast S, so it adds nothing.
    /// </summary>
    public class MicrophoneQuadCastS2S : MicrophoneQuadCastS
    {
    }
}
