using ValriRex.Effects;
using ValriRex.Effects.Composite;

namespace ValriRex.Devices
{
    /// <summary>
    /// The composite device's effects: the looped composite effects of the preset, played over the
    /// lightings of the linked devices.
    /// </summary>
    public partial class SelviTecCompositeDevice : SelviTecDevice
    {
        /// <summary>
        /// Maps a composite effect to its implementation. An unknown Type returns null, and an item
        /// that is not a CompositeEffect throws InvalidCastException.
        /// </summary>
        public override EffectImplBase CreateEffect(EffectItemBase e)
        {
            EffectImplBase effectImpl = null;
            CompositeEffect eff = (CompositeEffect)e;

            switch (eff.Type)
            {
                case CompositeEffectType.LoopedBreathing:
                    effectImpl = new CompositeBreathingEffectImpl((CompositeBreathingEffect)eff);
                    break;
                case CompositeEffectType.LoopedConfetti:
                    effectImpl = new CompositeConfettiEffectImpl((CompositeConfettiEffect)eff);
                    break;
                case CompositeEffectType.LoopedSolid:
                    effectImpl = new CompositeSolidEffectImpl((CompositeSolidEffect)eff);
                    break;
                case CompositeEffectType.LoopedTwilight:
                    effectImpl = new CompositeTwilightEffectImpl((CompositeTwilightEffect)eff);
                    break;
                case CompositeEffectType.LoopedSun:
                    // The sun implementation takes the CompositeEffect as it is, with no cast to a
                    // subtype.
                    effectImpl = new CompositeSunEffectImpl(eff);
                    break;
                case CompositeEffectType.LoopedCycle:
                    effectImpl = new CompositeCycleEffectImpl((CompositeCycleEffect)eff);
                    break;
            }
            return effectImpl;
        }
    }
}
