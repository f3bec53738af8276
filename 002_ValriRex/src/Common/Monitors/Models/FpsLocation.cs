/*
 * Screen corners numbered by position, from TopLeft 0 to BottomRight 3.
 */
namespace ValriRex.Common.Monitors.Models
{
    public enum FpsLocation
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
}
