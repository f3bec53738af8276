/*
 * Renders a steady solid colour on DRAM lighting. Every frame, each item gets the effect's solid
 * colour at the global DRAM brightness, with no change over time.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Model;
using System.Collections.Generic;

namespace ValriRex.Effects.DRAM
{
    public class DramSolidEffectImpl : EffectImplBase
    {
        public DramSolidEffectImpl(EffectItemBase item) : base(item)
        {
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            double bright = (double)Settings.Instance.DramBrightness / 100d;

            // A setting above 100 would give an alpha above 1, so it is capped; 80 gives 0.8.
            if(bright > 1)
            {
                bright = 1;
            }

            DramSolidEffect timer = (DramSolidEffect)Item;

            Color color = timer.Color.GetSolidColor();

            // Every item in the effect's lightings is lit, with no selection or On check.
            List<LightingItem> items = Item.Lightings.SafeClone();

            foreach (LightingItem item in items)
            {
                LightingItem newItem = item.Clone(true);

                newItem.Color = color.ColorWithAlpha(bright);
                Result.Add(newItem);
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new DramSolidEffectImpl((DramSolidEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
