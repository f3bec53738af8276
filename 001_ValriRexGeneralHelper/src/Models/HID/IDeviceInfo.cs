namespace ValriRexGeneralHelper.Models.HID
{
    /// <summary>
    /// A detected device interface, named by its path.
    /// </summary>
    public interface IDeviceInfo
    {
        string DevicePath { get; }
    }
}
