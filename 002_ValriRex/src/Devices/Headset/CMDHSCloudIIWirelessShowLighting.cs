/*
 * Empty command type, supplied as the second generic argument of HeadsetCloudIIWireless's base
 * class.
 */
using ValriRex.Model;

namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudIIWirelessShowLighting : CMDHSCloudIIWirelessBase
    {
    }
}
