namespace ValriRex.Devices.Universals.Models
{
    /// <summary>
    /// Byte 53 of the device information, with bit 7 (wireless) removed.
    /// </summary>
    public enum ProductCategories : byte
    {
        Mouse = 0x01,
        Keyboard,
    }

    /// <summary>
    /// Byte 50 of the device information, kept as read.
    /// </summary>
    public enum DeviceModes : byte
    {
    }

    /// <summary>
    /// Byte 49 of the device information, kept as read.
    /// </summary>
    public enum HidSourceState : byte
    {
        Normal,
    }

    /// <summary>
    /// Byte 55 of the device information, kept as read.
    /// </summary>
    public enum McuVendors : byte
    {
    }
}
