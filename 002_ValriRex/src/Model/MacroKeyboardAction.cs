namespace ValriRex.Model
{
    /// <summary>
    /// Keyboard macro actions: the window messages a recorded MacroItem.Action holds.
    /// </summary>
    public enum MacroKeyboardAction
    {
        DOWN = 0x100,
        UP = 0x101,
        SYSKEYDOWN = 0x104,
        SYSKEYUP = 0x105,
    }
}
