/*
 * Defines the looped solid variant of the composite effect, which fixes all of its timing values
 * and starts with the theme colour. Unlike the other composite variants, it has no
 * SetupDefaultValues(model) override, so its timings are set only in the key-list constructor.
 * Clone copies the settings and lighting lists into a fresh instance.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Composite
{
    public class CompositeSolidEffect : CompositeEffect
    {
        public CompositeSolidEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = CompositeEffectType.LoopedSolid;

            // Min, default and max are all 100, so there is no interval range to adjust.
            MinInterval = 100;
            Speed = 100;
            DefaultInterval = 100;
            MaxInterval = 100;

            Color = new ColorItem(ValriRex.Common.Color.ThemeColor);
        }

        public CompositeSolidEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = CompositeEffectType.LoopedSolid;
            // Timings and colour here come only from the stream, not from the values set in the
            // other constructor.
            this.Deserialize(reader, version);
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
            // The key-list constructor's fixed values are set first and then overwritten by this
            // instance's values.
            CompositeSolidEffect neffect = new CompositeSolidEffect((IReadOnlyList<KeyMap>)null);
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
