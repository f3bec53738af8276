// Stand-in for the outside audio toolbox (Libs.NGeniousAudio.Toolbox): the DSP mode, EQ filter and
// EQ band types the program hands to its APO layer. Values follow ValriRex.Devices.APO.
namespace Libs.NGeniousAudio.Toolbox
{
    public enum DSP_MODE
    {
        DSP_MODE_UNSET = 0,
        DSP_MODE_MOVIE = 1,
        DSP_MODE_MUSIC = 2,
        DSP_MODE_VOICE = 3,
        DSP_MODE_GAME = 4,
    }

    public enum EQ_FILTER
    {
        EQ_FILTER_PEAKING = 0,
        EQ_FILTER_LOW_SHELF = 1,
        EQ_FILTER_HIGH_SHELF = 2,
        EQ_FILTER_LOW_PASS = 3,
        EQ_FILTER_HIGH_PASS = 4,
        EQ_FILTER_ALL_PASS = 5,
    }

    public struct EQ_BAND_SETTING
    {
        public EQ_FILTER eFilterType;
        public float fGain;
        public float fQ;
        public uint uCentFreq;
    }
}
