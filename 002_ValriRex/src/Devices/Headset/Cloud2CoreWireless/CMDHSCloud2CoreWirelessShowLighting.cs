/*
 * Declares a command type that adds no members to its base class.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessShowLighting : CMDHSCloud2CoreWirelessBase
    {
    }
}
