namespace ValriRex.Macros
{
    /// <summary>
    /// Up to 0x020E the values equal the Windows mouse messages.
    /// </summary>
    public enum MouseAction
    {
        LeftDown = 0x0201,
        LeftUp = 0x0202,
        RightDown = 0x0204,
        RightUp = 0x0205,
        MiddleDown = 0x0207,
        MiddleUp = 0x0208,
        MouseWheel = 0x020A,
        XDown = 0x020B,
        XUp = 0x020C,
        WheelScrollToLeft = 0x020E,
        /// <summary>
        /// In this block Down is the odd value and Up the even value below it.
        /// </summary>
        X2Down = 0x0501,
        X2Up = 0x0500,
        X3Down = 0x0503,
        X3Up = 0x0502,
        X4Down = 0x0505,
        X4Up = 0x0504,
        X5Down = 0x0507,
        X5Up = 0x0506,
        X6Down = 0x0509,
        X6Up = 0x0508,
        X7Down = 0x050B,
        X7Up = 0x050A,
        X8Down = 0x050D,
        X8Up = 0x050C
    }
}
