/*
 * Lights the pressed key alone and fades it in and out over one cycle, then ends the trigger. The
 * first frame picks the key and the colour; every later frame only sets the brightness.
 */
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardFadeEffectImpl : KeyboardTriggerEffectImplBase
    {

        private int _state;
        private int _position;

        private List<LightingItem> _items;

        public KeyboardFadeEffectImpl(KeyboardFadeEffect item) : base(item)
        {
            _items = new List<LightingItem>();
        }

        public Common.Color Color { get; set; }

        public override EffectImplBase Clone()
        {
            return new KeyboardFadeEffectImpl((KeyboardFadeEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override bool RunEffect()
        {
            if (!base.RunEffect()) return false;
            


            Result.Clear();

            KeyboardFadeEffect effect = (KeyboardFadeEffect)Item;

            if (_state == 0)
            {
                // Setup runs once, even when the key check below rejects the trigger. Negative
                // trigger coordinates are not tested separately and simply find no key.
                _state = 1;
                LightingItem lcItem = null;

                lock(effect.SelectedLightings)
                {
                    lcItem = effect.SelectedLightings.FirstOrDefault(o => o.X == TriggerX && o.Y == TriggerY);
                }

                

                if (lcItem == null || (effect.AllowSelection && lcItem.On == false))
                {
                    TriggerState = TriggerState.Triggered;
                    return false;
                }

                // Step is set on the effect's own selected item, not on a copy, before that item
                // is cloned.
                lcItem.Step = 20;

                var item = lcItem.Clone(true);

                if (Item.Color.IsRandom)
                {
                    Color = Common.Color.RandomColor();
                }
                else
                {
                    Color = item.Color;
                }
                

                _items.Add(item);
            }

            // Brightness follows a triangle from 0 to 1 and back: TimePosition 0.25 and 0.75 give
            // 0.5, and 0.5 gives full brightness.
            var trackBarNormal = this.TimePosition;

            if (trackBarNormal > 0.5)
            {
                trackBarNormal = 1 - trackBarNormal;
            }

            trackBarNormal /= 0.5f;

            foreach (var item in _items)
            {
                item.Color = Color.ColorWithAlpha(trackBarNormal);
                Result.Add(item);
            }

            if (this.TimePosition >= 1)
            {
                TriggerState = TriggerState.Triggered;
            }

            return true;
        }
    }
}
