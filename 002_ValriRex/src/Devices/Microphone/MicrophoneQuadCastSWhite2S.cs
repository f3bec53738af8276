using ValriRex.Common.Devices;

namespace ValriRex.Devices.Microphone
{
    /// <summary>
    /// The white edition with product ID 03F0:068C: same interfaces and reports, white colour skin.
    /// </summary>
    public class MicrophoneQuadCastSWhite2S : MicrophoneQuadCastS
    {
        public MicrophoneQuadCastSWhite2S()
        {
            ColorSkin = ColorSkins.WhiteWhite;
        }
    }
}
