namespace ValriRex.Devices.Headset.CloudMIXBuds
{
    /// <summary>
    /// Declares no members; the earbuds have no lighting.
    /// </summary>
    public class CMDHSCloudMIXBudsShowLighting : CMDHSCloudMIXBudsBase
    {
    }
}
