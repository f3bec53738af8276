/*
 * Defines the looped twilight variant of the composite effect. A new instance marks its existing
 * colour as random. Device defaults set a 300–1000 interval range with 1000 as speed and default.
 * Serialization adds nothing beyond CompositeEffect's type byte and shared fields. Clone copies
 * the settings and lighting lists into a fresh instance.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Composite
{
    public class CompositeTwilightEffect : CompositeEffect
    {
        public CompositeTwilightEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = CompositeEffectType.LoopedTwilight;
            // Edits the ColorItem already present after the base constructor instead of replacing
            // it, so only IsRandom changes.
            this.Color.IsRandom = true;
        }

        public CompositeTwilightEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = CompositeEffectType.LoopedTwilight;

            this.Deserialize(reader, version);
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            this.Speed = 1000;
            // The default and speed of 1000 sit at the top of the range.
            this.MinInterval = 300;
            this.MaxInterval = 1000;
            this.DefaultInterval = 1000;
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
            // The key-list constructor sets IsRandom on the colour it holds, but the Color
            // assignment below then decides the copy's colour settings.
            CompositeTwilightEffect neffect = new CompositeTwilightEffect((IReadOnlyList<KeyMap>)null);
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
