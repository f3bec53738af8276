/*
 * Declares an abstract base for these commands that adds nothing to HXCommandBase.
 */
namespace ValriRex.Devices.Headset.CloudFlightWireless
{
    public abstract class CMDHSCloudFlightWirelessBase : HXCommandBase
    {
    }
}
