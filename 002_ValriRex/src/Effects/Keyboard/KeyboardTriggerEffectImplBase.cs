/*
 * Common base type for keyboard trigger effect implementations; it adds nothing to
 * TriggerEffectImplBase.
 */
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public abstract class KeyboardTriggerEffectImplBase : TriggerEffectImplBase
    {
        public KeyboardTriggerEffectImplBase(EffectItemBase item) : base(item)
        {
        }
    }
}
