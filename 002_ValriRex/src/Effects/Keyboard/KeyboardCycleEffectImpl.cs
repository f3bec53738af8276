/*
 * Gives all chosen keys the same colour and moves that colour through the effect's stops once per
 * cycle, wrapping back to the first. Each frame copies the stops, closes the loop, spaces them
 * evenly and interpolates at TimePosition.
 */
using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardCycleEffectImpl : EffectImplBase
    {
        private int _position;

        public KeyboardCycleEffectImpl(EffectItemBase item) : base(item)
        {
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardCycleEffectImpl(this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override void Reset()
        {
            base.Reset();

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


            List<ColorStop> cColors = new List<ColorStop>();
            KeyboardCycleEffect effect = (KeyboardCycleEffect)Item;

            // The stops are copied while holding a lock on effect.Color. At least one stop is
            // needed, because cColors[0] is read next.
            lock (effect.Color)
            {
                foreach (var item in effect.Color.Colors)
                {
                    cColors.Add(item.Clone());
                }
            }

            cColors.Add(cColors[0].Clone()); //add the first color to the end of the list

            // Even spacing ignores the stops' own positions: three stops become four entries at 0,
            // 1/3, 2/3 and 1.
            for (int i = 0; i < cColors.Count - 1; i++)
            {
                cColors[i].Position = ((float)i / ((float)cColors.Count - 1));
            }
            cColors[cColors.Count - 1].Position = 1;


            double bandOffset = 0;


            foreach (var item in effect.SelectedLightings)
            {
                if (item.On || effect.AllowSelection == false)
                {
                    var newItem = item.Clone(true);
                    bandOffset = TimePosition;
                    

                    if (bandOffset > 1)
                    {
                        bandOffset = bandOffset - 1;
                    }
                    

                    // Finds the segment holding bandOffset and blends across it. With stops red,
                    // green and blue and TimePosition 0.5, the segment runs from green at 1/3 to
                    // blue at 2/3 and concPos is 0.5.
                    for (int i = 0; i < cColors.Count - 1; i++)
                    {
                        if (bandOffset >= cColors[i].Position && bandOffset <= cColors[i + 1].Position)
                        {
                            var concPos = (bandOffset - cColors[i].Position) / (cColors[i + 1].Position - cColors[i].Position);

                            newItem.Color = Common.Color.GetGradientColor(cColors[i].Color, cColors[i + 1].Color, concPos);

                        }
                    }
                    Result.Add(newItem);
                }
            }

            return true;
        }
    }

}
