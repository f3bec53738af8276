namespace ValriRex.Devices.Universals.Models
{
    /// <summary>
    /// Low nibble of a macro action's trigger byte.
    /// </summary>
    public enum PressActions : byte
    {
        Pressed,
        Released,
    }

    public enum PlayActions : byte
    {
        PlayOnce,
        PlayMultiple,
        ToogleContinuously,
        WhileKeyPressed,
    }
}
