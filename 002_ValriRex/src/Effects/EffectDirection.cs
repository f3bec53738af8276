namespace ValriRex.Effects
{
    /// <summary>
    /// Direction of moving effects. Stored as a byte (Swipe, Wave, Pulse) or an Int32 (Stacking),
    /// so existing numbers must not change.
    /// </summary>
    public enum EffectDirection
    {
        Any = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4,
    }
}
