/*
 * Animates a two-row lightning flash. In each cycle, row 0 fades in quickly and then fades out,
 * while row 1 starts just after it and fades out over the rest of the cycle. Reset picks the two
 * row colors from random values, the selection's row colors, or the item's solid color, and
 * RunEffect picks new random colors at each cycle end. The base RunEffect supplies TimePosition
 * and decides whether a frame is drawn at all.
 */
using System;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    public class MicrophoneLightningEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Held color for row 0; _color2 is for row 1, and without per-key selection both rows
        /// share one color.
        /// </summary>
        Color _color1;
        Color _color2;

        public MicrophoneLightningEffectImpl(MicrophoneEffect item)
            : base(item)
        {
        }

        public override void Reset()
        {
            base.Reset();

            if (Item.Color.IsRandom)
            {
                // Integer division on FramesPerCycle, which must already be nonzero at this point.
                CycleCount = 1440/FramesPerCycle;

                if (Item.AllowSelection)
                {
                    _color1 = Color.RandomColor();
                    _color2 = Color.RandomColor();
                }
                else
                {
                    _color1 = Color.RandomColor();
                    _color2 = _color1;
                }
            }
            else
            {
                if (Item.AllowSelection)
                {
                    foreach (var l in Item.SelectedLightings.SafeClone())
                    {
                        if (l.Y == 0)
                        {
                            _color1 = l.Color;
                        }

                        if (l.Y == 1)
                        {
                            _color2 = l.Color;
                        }
                    }
                }
                else
                {
                    _color1 = Item.Color.GetSolidColor();
                    _color2 = _color1;
                }
            }
        }

        public override EffectImplBase Clone()
        {
            throw new NotSupportedException();
        }

        public override bool RunEffect()
        {
            if (!base.RunEffect())
            {
                return false;
            }

            Result.Clear();

            var item = (MicrophoneLightningEffect)Item;
            // Fraction of the cycle used for each fade-in: row 0 reaches full brightness at 6%,
            // and row 1, which starts at 6%, reaches it at 12%.
            var minPosition = 0.06f;
            var lightings = Item.SelectedLightings.SafeClone();
            var color1 = _color1;
            var color2 = _color2;

            foreach (var l in lightings)
            {
                if (!l.On && item.AllowSelection)
                {
                    continue;
                }

                var result = l.Clone(true);

                if (result.Y == 0)
                {
                    // In non-random mode the color is read from the lighting itself on every
                    // frame, overriding the value set in Reset.
                    if (!item.Color.IsRandom)
                    {
                        color1 = l.Color;
                    }

                    // Row 0 alpha rises as t/0.06 up to 1, then falls as (0.94 - t)/0.88 to 0 at t
                    // = 0.94, and the light is off after that; for example, t = 0.5 gives
                    // 0.44/0.88 = 0.5.
                    if (TimePosition <= minPosition)
                    {
                        result.Color = color1.ColorWithAlpha(TimePosition / minPosition);
                    }
                    else
                    {
                        if (TimePosition <= 1 - minPosition)
                        {
                            result.Color = color1.ColorWithAlpha((1 - minPosition - TimePosition)/(1 - minPosition*2));
                        }
                        else
                        {
                            result.On = false;
                        }
                    }
                }

                if (result.Y == 1)
                {
                    if (!item.Color.IsRandom)
                    {
                        color2 = l.Color;
                    }

                    // Row 1 is off before 0.06, rises as (t - 0.06)/0.06 to 1 at 0.12, then falls
                    // as (1 - t)/0.88; at t = 0.12 both formulas give 1, so there is no jump.
                    if (TimePosition >= minPosition)
                    {
                        result.On = true;

                        if (TimePosition <= minPosition * 2)
                        {
                            result.Color = color2.ColorWithAlpha((TimePosition - minPosition) / minPosition);
                        }
                        else
                        {
                            result.Color = color2.ColorWithAlpha((1 - TimePosition) / (1 - minPosition * 2));
                        }

                    }
                    else
                    {
                        result.On = false;
                    }
                }

                Result.Add(result);
            }

            // New random colors take effect from the next cycle; in non-random mode the lightings'
            // own colors are used each frame instead.
            if (TimePosition >= 1)
            {
                if (Item.Color.IsRandom)
                {
                    if (Item.AllowSelection)
                    {
                        _color1 = Color.RandomColor();
                        _color2 = Color.RandomColor();
                    }
                    else
                    {
                        _color1 = Color.RandomColor();
                        _color2 = _color1;
                    }
                }
            }

            return true;
        }
    }
}
