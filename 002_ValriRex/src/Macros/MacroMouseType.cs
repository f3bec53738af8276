namespace ValriRex.Macros
{
    /// <summary>
    /// Left is 0, the default value. Reordering changes the stored values.
    /// </summary>
    public enum MacroMouseType
    {
        Left,
        Right,
        Wheel,
        Button4,
        Button5,
        ScrollUp,
        ScrollDown
    }
}
