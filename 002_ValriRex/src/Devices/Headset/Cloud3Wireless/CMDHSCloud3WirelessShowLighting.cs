/*
 * Declares a Cloud3 wireless command that adds nothing to its base class.
 */
namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    public class CMDHSCloud3WirelessShowLighting : CMDHSCloud3WirelessBase
    {
    }
}
