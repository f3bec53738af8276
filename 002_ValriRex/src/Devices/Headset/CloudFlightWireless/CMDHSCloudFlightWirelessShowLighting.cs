/*
 * Declares a Flight wireless command that adds nothing to its base class.
 */
namespace ValriRex.Devices.Headset.CloudFlightWireless
{
    public class CMDHSCloudFlightWirelessShowLighting : CMDHSCloudFlightWirelessBase
    {
    }
}
