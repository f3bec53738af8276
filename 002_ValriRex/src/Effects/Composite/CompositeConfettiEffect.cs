/*
 * Defines the looped confetti variant of the composite effect. Its defaults force a random colour
 * and set a 500–3000 interval range, with 1000 as both speed and default. Serialization goes
 * through CompositeEffect, which writes the type byte ahead of the shared data. Clone copies the
 * settings and lighting lists into a fresh instance.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Composite
{
    public class CompositeConfettiEffect : CompositeEffect
    {
        public CompositeConfettiEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = CompositeEffectType.LoopedConfetti;
        }

        public CompositeConfettiEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = CompositeEffectType.LoopedConfetti;

            // Reads stored settings straight away. Unlike the breathing variant, this constructor
            // makes no explicit SetupDefaultValues call before reading.
            this.Deserialize(reader, version);
        }

        override public void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            // A new ColorItem replaces any existing colour, so these defaults always start from a
            // random colour whatever was set before.
            this.Color = new ColorItem();
            this.Color.IsRandom = true;
            this.DefaultInterval = 1000;
            this.Speed = 1000;
            this.MaxInterval = 3000;
            this.MinInterval = 500;
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public override EffectItemBase Clone()
        {
            // Builds the copy through the key-list constructor, then copies every setting below
            // and adds each lighting item as its own Clone.
            CompositeConfettiEffect neffect = new CompositeConfettiEffect((IReadOnlyList<KeyMap>)null);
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
