/*
 * Declares an Alpha wireless command that adds nothing to its base class.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessShowLighting : CMDHSCloudAlphaWirelessBase
    {
    }
}
