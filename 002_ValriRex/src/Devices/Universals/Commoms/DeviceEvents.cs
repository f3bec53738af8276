namespace ValriRex.Devices.Commons
{
    /// <summary>
    /// Byte 0 of a device event report.
    /// </summary>
    public enum DeviceEvents : byte
    {
        Setting,
    }

    /// <summary>
    /// Byte 1 of a device event report.
    /// </summary>
    public enum DeviceEventStatus : byte
    {
        Done,
    }
}
