/*
 * Headset command type declaring only an empty constructor; it overrides nothing.
 */
namespace ValriRex.Devices.Headset
{
    public class CMDHSCloudAlphaSShowLighting : CMDHSCloudAlphaSBase
    {
        public CMDHSCloudAlphaSShowLighting()
        {
        }
    }
}
