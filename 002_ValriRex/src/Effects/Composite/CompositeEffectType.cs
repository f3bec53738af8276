namespace ValriRex.Effects.Composite
{
    /// <summary>
    /// Values are stored as a single byte, so existing numbers must not change or saved data will
    /// load as the wrong effect.
    /// </summary>
    public enum CompositeEffectType
    {
        LoopedBreathing = 0,
        LoopedConfetti = 1,
        LoopedSolid = 2,
        LoopedTwilight = 3,
        LoopedSun = 4,
        LoopedCycle = 5,
    }
}
