namespace ValriRex.Model
{
    /// <summary>
    /// Default is 0, the value an unset assignment holds.
    /// </summary>
    public enum AssignmentType
    {
        Default,
        KeyboardFunction,
        MouseFunction,
        Multimedia,
        Macro,
        WindowsShortcut,
        Open,
        Disabled,
        FNKey,
        FunctionLock
    }
}
