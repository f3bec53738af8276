namespace ValriRex.Devices.Universals.Commoms
{
    /// <summary>
    /// Report IDs written in byte 0 of every command. The battery request is AAH (see
    /// BatteryInfoPayload); the others are numbered around it in declaration order.
    /// </summary>
    public enum RequestReports : byte
    {
        Device = 0xA8,
        CurrentProfile,
        Battery,
        Connection,
        MouseDPI,
        MouseSensor,
        KeyAssignment,
        MacroAssignment,
        LightingBrightness,
        LightingDirect,
        LightingPreset,
        Bootloader,
    }

    /// <summary>
    /// Report IDs in byte 0 of the input reports. A reply carries the ID of the request it answers;
    /// Acknowledge and Notification sit just below and above them.
    /// </summary>
    public enum ResponseReports : byte
    {
        Acknowledge = 0xA7,
        Device,
        CurrentProfile,
        Battery,
        Connection,
        Notification,
    }

    /// <summary>
    /// Byte 1 of a Notification report.
    /// </summary>
    public enum NotificationType : byte
    {
        KeyPress = 0x01,
        MouseDpi,
        BatteryStatus,
        WirelessStatus,
        SleepStatus,
    }

    /// <summary>
    /// Result byte of an Acknowledge report: [2] acked report ID, [3] acked sub-report ID,
    /// [4] this result.
    /// </summary>
    public enum AckResult : byte
    {
        Success = 0x00,
        Failure = 0x01,
    }
}
