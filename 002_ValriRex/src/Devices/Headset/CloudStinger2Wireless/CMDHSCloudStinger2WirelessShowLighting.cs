namespace ValriRex.Devices.Headset.CloudStinger2Wireless
{
    /// <summary>
    /// Declares no members; this headset has no lighting.
    /// </summary>
    public class CMDHSCloudStinger2WirelessShowLighting : CMDHSCloudStinger2WirelessBase
    {
    }
}
