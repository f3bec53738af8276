using ValriRex.Common.Devices;

namespace ValriRex.Devices.Microphone
{
    /// <summary>
    /// The white QuadCast 2 S: same interfaces and reports, white colour skin.
    /// </summary>
    public class MicrophoneQuadCastSWhite2S : MicrophoneQuadCastS
    {
        public MicrophoneQuadCastSWhite2S()
        {
            ColorSkin = ColorSkins.WhiteWhite;
        }
    }
}
