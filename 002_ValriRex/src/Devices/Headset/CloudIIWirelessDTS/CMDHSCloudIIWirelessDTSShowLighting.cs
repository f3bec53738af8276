namespace ValriRex.Devices.Headset.CloudIIWirelessDTS
{
    /// <summary>
    /// Declares no members; this headset has no lighting.
    /// </summary>
    public class CMDHSCloudIIWirelessDTSShowLighting : CMDHSCloudIIWirelessDTSBase
    {
    }
}
