/*
 * Colours every chosen mouse lighting with the same point on a looping gradient. Each frame it
 * copies the item's colour stops under a lock and appends a copy of the first stop so the loop
 * closes. It then spaces the stops evenly on [0, 1] and maps TimePosition onto that ring.
 */
using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Effects.Mouse
{
    class MouseColorCycleEffectImpl : EffectImplBase
    {
        public override EffectImplBase Clone()
        {
            return new MouseColorCycleEffectImpl((MouseColorCycleEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        int _position;

        public MouseColorCycleEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override void Reset()
        {
            base.Reset();

            this.CycleCount = 1;
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            Result.Clear();

            var stops = new List<ColorStop>();
            var effect = (MouseColorCycleEffect)this.Item;

            // Copy the stops while holding the colour item's lock, so the list is not read while
            // another holder of the same lock is changing it.
            lock (effect.Color)
            {
                foreach (var s in effect.Color.Colors)
                {
                    stops.Add(s.Clone());
                }
            }

            // Repeating the first stop makes the last segment blend back into the starting colour;
            // with no stops, stops[0] throws.
            stops.Add(stops[0].Clone());

            for (int i = 0; i < stops.Count - 1; i++)
            {
                // Even spacing ignores the stored positions: three colours plus the copy get
                // positions 0, 1/3, 2/3 and 1.
                stops[i].Position = (float)i / (stops.Count - 1);
            }
            stops[stops.Count - 1].Position = 1f;

            var timePos = 0d;
            var gradTimePos = 0d;

            foreach (var l in this.Item.SelectedLightings.SafeClone())
            {
                if (l.On == true || !effect.AllowSelection)
                {
                    var clone = l.Clone(true);

                    timePos = this.TimePosition;
                    // Wrap a time just past 1 back into range.
                    if (timePos > 1)
                    {
                        timePos--;
                    }

                    for (int i = 0; i < stops.Count - 1; i++)
                    {
                        // At a shared boundary both segments match; since the loop does not break,
                        // the later segment wins.
                        if (timePos >= stops[i].Position && timePos <= stops[i + 1].Position)
                        {
                            gradTimePos = (timePos - stops[i].Position) / (stops[i + 1].Position - stops[i].Position);
                            clone.Color = Color.GetGradientColor(stops[i].Color, stops[i + 1].Color, gradTimePos);
                        }
                    }

                    Result.Add(clone);
                }
            }

            return true;
        }
    }
}
