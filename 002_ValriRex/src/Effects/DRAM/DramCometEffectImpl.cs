/*
 * Renders a comet on DRAM lighting: a three-item head-and-tail block steps one position toward
 * lower X at each cycle end, and every other item gets an empty Color. Tail sets the brightness of
 * the two trailing items, and all three are scaled by the global DRAM brightness.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Model;
using System.Collections.Generic;

namespace ValriRex.Effects.DRAM
{
    public class DramCometEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Index of the item just behind the head; the head is at position − 1.
        /// </summary>
        private int position = 6;

        public DramCometEffectImpl(EffectItemBase item) : base(item)
        {
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            DramCometEffect effect = (DramCometEffect)Item;

            Color t = effect.Color.GetSolidColor();
            
            double bright = (double)Settings.Instance.DramBrightness / 100d;

            double kTP = 0;
            double nTP = 0;

            // Tail 0..100 is split over the two trailing items: Tail 75 gives 1 and 0.5, and Tail
            // 30 gives 0.6 and 0.
            if (effect.Tail > 50)
            {
                kTP = 1;
                nTP = (double)(effect.Tail - 50) / 50;
            }
            else
            {
                nTP = 0;
                kTP = (double)effect.Tail / 50;
            }

            kTP *= bright;
            nTP *= bright;

            // bright is capped only after it has scaled kTP and nTP, so those two get their own
            // caps below.
            if(bright > 1)
            {
                bright = 1;
            }

            if(kTP > 1)
            {
                kTP = 1;
            }

            if(nTP > 1)
            {
                nTP = 1;
            }

            List<LightingItem> copy = Item.Lightings.SafeClone();

            foreach (LightingItem item in copy)
            {
                LightingItem lt = item.Clone(true);

                lt.Color = new Color();

                // The head is at position − 1 at full brightness, kTP is at position, and nTP is
                // at position + 1.
                if (lt.X == position - 1)
                {
                    lt.Color = t.ColorWithAlpha(bright);
                }
                if (lt.X == position)
                {
                    lt.Color = t.ColorWithAlpha(kTP);
                }
                if (lt.X == position + 1)
                {
                    lt.Color = t.ColorWithAlpha(nTP);
                }
                Result.Add(lt);
            }

            if (TimePosition >= 1)
            {
                position--;

                // position runs from 6 down to −1, eight steps, then restarts. At −1 only the item
                // at X 0 still shows, with nTP.
                if (position < -1)
                {
                    position = 6;
                }
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new DramCometEffectImpl((DramCometEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
