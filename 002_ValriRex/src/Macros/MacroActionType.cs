namespace ValriRex.Macros
{
    /// <summary>
    /// Members are numbered from 0 in order, and None is the default.
    /// </summary>
    public enum MacroActionType
    {
        None,
        MouseLBDown,
        MouseLBUp,
        MouseRBDown,
        MouseRBUp,
        MouseMiddleBDown,
        MouseMiddleBUp,
        MouseEasybuttonBDown,
        MouseEasybuttonBUp,
        MouseWheel
    }
}
