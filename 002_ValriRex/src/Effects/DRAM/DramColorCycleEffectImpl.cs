/*
 * Renders a colour cycle on DRAM lighting by fading all items together from one spectrum colour to
 * the next, one pair per cycle. The constructor builds a seven-colour spectrum. RunEffect
 * interpolates between the current colour and the following one by TimePosition. At each cycle end
 * the index advances, wrapping from the last colour back to the first. Brightness comes from the
 * global DRAM setting, capped at 1.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.DRAM
{
    public class DramColorCycleEffectImpl : EffectImplBase
    {

        /// <summary>
        /// Seven stops; rendering reads only their colours, in list order.
        /// </summary>
        private List<ColorStop> spectrum;
        /// <summary>
        /// Index of the colour the current fade starts from, 0..6.
        /// </summary>
        private int colorIndex = 0;

        public DramColorCycleEffectImpl(EffectItemBase item) : base(item)
        {
            spectrum = new List<ColorStop>();

            spectrum.Add(new ColorStop() { Position = 0, Color = Color.FromRGB(255, 0, 0) });
            spectrum.Add(new ColorStop() { Position = 0.1f, Color = Color.FromRGB(255, 78, 2) });
            spectrum.Add(new ColorStop() { Position = 0.2f, Color = Color.FromRGB(255, 216, 0) });
            spectrum.Add(new ColorStop() { Position = 0.3f, Color = Color.FromRGB(0, 255, 0) });
            spectrum.Add(new ColorStop() { Position = 0.4f, Color = Color.FromRGB(0, 254, 252) });
            spectrum.Add(new ColorStop() { Position = 0.9f, Color = Color.FromRGB(0, 36, 255) });
            spectrum.Add(new ColorStop() { Position = 1, Color = Color.FromRGB(113, 0, 254) });

            for (int i = 0; i < spectrum.Count; i++)
            {
                // Positions are rewritten to even steps of 1/6, so the positions given above do
                // not survive.
                spectrum[i].Position = (float)i / (float)(spectrum.Count - 1);
            }
        }

        public override bool RunEffect()
        {
            if (Item != null)
            {
                if (Timing == 0)
                {
                    // Starts the clock on the first frame if it has not been set yet.
                    Timing = DateTime.Now.Ticks;
                }
            }

            base.RunEffect();

            DramColorCycleEffect effect = (DramColorCycleEffect)Item;

            Result.Clear();

            double tp = 0;

            double bright = (double)Settings.Instance.DramBrightness / 100d;

            // A setting above 100 would give an alpha above 1, so it is capped.
            if(bright > 1)
            {
                bright = 1;
            }

            List<LightingItem> copy = Item.Lightings.SafeClone();

            Color start = spectrum[colorIndex].Color;
            Color end;

            // From the last colour the fade goes back to the first, which closes the loop.
            if(colorIndex < spectrum.Count - 1)
            {
                end = spectrum[colorIndex + 1].Color;
             }
            else
            {
                end = spectrum[0].Color;
            }

            foreach (LightingItem item in copy)
            {
                LightingItem newItem = item.Clone(true);

                tp = TimePosition;

                // A TimePosition past 1 is brought back by one; for example, 1.1 becomes 0.1.
                if (tp > 1)
                {
                    tp -= 1;
                }

                // Every item gets the same colour, so all the lighting changes as one.
                newItem.Color = Color.GetGradientColor(start, end, tp).ColorWithAlpha(bright);

                Result.Add(newItem);
            }

            if (TimePosition >= 1)
            {
                colorIndex++;

                // When index 6 advances to 7 it wraps to 0, giving seven fades per full loop.
                if (colorIndex == spectrum.Count)
                {
                    colorIndex = 0;
                }
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new DramColorCycleEffectImpl((DramColorCycleEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
