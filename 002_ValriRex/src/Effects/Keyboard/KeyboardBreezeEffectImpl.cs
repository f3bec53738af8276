/*
 * Adds no drawing of its own: RunEffect is not overridden, so EffectImplBase renders it, and Clone
 * copies the effect item and keeps DeviceModel.
 */
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardBreezeEffectImpl : EffectImplBase
    {
        public KeyboardBreezeEffectImpl(KeyboardBreezeEffect item) : base(item)
        {
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardBreezeEffectImpl((KeyboardBreezeEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
