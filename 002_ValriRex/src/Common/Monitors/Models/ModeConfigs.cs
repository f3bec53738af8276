/*
 * Display mode presets numbered by position, from OsdGaming 0 to OsdCustomRGB 7.
 */
namespace ValriRex.Common.Monitors.Models
{
    public enum ModeConfigs
    {
        OsdGaming,
        OsdStandard,
        OsdWarm,
        OsdCool,
        OsdCinema,
        OsdNative,
        OsdVivid,
        OsdCustomRGB
}
}
