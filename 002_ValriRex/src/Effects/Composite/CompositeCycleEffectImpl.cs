/*
 * Gives every selected lighting the same color, sweeping through the item's color stops and back
 * to the first stop as TimePosition goes from 0 to 1. Stops are copied under a lock and then
 * spaced evenly, whatever positions they were stored with. Reset uses one cycle for a solid color
 * and two otherwise.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;

namespace ValriRex.Effects.Composite
{


    public class CompositeCycleEffectImpl : EffectImplBase
    {
        int _position = 0;

        public CompositeCycleEffectImpl(CompositeCycleEffect item) : base(item)
        {

        }


        public override void Reset()
        {
            base.Reset();
            if (Item.Color.Type == ColorType.Solid)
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
            List<ColorStop> colorStops = new List<ColorStop>();

            var colorItem = (CompositeCycleEffect)Item;
            lock (colorItem.Color)
            {
                foreach (var cs in colorItem.Color.Colors)
                {
                    colorStops.Add(cs.Clone());
                }
            }


            // Requires at least one stop, or indexing [0] throws. Appending the first stop makes
            // the sweep wrap. For example, red, green and blue become four entries at 0, 1/3, 2/3
            // and 1.
            colorStops.Add(colorStops[0].Clone());

            for (int i = 0; i < colorStops.Count - 1; i++)
            {
                colorStops[i].Position = (float)i / (float)(colorStops.Count - 1);
            }
            colorStops[colorStops.Count - 1].Position = 1;
            double total = colorStops.Count;

            double factor = colorItem.Color.Angle / 180;
            double position = 0;
            double cp = 0;
            foreach (var child in Item.SelectedLightings.SafeClone())
            {
                if (child.On || !colorItem.AllowSelection)
                {
                    var item = child.Clone(true);

                    // A position above 1 is wrapped once by subtracting 1.
                    position = TimePosition;
                    if (position > 1)
                    {
                        position -= 1;
                    }



                    double a = ((double)1 / (colorStops.Count - 1));
                    for (int i = 0; i < colorStops.Count - 1; i++)
                    {

                        // With four entries, position 0.5 falls between 1/3 and 2/3, so cp = (0.5
                        // − 0.333) / 0.333 = 0.5, halfway from green to blue. At an exact boundary
                        // two segments match; the later one wins and gives the same color.
                        if ((position >= colorStops[i].Position) && (position <= colorStops[i + 1].Position))
                        {

                            cp = (position - colorStops[i].Position) / (colorStops[i + 1].Position - colorStops[i].Position);

                            item.Color = Common.Color.GetGradientColor(colorStops[i].Color, colorStops[i + 1].Color, cp);
                        }

                    }

                    Result.Add(item);
                }
            }

            return true;




        }

        public override EffectImplBase Clone()
        {
            return new CompositeCycleEffectImpl((CompositeCycleEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
