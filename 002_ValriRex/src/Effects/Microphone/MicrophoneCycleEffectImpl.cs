/*
 * Runs the color cycle, where every selected key shares one color that moves through the item's
 * color stops and wraps back to the first. Reset decides how many cycles make up a full loop from
 * the color type. RunEffect maps the base TimePosition plus a stop counter onto a closed gradient
 * built from copies of the stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    public class MicrophoneCycleEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Index of the stop the current cycle starts from; it advances at each cycle end and wraps
        /// to 0 after the last stop.
        /// </summary>
        int _position;

        public MicrophoneCycleEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override void Reset()
        {
            base.Reset();

            _position = 0;
            // Types not listed keep 10 cycles; a gradient takes one cycle per stop, and a
            // two-solid color takes 2.
            CycleCount = 10;

            switch(Item.Color.Type)
            {
                case ColorType.Gradiential:
                    CycleCount = Item.Color.Colors.Count;
                    break;
                case ColorType.TwoSolid:
                    CycleCount = 2;
                    break;
            }
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            var colors = new List<ColorStop>();
            var item = (MicrophoneCycleEffect)Item;

            lock (item.Color)
            {
                foreach (var stop in item.Color.Colors)
                {
                    colors.Add(stop.Clone());
                }
            }

            // Appends a copy of the first stop and spaces all stops evenly from 0 to 1 so the
            // gradient closes on itself; for example, 3 stops become 4 at 0, 1/3, 2/3 and 1.
            // Colors[0] must exist.
            colors.Add(colors[0].Clone());
            for (var i = 0; i < colors.Count - 1; i++)
            {
                colors[i].Position = (float)i/(colors.Count - 1);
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
                if (position > 1)
                {
                    position = 1;
                }

                // Segment index plus progress, scaled to 0..1. With 4 entries, _position 1 and
                // TimePosition 0.5 give 1.5/3 = 0.5, halfway between the second and third entries.
                position += _position;

                if (position >= colors.Count - 1)
                {
                    position = colors.Count - 1;
                }

                position = position/(colors.Count - 1);

                for (var i = 0; i < colors.Count - 1; i++)
                {
                    // Every matching segment writes the color, so a point that falls exactly on a
                    // stop gets that stop's color from either side.
                    if (position >= colors[i].Position && position <= colors[i + 1].Position)
                    {
                        interval = ((position - colors[i].Position)/(colors[i + 1].Position - colors[i].Position));
                        result.Color = Color.GetGradientColor(colors[i].Color, colors[i + 1].Color, interval);
                    }
                }

                Result.Add(result);
            }

            if (TimePosition >= 1)
            {
                _position++;

                if (_position >= Item.Color.Colors.Count)
                {
                    _position = 0;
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
