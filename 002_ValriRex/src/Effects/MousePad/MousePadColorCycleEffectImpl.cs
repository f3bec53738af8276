/*
 * Sweeps all selected pad lightings together through the item's color stops. Copies of the stops
 * are closed into a loop by repeating the first one and then spaced evenly, and TimePosition picks
 * the blend point along that loop. Every lighting gets the same color in a given frame.
 */
using System;
using System.Collections.Generic;

namespace ValriRex.Effects.MousePad
{
    using Common;
    using Devices;

    class MousePadColorCycleEffectImpl : EffectImplBase
    {
        int _position;

        public MousePadColorCycleEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            var colors = new List<ColorStop>();
            var item = (MousePadColorCycleEffect) Item;

            lock (item.Color)
            {
                foreach (var stop in item.Color.Colors)
                {
                    colors.Add(stop.Clone());
                }
            }

            // Example: stops A and B become A, B, A at 0, 0.5 and 1, so t = 0.25 is halfway
            // between A and B and t = 1 returns to A. The first stop must exist.
            colors.Add(colors[0].Clone());
            for (var i = 0; i < colors.Count - 1; i++)
            {
                colors[i].Position = (float)i / (colors.Count - 1);
            }
            colors[colors.Count - 1].Position = 1;

            var count = colors.Count;
            var angle = item.Color.Angle/180;
            var position = 0d;
            var interval = 0d;

            foreach (var child in item.SelectedLightings.SafeClone())
            {
                if (!child.On && item.AllowSelection)
                {
                    continue;
                }

                var result = child.Clone(true);

                position = TimePosition;
                // Positions just past 1 wrap to the start of the loop instead of falling outside
                // every segment.
                if (position > 1)
                {
                    position--;
                }

                // The matching segment below overwrites this value; it only remains if no segment
                // matches.
                interval = 1d/(colors.Count - 1);

                for (var i = 0; i < colors.Count - 1; i++)
                {
                    if (position >= colors[i].Position && position <= colors[i + 1].Position)
                    {
                        interval = ((position - colors[i].Position)/(colors[i + 1].Position - colors[i].Position));
                        result.Color = Color.GetGradientColor(colors[i].Color, colors[i + 1].Color, interval);
                    }
                }

                Result.Add(result);
            }

            return true;
       }

        public override EffectImplBase Clone()
        {
            throw new NotSupportedException();
        }
    }
}
