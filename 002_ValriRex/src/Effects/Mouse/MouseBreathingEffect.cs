/*
 * Defines the looped breathing effect for mice. The key-list constructor sets the type,
 * SetupDefaultValues picks interval ranges per mouse model, and the reader constructor rebuilds a
 * saved effect. Stored data is only the base MouseEffect data, and Duration reports twice the base
 * value.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    public class MouseBreathingEffect : MouseEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            // The null key list only builds an empty shell; the lighting lists are then filled
            // from this instance.
            var clone = new MouseBreathingEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        public MouseBreathingEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.LoopedBreathing;
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            // Millisecond defaults apply first, and the model checks below overwrite only some of
            // them. For example, MousePulsefireCore keeps Speed 2250 and MinInterval 500 but gets
            // MaxInterval 5000.
            Speed = 2250;
            MinInterval = 500;
            DefaultInterval = 2250;
            MaxInterval = 4000;

            AllowOpacity = false;

            if (model == SelviTecDeviceModel.MousePulsefireDart)
            {
                Speed = 5000;
                DefaultInterval = 5000;
                MinInterval = 3000;
                MaxInterval = 15000;
            }
            if (model == SelviTecDeviceModel.MousePulsefireFPSProCD)
            {
                MinInterval = 1000;
            }
            if (model == SelviTecDeviceModel.MousePulsefireCore)
            {
                MaxInterval = 5000;
            }
            // The two Haste models share one set of values.
            if (model == SelviTecDeviceModel.MousePulsefireHaste || model == SelviTecDeviceModel.MousePulsefireHasteWireless)
            {
                Speed = 2000;
                DefaultInterval = 2000;
                MinInterval = 550;
                MaxInterval = 6000;
            }
        }

        public MouseBreathingEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MouseEffectType.LoopedBreathing;
            // MouseEffect.CreateEffect has already consumed the type byte, so the type is restored
            // from the class here.
            this.Deserialize(reader, version);
        }

        public override int Duration
        {
            get { return base.Duration * 2; }
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }
    }
}
