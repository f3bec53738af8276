namespace ValriRex.Macros
{
    /// <summary>
    /// The values equal the Windows key messages WM_KEYDOWN, WM_KEYUP, WM_SYSKEYDOWN and
    /// WM_SYSKEYUP.
    /// </summary>
    public enum KeyboardAction
    {
        KeyDown = 0x0100,
        KeyUp = 0x0101,
        SysKeyDown = 0x0104,
        SysKeyUp = 0x0105
    }
}
