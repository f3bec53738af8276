using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    /// <summary>
    /// Adds no behaviour of its own; frames come from EffectImplBase.
    /// </summary>
    public class KeyboardBreezeEffectImpl : EffectImplBase
    {
        public KeyboardBreezeEffectImpl(KeyboardBreezeEffect item) : base(item)
        {
        }
    }
}
