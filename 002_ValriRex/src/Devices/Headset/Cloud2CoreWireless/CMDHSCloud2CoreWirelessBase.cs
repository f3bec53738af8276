namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    /// <summary>
    /// A base class for all operations.
    /// </summary>
    public class CMDHSCloud2CoreWirelessBase : HXCommandBase
    {
    }
}
