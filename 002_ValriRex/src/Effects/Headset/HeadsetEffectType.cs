namespace ValriRex.Effects.Headset
{
    /// <summary>
    /// Headsets run no lighting effects of their own, so an effect has no type yet.
    /// </summary>
    public enum HeadsetEffectType
    {
        NoneEffect = 0,
    }
}
