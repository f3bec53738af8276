/*
 * Fades the selected pad lightings in and out once per cycle, using either each lighting's own
 * color or a random color that changes at every cycle end. Reset sets how many cycles make up the
 * loop from the color type, or from the device sync frame count when colors are random. RunEffect
 * turns TimePosition into a brightness factor.
 */
using System;

namespace ValriRex.Effects.MousePad
{
    using Common;
    using Devices;

    class MousePadBreathingEffectImpl : EffectImplBase
    {
        int _colorIndex;
        Color _color;

        public MousePadBreathingEffectImpl(EffectItemBase item)
            : base(item)
        {
            if (Item.Color.IsRandom)
            {
                _color = Color.RandomColor();
            }
        }

        public override void Reset()
        {
            base.Reset();

            _colorIndex = 0;
            _color = Item.Color.GetSolidColor();

            CycleCount = 1;
            // Example: a sync frame count of 300 over 60 frames per cycle gives 5; random mode
            // uses this truncated value instead of the color-type count.
            var cycles = (float)MaxDeviceSyncFrameCount / FramesPerCycle;

            switch (Item.Color.Type)
            {
                case ColorType.Gradiential:
                    CycleCount = Item.Color.Colors.Count;
                    break;
                case ColorType.TwoSolid:
                    CycleCount = 2;
                    break;
                case ColorType.Solid:
                    break;
            }

            if (Item.Color.IsRandom)
            {
                CycleCount = (int) cycles;
            }
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            var item = (MousePadBreathingEffect) Item;

            if (!item.Color.IsRandom)
            {
                var color = Item.Color.GetSolidColor();
                if (!color.Equals(_color))
                {
                    _color = color;
                }
            }

            // Folding at 0.5 and then taking sin(pi*p) gives alpha 0 at the start, 1 at mid-cycle
            // and 0 at the end; for example, t = 0.75 folds to 0.25, which gives about 0.71.
            var position = TimePosition;
            if (position > .5)
            {
                position = 1 - position;
            }

            var coef = Math.Sin(position*Math.PI);

            foreach (var child in item.SelectedLightings.SafeClone())
            {
                if (item.AllowSelection && !child.On)
                {
                    continue;
                }

                var result = child.Clone(true);

                if (Item.Color.IsRandom)
                {
                    result.Color = _color.ColorWithAlpha(coef);
                }
                else
                {
                    result.Color = child.Color.ColorWithAlpha(coef);
                }

                Result.Add(result);
            }

            // _colorIndex only counts completed cycles, and a new random color is chosen for the
            // next one.
            if (TimePosition >= 1)
            {
                _colorIndex++;

                if (Item.Color.IsRandom)
                {
                    _color = Color.RandomColor();
                }
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            throw new NotSupportedException();
        }
    }
}
