namespace ValriRex.Devices.UVC
{
    /// <summary>
    /// Inside ValriRex.Devices.UVC, the simple name Common binds to this enum rather than to the
    /// ValriRex.Common namespace.
    /// </summary>
    public enum Common
    {
        AdjustmentCheck
    }
}
