/*
 * Crosshair shapes numbered by position, from CenterPoint 0 to Circular 3.
 */
namespace ValriRex.Common.Monitors.Models
{
    public enum CrosshairConfigure
    {
        CenterPoint,
        Cross,
        CrossBorder,
        Circular,
    }
}
