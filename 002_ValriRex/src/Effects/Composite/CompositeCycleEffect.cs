/*
 * Defines the looped colour-cycle variant of the composite effect. A new instance starts with a
 * ten-stop gradient colour spanning the full 0..1 range. An instance read from a stream takes its
 * colour from the stored data instead. Device defaults set a 1000–12000 interval range with 4000
 * as speed and default, and they enable opacity. Serialization adds nothing beyond
 * CompositeEffect, which writes the type byte before the shared fields.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Composite
{
    public class CompositeCycleEffect : CompositeEffect
    {
        public CompositeCycleEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = CompositeEffectType.LoopedCycle;

            // Builds a fresh ColorItem rather than editing whatever the base constructor left in
            // place.
            this.Color = new ColorItem();

            this.Color.Type = ColorType.Gradiential;

            // Stops are cleared first so the ten added below are the only ones.
            this.Color.ClearStops();

            // Positions step by 1/9 from 0 to 1, so the ten stops are evenly spaced and the last
            // one sits exactly at 1. A sample at 0.5, for example, falls between the stops at 4/9
            // and 5/9.
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(255, 0, 0), Position = 0 });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(255, 151, 0), Position = (1f / 9f) });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(206, 255, 0), Position = (2f / 9f) });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(50, 255, 0), Position = (3f / 9f) });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(0, 255, 103), Position = (4f / 9f) });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(0, 255, 255), Position = (5f / 9f) });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(0, 104, 255), Position = (6f / 9f) });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(43, 0, 255), Position = (7f / 9f) });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(205, 0, 255), Position = (8f / 9f) });
            Color.Add(new ColorStop() { Color = ValriRex.Common.Color.FromRGB(255, 0, 158), Position = (9f / 9f) });

        }

        public CompositeCycleEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = CompositeEffectType.LoopedCycle;
            // No gradient is built here; the colour comes entirely from what Deserialize reads.
            this.Deserialize(reader, version);
        }

        override public void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            // Speed starts equal to DefaultInterval, in the middle of the range.
            this.Speed = 4000;
            this.MinInterval = 1000;
            this.DefaultInterval = 4000;
            this.MaxInterval = 12000;
            this.AllowOpacity = true;
        }



        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override EffectItemBase Clone()
        {
            // The key-list constructor builds the default gradient, but the Color assignment below
            // replaces it with this instance's colour. Each lighting item is added as its own
            // Clone.
            CompositeCycleEffect neffect = new CompositeCycleEffect((IReadOnlyList<KeyMap>)null);
            neffect.AllowSelection = this.AllowSelection;
            neffect.Color = this.Color;
            neffect.Speed = this.Speed;
            neffect.MaxInterval = this.MaxInterval;
            neffect.MinInterval = this.MinInterval;
            neffect.DefaultInterval = this.DefaultInterval;
            neffect.Opacity = this.Opacity;
            foreach (LightingItem item in InnerLightings)
            {
                neffect.InnerLightings.Add(item.Clone());
            }
            foreach (LightingItem item in InnerSelectedLightings)
            {
                neffect.InnerSelectedLightings.Add(item.Clone());
            }
            return neffect;
        }
    }
}
