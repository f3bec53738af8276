/*
 * A one-shot trigger effect for mouse lightings. The constructor picks a colour from the item's
 * stops using the item's own ColorIndex and then advances it, so each new instance takes the next
 * stop. The first RunEffect snapshots the chosen lightings, setting the picked colour on them in
 * random mode. Every frame then draws that snapshot with alpha rising to 1 at mid-cycle and
 * falling back. The state becomes Triggered after a frame whose time position is 1 or more.
 */
using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Mouse
{
    class MouseTriggerDPIEffectImpl : MouseTriggerImplBase
    {
        /// <summary>
        /// 0 until the first frame has captured _items, then 1.
        /// </summary>
        int _state;
        int _position;
        /// <summary>
        /// Lightings captured on the first frame and reused on every later frame.
        /// </summary>
        List<LightingItem> _items;
        public Color Color { get; set; }

        public MouseTriggerDPIEffectImpl(EffectItemBase item)
            : base(item)
        {
            _items = new System.Collections.Generic.List<LightingItem>();
            var e = (MouseTriggerDPIEffect)item;

            lock (e.Color)
            {
                // ColorIndex lives on the effect item, so every instance built from that item
                // shares it; it is wrapped here under the item's colour lock.
                if (e.ColorIndex >= e.Color.Colors.Count)
                {
                    e.ColorIndex = 0;
                }

                Color = e.Color.Colors[e.ColorIndex].Color;
                e.ColorIndex++;

                // In random mode the stop colour is replaced, but the index has still advanced.
                if (e.Color.IsRandom)
                {
                    Color = Color.RandomColor();
                }
            }
        }

        public override bool RunEffect()
        {
            if(!base.RunEffect()) return false;

            Result.Clear();

            var effect = (MouseEffect)this.Item;

            if (_state == 0)
            {
                _state = 1;

                foreach (var l in this.Item.SelectedLightings.SafeClone())
                {
                    if (l.On == true || !effect.AllowSelection)
                    {
                        _items.Add(l.Clone(false));

                        if (effect.Color.IsRandom)
                        {
                            _items[_items.Count - 1].Color = this.Color;
                        }
                    }
                }
            }

            double timePos = this.TimePosition;

            if (timePos > 0.5)
            {
                timePos = 1 - timePos;
            }

            // Scale the folded time from [0, 0.5] to [0, 1]: t = 0.25 and t = 0.75 both give alpha
            // 0.5.
            timePos = (timePos / 0.5);

            foreach (var item in _items)
            {
                var clone = item.Clone(true);
                clone.Color = item.Color.ColorWithAlpha(timePos);
                Result.Add(clone);
            }

            if (this.TimePosition >= 1)
            {
                this.TriggerState = TriggerState.Triggered;
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            // Passes the same item rather than a clone, so building the copy advances ColorIndex
            // again and the copy gets the next colour.
            return new MouseTriggerDPIEffectImpl((MouseTriggerDPIEffect)this.Item) { DeviceModel = this.DeviceModel };
        }
    }
}
