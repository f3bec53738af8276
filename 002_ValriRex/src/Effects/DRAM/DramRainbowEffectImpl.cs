/*
 * Renders a scrolling colour band on DRAM lighting. Each item takes an entry from a fixed
 * fifty-colour table, chosen by its X position plus a shared offset. At each cycle end the offset
 * drops by one, so the pattern moves one item toward higher X. Brightness comes from the global
 * DRAM setting, capped at 1, and is the same for every item.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.DRAM
{
    public class DramRainbowEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Fifty entries; items at consecutive X values show consecutive entries.
        /// </summary>
        private List<Color> _colors;
        /// <summary>
        /// Offset added to each item's X; it starts at 0 and counts down.
        /// </summary>
        private int count;

        public DramRainbowEffectImpl(EffectItemBase item) : base(item)
        {
            _colors = new List<Color>();

            _colors.Add(Color.FromRGB(255, 0, 0));
            _colors.Add(Color.FromRGB(255, 7, 0));
            _colors.Add(Color.FromRGB(255, 20, 0));
            _colors.Add(Color.FromRGB(255, 32, 0));
            _colors.Add(Color.FromRGB(255, 64, 0));
            _colors.Add(Color.FromRGB(255, 96, 0));
            _colors.Add(Color.FromRGB(255, 128, 0));
            _colors.Add(Color.FromRGB(255, 160, 0));
            _colors.Add(Color.FromRGB(255, 192, 0));
            _colors.Add(Color.FromRGB(255, 208, 0));
            _colors.Add(Color.FromRGB(255, 255, 0));
            _colors.Add(Color.FromRGB(160, 255, 0));
            _colors.Add(Color.FromRGB(128, 255, 0));
            _colors.Add(Color.FromRGB(96, 255, 0));
            _colors.Add(Color.FromRGB(64, 255, 0));
            _colors.Add(Color.FromRGB(32, 255, 0));
            _colors.Add(Color.FromRGB(0, 255, 0));
            _colors.Add(Color.FromRGB(0, 255, 32));
            _colors.Add(Color.FromRGB(0, 255, 64));
            _colors.Add(Color.FromRGB(0, 255, 96));
            _colors.Add(Color.FromRGB(0, 255, 128));
            _colors.Add(Color.FromRGB(0, 255, 160));
            _colors.Add(Color.FromRGB(0, 255, 192));
            _colors.Add(Color.FromRGB(0, 255, 208));
            _colors.Add(Color.FromRGB(0, 255, 255));
            _colors.Add(Color.FromRGB(0, 208, 255));
            _colors.Add(Color.FromRGB(0, 192, 255));
            _colors.Add(Color.FromRGB(0, 160, 255));
            _colors.Add(Color.FromRGB(0, 128, 255));
            _colors.Add(Color.FromRGB(0, 96, 255));
            _colors.Add(Color.FromRGB(0, 64, 255));
            _colors.Add(Color.FromRGB(0, 32, 255));
            _colors.Add(Color.FromRGB(0, 0, 255));
            _colors.Add(Color.FromRGB(32, 0, 255));
            _colors.Add(Color.FromRGB(64, 0, 255));
            _colors.Add(Color.FromRGB(96, 0, 255));
            _colors.Add(Color.FromRGB(128, 0, 255));
            _colors.Add(Color.FromRGB(160, 0, 255));
            _colors.Add(Color.FromRGB(192, 0, 255));
            _colors.Add(Color.FromRGB(208, 0, 255));
            _colors.Add(Color.FromRGB(255, 0, 255));
            _colors.Add(Color.FromRGB(255, 0, 208));
            _colors.Add(Color.FromRGB(255, 0, 192));
            _colors.Add(Color.FromRGB(255, 0, 160));
            _colors.Add(Color.FromRGB(255, 0, 128));
            _colors.Add(Color.FromRGB(255, 0, 96));
            _colors.Add(Color.FromRGB(255, 0, 64));
            _colors.Add(Color.FromRGB(255, 0, 32));
            _colors.Add(Color.FromRGB(255, 0, 20));
            _colors.Add(Color.FromRGB(255, 0, 7));
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            DramRainbowEffect effect = (DramRainbowEffect)Item;

            double bright = (double)Settings.Instance.DramBrightness / 100d;

            if(bright > 1)
            {
                // A setting above 100 would give an alpha above 1, so it is capped.
                bright = 1;
            }

            List<LightingItem> copies = Item.Lightings.SafeClone();

            int j = 0;

            foreach(LightingItem item in copies)
            {
                LightingItem clone = item.Clone(true);

                // For X 3 with count 49 the sum is 52, which wraps to 2.
                j = clone.X + count;

                // Only one wrap is applied, so X + count must stay below 100. Since count can
                // reach 50, items need X below 50.
                if (j >= _colors.Count)
                {
                    j -= _colors.Count;
                }

                // Only the table entry varies between items; the alpha is shared.
                clone.Color = _colors[j].ColorWithAlpha(bright);

                Result.Add(clone);
            }

            if (TimePosition >= 1)
            {
                // Lowering the offset makes each item show the entry its lower-X neighbour showed
                // before, which moves the pattern toward higher X.
                count--;

                if (count < 0)
                {
                    // Below zero the offset restarts at 50, which the wrap reduces to the same
                    // entries as offset 0.
                    count = _colors.Count;
                }
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new DramRainbowEffectImpl((DramRainbowEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
