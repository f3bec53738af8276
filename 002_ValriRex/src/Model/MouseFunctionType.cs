namespace ValriRex.Model
{
    public enum MouseFunctionType
    {
        /// <summary>
        /// None is 0; later members count up, so inserting one renumbers them.
        /// </summary>
        None = 0,
        Left,
        Right,
        Middle,
        Previous,
        Forward,
        DoubleClick,
        ScrollUp,
        ScrollDown,
        TiltL,
        TiltR,
        DPI,
        DPIIncrease,
        DPIDecrease
    }
}
