/*
 * Abstract base for these headset commands; declares only a protected constructor.
 */
namespace ValriRex.Devices.Headset
{
    public abstract class CMDHSCloudAlphaSBase : HXCommandBase
    {
        protected CMDHSCloudAlphaSBase()
        {
        }
    }
}
