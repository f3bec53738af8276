/*
 * Adds no drawing of its own: RunEffect is not overridden, so EffectImplBase renders it, and Clone
 * copies the effect item and keeps DeviceModel.
 */
using ValriRex.Common;
using ValriRex.Effects.Keyboard;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardFrostEffectImpl: EffectImplBase
    {
        public KeyboardFrostEffectImpl(KeyboardFrostEffect item) : base(item)
        {
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardFrostEffectImpl((KeyboardFrostEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
