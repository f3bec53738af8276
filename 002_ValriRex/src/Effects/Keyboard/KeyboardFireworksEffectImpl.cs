using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    /// <summary>
    /// Draws nothing. Each frame clears Result and reports success, whatever base.RunEffect
    /// returns; it ends as triggered after one cycle.
    /// </summary>
    public class KeyboardFireworksEffectImpl : KeyboardTriggerEffectImplBase
    {
        private List<LightingItem> _items;

        public KeyboardFireworksEffectImpl(KeyboardFireworksEffect item) : base(item)
        {
            _items = new List<LightingItem>();
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardFireworksEffectImpl((KeyboardFireworksEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }


        public override bool RunEffect()
        {
            base.RunEffect();
            


            Result.Clear();

            // Done once the cycle is over, so the engine removes this clone.
            if (this.TimePosition >= 1)
            {
                TriggerState = TriggerState.Triggered;
            }

            return true;
        }
    }
}
