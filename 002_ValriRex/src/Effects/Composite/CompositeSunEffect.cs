/*
 * Defines the looped sun variant of the composite effect. Its defaults set a 500–1375 interval
 * range with 1000 as both speed and default. It has no Serialize or Deserialize override, so the
 * CompositeEffect versions handle the type byte and the shared fields. Clone copies the settings
 * and lighting lists into a fresh instance.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Composite
{
    public class CompositeSunEffect : CompositeEffect
    {
        public CompositeSunEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = CompositeEffectType.LoopedSun;
        }

        public CompositeSunEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = CompositeEffectType.LoopedSun;

            // Reads stored settings after the base constructor has run.
            this.Deserialize(reader, version);
        }

        override public void SetupDefaultValues(Devices.SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            Speed = 1000;
            MinInterval = 500;
            MaxInterval = 1375;
            DefaultInterval = 1000;
        }

        public override EffectItemBase Clone()
        {
            // Null goes to the key-list constructor, the only one that takes a single argument.
            // The settings and each lighting item's Clone are then copied over.
            CompositeSunEffect neffect = new CompositeSunEffect(null);

            neffect.AllowSelection = this.AllowSelection;
            neffect.Color = this.Color;
            neffect.Speed = Speed;
            neffect.MaxInterval = MaxInterval;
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
