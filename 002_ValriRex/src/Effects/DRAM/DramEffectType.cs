namespace ValriRex.Effects.DRAM
{
    /// <summary>
    /// Values are stored as a single byte, so existing numbers must not change or saved data will
    /// load as the wrong effect.
    /// </summary>
    public enum DramEffectType
    {
        LoopedSolid = 0,
        LoopedBounce = 1,
        LoopedBreathing = 2,
        LoopedCycle = 3,
        LoopedBlink = 4,
        LoopedHeartbeat = 5,
        LoopedRainbow = 6,
        LoopedComet = 7,
    }
}
