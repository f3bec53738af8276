/*
 * Moves a single lit column back and forth across the DRAM lightings. Each frame, the lighting
 * whose X equals the current position gets the brightness-scaled colour, and all others get a
 * default-constructed Color. The position steps once per completed cycle, when TimePosition
 * reaches 1.
 */
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Effects.DRAM
{
    public class DramBounceEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Starts at 5 moving down, so after the first cycle the positions run 4, 3, 2, 1, 0, 1, 2,
        /// 3, 4, 3 and so on.
        /// </summary>
        private int position = 5;
        private int direction = -1;

        public DramBounceEffectImpl(EffectItemBase item) : base(item)
        {
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            this.Result.Clear();

            DramBounceEffect effect = (DramBounceEffect)this.Item;
            Color color = effect.Color.GetSolidColor();

            double a = Settings.Instance.DramBrightness / 100d;
            if (a > 1)
                a = 1;

            foreach (LightingItem li in effect.Lightings.SafeClone())
            {
                LightingItem nli = li.Clone(true);
                if (nli.X == this.position)
                {
                    nli.Color = color.ColorWithAlpha(a);
                }
                else
                {
                    nli.Color = new Color();
                }
                this.Result.Add(nli);
            }

            if (TimePosition >= 1)
            {
                this.position += this.direction;
                if (this.position > 4)
                {
                    this.direction = -1;
                    position = 3;
                }

                // Stepping past 0 reflects to 1 rather than repeating 0, and stepping past 4 above
                // reflects to 3, so neither end is lit twice in a row.
                if (this.position < 0)
                {
                    this.direction = 1;
                    position = 1;
                }
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new DramBounceEffectImpl((DramBounceEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
