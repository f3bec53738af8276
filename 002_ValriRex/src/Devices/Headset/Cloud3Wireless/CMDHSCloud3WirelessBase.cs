/*
 * Groups the Cloud3 wireless commands under HXCommandBase without adding any members.
 */
namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    public class CMDHSCloud3WirelessBase : HXCommandBase
    {
    }
}
