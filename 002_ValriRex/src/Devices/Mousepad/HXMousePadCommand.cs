namespace ValriRex.Devices.Mousepad
{
    /// <summary>
    /// Common base for mousepad commands. It adds no members of its own.
    /// </summary>
    public abstract class HXMousePadCommand : HXCommandBase
    {
    }
}
