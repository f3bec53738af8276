using ValriRex.Common;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// The Windows messages a recorded macro step keeps in MacroItem.Action (the hook's view of
    /// the event), as the keyboard commands compare them.
    /// </summary>
    public static class MouseHook
    {
        public enum WM : uint
        {
            KEYDOWN = 0x0100,
            KEYUP = 0x0101,
            SYSKEYDOWN = 0x0104,
            SYSKEYUP = 0x0105,
            LBUTTONDOWN = 0x0201,
            LBUTTONUP = 0x0202,
            RBUTTONDOWN = 0x0204,
            RBUTTONUP = 0x0205,
            MBUTTONDOWN = 0x0207,
            MBUTTONUP = 0x0208,
            MOUSEWHEEL = 0x020A,
            XBUTTONDOWN = 0x020B,
            XBUTTONUP = 0x020C,
        }
    }

    public static class KeyboardDefines
    {
        public const int WM_KEYDOWN = (int)MouseHook.WM.KEYDOWN;
        public const int WM_SYSKEYDOWN = (int)MouseHook.WM.SYSKEYDOWN;
    }

    public static class MouseDefines
    {
        public const int WM_LBUTTONDOWN = (int)MouseHook.WM.LBUTTONDOWN;
        public const int WM_LBUTTONUP = (int)MouseHook.WM.LBUTTONUP;
        public const int WM_RBUTTONDOWN = (int)MouseHook.WM.RBUTTONDOWN;
        public const int WM_RBUTTONUP = (int)MouseHook.WM.RBUTTONUP;
        public const int WM_MBUTTONDOWN = (int)MouseHook.WM.MBUTTONDOWN;
        public const int WM_MBUTTONUP = (int)MouseHook.WM.MBUTTONUP;
    }

    public static class MouseDefinesEx
    {
        public const int WM_MOUSEWHEEL = (int)MouseHook.WM.MOUSEWHEEL;
        public const int WM_XBUTTONDOWN = (int)MouseHook.WM.XBUTTONDOWN;
        public const int WM_XBUTTONUP = (int)MouseHook.WM.XBUTTONUP;
    }

    /// <summary>
    /// Actions of built-in keyboard macro steps (MacroItem.Action).
    /// </summary>
    public static class DataActionType
    {
        public const int KeyDown = (int)MouseHook.WM.KEYDOWN;
        public const int KeyUp = (int)MouseHook.WM.KEYUP;
        public const int SysKeyDown = (int)MouseHook.WM.SYSKEYDOWN;
        public const int SysKeyUp = (int)MouseHook.WM.SYSKEYUP;
    }

    /// <summary>
    /// Keyboard actions of a macro read back from a device, the same messages a recorded macro
    /// holds, so the macro can be written again unchanged.
    /// </summary>
    public enum MacroKeyType
    {
        KeyDown = (int)MouseHook.WM.KEYDOWN,
        KeyUp = (int)MouseHook.WM.KEYUP,
        SysKeyDown = (int)MouseHook.WM.SYSKEYDOWN,
    }

    /// <summary>
    /// Mouse actions of a macro read back from a device; the two side buttons share Other and are
    /// told apart by MacroItem.Data.
    /// </summary>
    public enum MacroMouseButton
    {
        LeftDown = (int)MouseHook.WM.LBUTTONDOWN,
        LeftUp = (int)MouseHook.WM.LBUTTONUP,
        RightDown = (int)MouseHook.WM.RBUTTONDOWN,
        RightUp = (int)MouseHook.WM.RBUTTONUP,
        MiddleDown = (int)MouseHook.WM.MBUTTONDOWN,
        MiddleUp = (int)MouseHook.WM.MBUTTONUP,
        Wheel = (int)MouseHook.WM.MOUSEWHEEL,
        OtherDown = (int)MouseHook.WM.XBUTTONDOWN,
        OtherUp = (int)MouseHook.WM.XBUTTONUP,
    }

    /// <summary>
    /// Keyboard functions that are not plain keys. ShowingLaptop is function 2 of the list, a
    /// code no HID key uses.
    /// </summary>
    public static class KeyboardFunctionType
    {
        public const KeyCode ShowingLaptop = (KeyCode)2;
    }
}
