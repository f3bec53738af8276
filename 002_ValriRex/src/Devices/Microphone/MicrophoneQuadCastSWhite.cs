using ValriRex.Common.Devices;

namespace ValriRex.Devices.Microphone
{
    /// <summary>
    /// The white edition (03F0:048C): same interfaces and reports, white colour skin.
    /// </summary>
    public class MicrophoneQuadCastSWhite : MicrophoneQuadCastS
    {
        public MicrophoneQuadCastSWhite()
        {
            ColorSkin = ColorSkins.WhiteWhite;
        }
    }
}
