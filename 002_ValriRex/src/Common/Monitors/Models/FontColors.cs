/*
 * Font color choices numbered by position, from White 0 to Black 7.
 */
namespace ValriRex.Common.Monitors.Models
{
    public enum FontColors
    {
        White,
        Red,
        Green,
        Blue,
        Yellow,
        Purple,
        Orange,
        Black,
    }
}
