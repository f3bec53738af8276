/*
 * Sends a ring of light outward from the pressed key across the keyboard, once per trigger. The
 * first frame checks the trigger, sizes the largest radius from the keyboard's extent, fixes one
 * solid colour and copies every key of Item.Lightings. Later frames only grow the ring by
 * TimePosition and set each key's brightness from its distance behind the ring's edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardExplosionEffectImpl : KeyboardTriggerEffectImplBase
    {
        /// <summary>
        /// 0 until the first frame's setup. It is set to 1 before the trigger key is checked, so
        /// setup is never repeated, even for a rejected trigger.
        /// </summary>
        private int _state = 0;
        private int _count = 0;
        private float _currentRadius = 0;
        private float _maxRadius;
        private List<LightingItem> _items;

        public ColorItem Color { get; set; }

        public KeyboardExplosionEffectImpl(KeyboardExplosionEffect item) : base(item)
        {
            _items = new List<LightingItem>();
            Color = new ColorItem(item.Color);
        }

        public override bool RunEffect()
        {
            if (!base.RunEffect()) return false;
            


            Result.Clear();

            KeyboardExplosionEffect effect = (KeyboardExplosionEffect)Item;

            if (_state == 0)
            {
                if (TriggerX < 0 || TriggerY < 0)
                {
                    TriggerState = TriggerState.Triggered;
                    return false;
                }

                _state = 1;

                var selectedLightings = effect.Lightings.SafeClone();

                int minX = selectedLightings.Min(o => o.X);
                int maxX = selectedLightings.Max(o => o.X);

                int minY = selectedLightings.Min(o => o.Y);
                int maxY = selectedLightings.Max(o => o.Y);

                // The radius limit is the bounding-box diagonal, truncated, plus 11, so the
                // 10-unit-wide ring can pass every key. For example, keys spanning X 0 to 20 and Y
                // 0 to 5 give 20 + 11 = 31. An empty Lightings list makes Min throw.
                _maxRadius = (int)(Math.Sqrt(Math.Pow((minX - maxX), 2) + Math.Pow((minY - maxY), 2))) + 11;

                LightingItem lcItem = null;

                lock (effect.SelectedLightings)
                {
                    lcItem = effect.SelectedLightings.FirstOrDefault(o => o.X == TriggerX && o.Y == TriggerY);
                }

                if (lcItem == null || (effect.AllowSelection && lcItem.On == false))
                {
                    TriggerState = TriggerState.Triggered;
                    return false;
                }

                // The colour copy is cut down to one solid stop, holding either a random colour or
                // the pressed key's colour.
                if (Color.Type != ColorType.Solid)
                {
                    Color.Type = ColorType.Solid;
                }

                if (Color.Colors.Count != 1)
                {
                    Color.ClearStops();
                    Color.Add(new ColorStop() { Color = lcItem.Color });
                }

                if (Item.Color.IsRandom)
                {
                    Color.Colors[0].Color = Common.Color.RandomColor();
                }
                else
                {
                    Color.Colors[0].Color = lcItem.Color;
                }

                // Every key, selected or not, is drawn; only the pressed key has to be selected.
                foreach (var item in selectedLightings)
                {
                    _items.Add(item.Clone(false));
                }

                _currentRadius = 0;
            }


            var distance = 0d;

            int targetX;
            int targetY;

            _currentRadius = TimePosition * _maxRadius;

            foreach (var item in _items)
            {
                targetX = item.X - TriggerX;
                targetY = item.Y - TriggerY;

                distance = Math.Sqrt(targetX * targetX + targetY * targetY);

                if (distance > _currentRadius)
                {
                    item.On = false;
                    continue;
                }

                // This value is how far the key lags the ring's edge. Keys more than 10 behind are
                // dark, and the rest get alpha (10 - lag) / 10; radius 15 and a key 12 away give a
                // lag of 3 and alpha 0.7.
                distance = _currentRadius - distance;

                if (distance > 10)
                {
                    item.On = false;
                    continue;
                }

                item.On = true;
                distance = (10 - distance) / 10;

                item.Color = Color.Colors[0].Color.ColorWithAlpha(distance);
            }

            Result.AddRange(_items);


            if (this.TimePosition >= 1)
            {
                TriggerState = TriggerState.Triggered;
            }

            return true;
        }
        public override EffectImplBase Clone()
        {
            return new KeyboardExplosionEffectImpl((KeyboardExplosionEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }

}
