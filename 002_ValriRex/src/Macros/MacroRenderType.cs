namespace ValriRex.Macros
{
    /// <summary>
    /// None is 0, the value an unset field holds.
    /// </summary>
    public enum MacroRenderType
    {
        None,
        Single,
        Keyboard,
        Mouse
    }
}
