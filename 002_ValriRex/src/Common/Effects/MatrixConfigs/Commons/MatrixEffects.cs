/*
 * Matrix effect kinds numbered by position: ScreenMirror 0, VideoCapture 1.
 */
namespace ValriRex.Common.Effects.MatrixConfigs.Commons
{
    public enum MatrixEffects
    {
        ScreenMirror,
        VideoCapture,
    }
}
