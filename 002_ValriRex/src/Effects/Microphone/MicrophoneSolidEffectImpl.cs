/*
 * Shows the selected keys in their own colors with no animation. The cycle is one frame long, and
 * the result is rebuilt only on frames where TimePosition is exactly 1; on any other frame the
 * previous Result is kept.
 */
using System;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    public class MicrophoneSolidEffectImpl : EffectImplBase
    {
        public MicrophoneSolidEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override EffectImplBase Clone()
        {
            throw new NotSupportedException();
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            if (TimePosition != 1)
            {
                return true;
            }

            Result.Clear();

            var item = (MicrophoneSolidEffect)Item;

            var lightings = Item.SelectedLightings.SafeClone();

            foreach (var child in lightings)
            {
                // With per-key selection on, keys that are switched off are left out of Result
                // instead of being shown dark.
                if (!child.On && item.AllowSelection)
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
    }
}
