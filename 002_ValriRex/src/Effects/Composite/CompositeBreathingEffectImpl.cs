/*
 * Renders the looped breathing effect frame by frame: each RunEffect call lights the items in one
 * colour whose alpha follows a sine pulse over the cycle. Reset seeds the colour and the cycle
 * count, so it must run before frames start. At each cycle end a random-colour effect draws its
 * next colour. A separate helper maps a gradient onto items by rotating their grid positions.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Model;
using System;
using System.Collections.Generic;

namespace ValriRex.Effects.Composite
{
    public class CompositeBreathingEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Counts completed cycles; Reset sets it back to zero.
        /// </summary>
        private int _colorIndex = 0;
        /// <summary>
        /// Colour used for the current cycle. RunEffect refreshes it from the item every frame
        /// unless the colour is random.
        /// </summary>
        private Color _color;

        public CompositeBreathingEffectImpl(CompositeBreathingEffect item) : base(item)
        {
            if (this.Item.Color.IsRandom)
            {
                _color = Color.RandomColor();
            }
        }

        /// <summary>
        /// Writes a colour into each item in place. Each item's X,Y is rotated by Angle degrees
        /// around (9, 4), and the rotated X is divided by 24 so that 0..24 maps to 0..1. For Angle
        /// 90, an item at (9, 0) gets x 13, which gives 13/24 ≈ 0.54. An item whose scaled x falls
        /// outside the first-to-last stop positions gets no assignment and keeps its colour.
        /// </summary>
        public void GenerateGradientialColors(IReadOnlyList<LightingItem> items, ColorItem colorItem)
        {
            double angle = (double)colorItem.Angle / 180 * Math.PI;

            double ox = 9;
            double oy = 4;

            double x = 0;
            double y = 0;

            int xCount = 25;

            foreach (LightingItem item in items)
            {
                x = (item.X - ox);
                y = (item.Y - oy);

                var rx = (x * Math.Cos(angle)) - (y * Math.Sin(angle)) + ox;
                y = (x * Math.Sin(angle)) + (y * Math.Cos(angle)) + oy;
                x = rx;

                // Values past 24 are shifted back by 24 once; values below zero are left as they
                // are.
                if (x > xCount - 1)
                {
                    x -= (xCount - 1);
                }

                x /= (xCount - 1);

                for (int i = 0; i < colorItem.Colors.Count - 1; i++)
                {
                    if (x >= colorItem.Colors[i].Position && x <= colorItem.Colors[i + 1].Position)
                    {
                        // y is reused as the fraction between the two bracketing stops: with stops
                        // at 0.5 and 1, x 0.75 gives 0.5.
                        y = (x - colorItem.Colors[i].Position) / (colorItem.Colors[i + 1].Position - colorItem.Colors[i].Position);

                        item.Color = Color.GetGradientColor(
                            colorItem.Colors[i].Color,
                            colorItem.Colors[i + 1].Color,
                            y);
                        break;
                    }
                }
            }
        }

        public override void Reset()
        {
            base.Reset();

            this._colorIndex = 0;
            // A random colour is also reset to its solid colour here. A new random pick happens
            // only at the next cycle end in RunEffect.
            _color = this.Item.Color.GetSolidColor();

            // Solid colours get one cycle, and any other colour type gets two.
            if (this.Item.Color.Type == ColorType.Solid)
            {
                CycleCount = 1;
            }
            else
            {
                CycleCount = 2;
            }
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            CompositeBreathingEffect effect = (CompositeBreathingEffect)Item;

            // Reading the item's current colour every frame lets edits show without a Reset.
            if (!effect.Color.IsRandom)
            {
                Color color = Item.Color.GetSolidColor();
                if (!color.Equals(_color))
                {
                    _color = color;
                }
            }

            float tp = TimePosition;

            // Folding past the midpoint keeps tp within 0..0.5. Because sin(πt) equals
            // sin(π(1−t)), brightness is 0 at the cycle start, rises to 1 at the midpoint and
            // falls back to 0. For example, TimePosition 0.75 folds to 0.25 and gives about 0.71.
            if (tp > 0.5)
            {
                tp = (1 - tp);
            }

            double bright = Math.Sin(tp * Math.PI);

            // Iterates a SafeClone of the selected items rather than the live list.
            List<LightingItem> items = Item.SelectedLightings.SafeClone();

            foreach (LightingItem item in items)
            {
                // When AllowSelection is false every item is emitted; otherwise only items that
                // are On are emitted.
                if (!effect.AllowSelection || item.On)
                {
                    LightingItem newItem = item.Clone(true);

                    if (Item.Color.IsRandom)
                    {
                        newItem.Color = _color.ColorWithAlpha(bright);
                    }
                    else
                    {
                        newItem.Color = _color.ColorWithAlpha(bright);
                    }

                    Result.Add(newItem);
                }
            }

            // Runs once TimePosition reaches the cycle end, and a random-colour effect draws the
            // colour for the next cycle here.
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
            // Clones the effect item too, so the copy renders from its own settings, and carries
            // the device model over.
            return new CompositeBreathingEffectImpl((CompositeBreathingEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
