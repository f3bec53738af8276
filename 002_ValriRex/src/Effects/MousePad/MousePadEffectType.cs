namespace ValriRex.Effects.MousePad
{
    /// <summary>
    /// Stored as the first byte of a serialized mouse pad effect (see MousePadEffect.CreateEffect).
    /// </summary>
    public enum MousePadEffectType : byte
    {
        LoopedBreathing,
        LoopedCycle,
        LoopedSolid,
        LoopedWave,
        LoopedPulse,
        TriggeredMouse,
    }
}
