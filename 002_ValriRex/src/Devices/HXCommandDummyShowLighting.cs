/*
 * Declares an abstract command type that adds nothing to HXCommandBase.
 */
namespace ValriRex.Devices
{
    public abstract class HXCommandDummyShowLighting : HXCommandBase { }
}
