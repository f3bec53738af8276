/*
 * Renders a breathing pulse on DRAM lighting: every item gets the effect's solid colour, with an
 * alpha that ramps up over one cycle and down over the next. Brightness is clamped between a floor
 * set by Depth and the global DRAM brightness setting. No selection or On check is applied to the
 * items.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Model;
using System;
using System.Collections.Generic;

namespace ValriRex.Effects.DRAM
{
    public class DramBreathingEffectImpl : EffectImplBase
    {
        /// <summary>
        /// 0 on rising cycles and 1 on falling ones; toggled at each cycle end.
        /// </summary>
        private int state;

        public DramBreathingEffectImpl(EffectItemBase item) : base(item)
        {

        }

        public override bool RunEffect()
        {
            if (Item != null)
            {
                // Starts the clock on the first frame if it has not been set yet.
                if (Timing == 0)
                {
                    Timing = DateTime.Now.Ticks;
                }
            }

            base.RunEffect();

            Result.Clear();

            float tp = TimePosition;

            if(state == 1)
            {
                // Falling cycles run the ramp backwards.
                tp = (1 - tp);
            }

            List<LightingItem> copy = Item.Lightings.SafeClone();

            // Quarter sine wave: tp 0 gives 0 and tp 1 gives 1.
            double bright = Math.Sin(tp / 2f * Math.PI);

            DramBreathingEffect effect = (DramBreathingEffect)Item;

            int max = Settings.Instance.DramBrightness;
            // Uses integer arithmetic. With DramBrightness 80 and Depth 25 the floor is 80*25/100
            // = 20, so brightness stays within 0.2..0.8.
            int min = max * effect.Depth / 100;

            if (bright < min/100d)
            {
                bright = min/100d;
            }

            if(bright > max/100d)
            {
                // Checked after the floor, so the setting wins if a Depth above 100 lifts the
                // floor over it.
                bright = max/100d;
            }

            Color color = effect.Color.GetSolidColor();

            foreach (LightingItem item in copy)
            {
                LightingItem newItem = item.Clone(true);
               
                newItem.Color = color.ColorWithAlpha(bright);
                Result.Add(newItem);
            }

            if (TimePosition >= 1)
            {
                state++;

                if (state > 1)
                {
                    state = 0;
                }
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new DramBreathingEffectImpl((DramBreathingEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
