/*
 * Color skin choices: positions give 0 to 8, then TTT jumps to 16, so Naruto is 18 and Itachi 19.
 */
namespace ValriRex.Common.Devices
{
    public enum ColorSkins
    {
        BlackBlack,
        WhiteWhite,
        BlackRed,
        BlackBlue,
        BlackGreen,
        WhitePink,
        WhiteBlue,
        WhiteGreen,
        GrayGreen,

        TTT = 16,
        AimLabs = 17,
        Naruto,
        Itachi

    }

}
