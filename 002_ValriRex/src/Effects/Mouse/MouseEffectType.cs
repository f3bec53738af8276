namespace ValriRex.Effects.Mouse
{
    /// <summary>
    /// Stored as the first byte of a serialized mouse effect (see MouseEffect.CreateEffect).
    /// </summary>
    public enum MouseEffectType : byte
    {
        LoopedBreathing,
        LoopedCycle,
        LoopedSolid,
        LoopedWave,
        LoopedPulse,
        TriggeredFade,
        TriggeredDPI,
    }
}
