using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    /// <summary>
    /// Draws nothing. Each frame clears Result and reports success, whatever base.RunEffect
    /// returns.
    /// </summary>
    public class KeyboardFireworksEffectImpl : KeyboardTriggerEffectImplBase
    {
        private List<LightingItem> _items;

        public KeyboardFireworksEffectImpl(KeyboardFireworksEffect item) : base(item)
        {
            _items = new List<LightingItem>();
        }


        public override bool RunEffect()
        {
            base.RunEffect();
            


            Result.Clear();

            

            return true;
        }
    }
}
