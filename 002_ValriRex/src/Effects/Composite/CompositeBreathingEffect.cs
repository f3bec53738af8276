/*
 * Defines the looped breathing variant of the composite effect, which holds its colour, speed,
 * interval limits and lit items. Both constructors set the LoopedBreathing type and apply
 * device-dependent defaults. The stream constructor then reads stored settings over those
 * defaults. Clone builds a fresh instance and copies the settings and both lighting lists into it.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Composite
{
    public class CompositeBreathingEffect : CompositeEffect
    {
        public CompositeBreathingEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = CompositeEffectType.LoopedBreathing;
            // Goes through CompositeEffect's parameterless SetupDefaultValues, which looks up the
            // composite device model and then calls the override below.
            this.SetupDefaultValues();
        }

        public CompositeBreathingEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = CompositeEffectType.LoopedBreathing;
            this.SetupDefaultValues();
            // Defaults are applied before reading, so values from the stream replace them and not
            // the other way round.
            this.Deserialize(reader, version);
        }

        override public void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            this.AllowOpacity = false;
            this.Speed = 2250;

            this.MinInterval = 500;
            this.DefaultInterval = 2250;

            this.MaxInterval = 4000;

            // Only this model widens the range from 500–4000 to 500–12000. Every other model keeps
            // 4000, including Unknown, which is used when no composite device is found.
            if (model == SelviTecDeviceModel.KeyboardAlloyElite)
            {
                this.MaxInterval = 12000;
            }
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
            // The new instance applies its own defaults in the constructor first. The assignments
            // below then overwrite them with this instance's values, and each lighting item is
            // added as its own Clone.
            CompositeBreathingEffect neffect = new CompositeBreathingEffect((IReadOnlyList<KeyMap>)null);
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
