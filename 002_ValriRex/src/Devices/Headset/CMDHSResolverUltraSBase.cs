/*
 * Empty abstract base for the ResolverUltra headset commands; it adds nothing to HXCommandBase.
 */
namespace ValriRex.Devices.Headset
{
    public abstract class CMDHSResolverUltraSBase : HXCommandBase
    {
        protected CMDHSResolverUltraSBase()
        {
        }
    }
}
