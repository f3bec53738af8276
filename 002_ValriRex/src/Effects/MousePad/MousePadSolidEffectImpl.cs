/*
 * Paints the selected pad lightings in their own colors with no animation. The cycle is one frame,
 * and Result is rebuilt only when TimePosition is exactly 1; otherwise the previous frame's Result
 * stays.
 */
using System;

namespace ValriRex.Effects.MousePad
{
    using Common;
    using Devices;

    public class MousePadSolidEffectImpl : EffectImplBase
    {
        public MousePadSolidEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            if (TimePosition != 1)
            {
                return true;
            }

            Result.Clear();

            var item = (MousePadSolidEffect) Item;

            foreach (var child in item.SelectedLightings.SafeClone())
            {
                // With per-key selection on, lightings that are switched off are left out of
                // Result.
                if (item.AllowSelection && !child.On)
                {
                    continue;
                }

                var result = child.Clone(true);

                result.Color = child.Color;

                Result.Add(result);
            }

            return true;
        }

        protected override void CalculateMaxFramesInCycle()
        {
            FramesPerCycle = 1;
        }

        public override EffectImplBase Clone()
        {
            throw new NotSupportedException();
        }
    }
}
