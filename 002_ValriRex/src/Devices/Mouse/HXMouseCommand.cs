namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Common base for mouse commands. It adds no members of its own.
    /// </summary>
    public abstract class HXMouseCommand : HXCommandBase
    {
    }
}
