/*
 * Produces the per-frame lighting for a breathing mouse effect. Reset sets how many cycles the
 * effect runs, based on the colour type. RunEffect fills Result with a clone of each chosen
 * lighting whose alpha rises and falls with the time position. In random mode every light uses the
 * single colour held in _color, and that colour is replaced once the time position reaches 1.
 * Otherwise each light keeps its own colour and only its alpha changes.
 */
using System;
using ValriRex.Common;

namespace ValriRex.Effects.Mouse
{
    class MouseBreathingEffectImpl : EffectImplBase
    {
        public override EffectImplBase Clone()
        {
            return new MouseBreathingEffectImpl((MouseBreathingEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        int _colorIndex = 0;
        /// <summary>
        /// Colour used for every light in random mode.
        /// </summary>
        Color _color;

        public MouseBreathingEffectImpl(EffectItemBase item)
            : base(item)
        {
            // Random mode picks a first colour here, but Reset overwrites _color with the item's
            // solid colour, so after a Reset the first random cycle shows that colour.
            if (this.Item.Color.IsRandom)
            {
                _color = Color.RandomColor();
            }
        }

        public override void Reset()
        {
            base.Reset();

            _colorIndex = 0;
            _color = this.Item.Color.GetSolidColor();

            this.CycleCount = 1;

            // Ratio of the sync frame budget to the frames in one cycle. It is used only as the
            // cycle count in random mode, where the cast truncates it: 5.0 and 5.9 both give 5
            // cycles.
            var r = (float)MaxDeviceSyncFrameCount / FramesPerCycle;

            switch (this.Item.Color.Type)
            {
                case ColorType.Solid:
                    this.CycleCount = 1;
                    break;

                case ColorType.Gradiential:
                    this.CycleCount = this.Item.Color.Colors.Count;
                    break;

                case ColorType.TwoSolid:
                    this.CycleCount = 2;
                    break;
            }

            // Random mode overrides the count chosen by colour type.
            if (this.Item.Color.IsRandom)
            {
                this.CycleCount = (int)r;
            }
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            var effect = (MouseBreathingEffect)this.Item;

            if (!effect.Color.IsRandom)
            {
                var color = Item.Color.GetSolidColor();

                if (!color.Equals(_color))
                {
                    _color = color;
                }
            }

            // Fold the time position about its midpoint, so 0.3 stays 0.3 and 0.8 becomes 0.2,
            // making the curve symmetric.
            var tp = this.TimePosition;
            if (tp > 0.5)
            {
                tp = 1 - tp;
            }

            // With tp in [0, 0.5], sin(tp·π) gives alpha 0 at both ends of the cycle and 1 at tp =
            // 0.5; for example, tp = 1/6 gives 0.5.
            var transparency = Math.Sin(tp * Math.PI);

            foreach (var l in this.Item.SelectedLightings.SafeClone())
            {
                // Without selection every lighting is drawn; with selection, only those switched
                // on are drawn.
                if (!effect.AllowSelection || l.On == true)
                {
                    var clone = l.Clone(true);

                    if (this.Item.Color.IsRandom)
                    {
                        clone.Color = _color.ColorWithAlpha(transparency);
                    }
                    else
                    {
                        clone.Color = l.Color.ColorWithAlpha(transparency);
                    }

                    Result.Add(clone);
                }
            }

            // A finished cycle draws the next random colour.
            if (this.TimePosition >= 1)
            {
                _colorIndex++;

                if (this.Item.Color.IsRandom)
                {
                    _color = Color.RandomColor();
                }
            }

            return true;
        }
    }
}
