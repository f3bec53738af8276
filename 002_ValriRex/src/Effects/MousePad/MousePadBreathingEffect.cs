/*
 * Settings item for the looped breathing mouse pad effect. Both constructors set the type and a
 * speed range of 500 to 4000, with 2250 as both the starting and default value, and turn opacity
 * off. The reader constructor then calls Deserialize. Duration reports twice the base value.
 * Serialize and Deserialize only defer to the base, so the stream layout is the base's.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    public class MousePadBreathingEffect : MousePadEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            // The clone gets a null key list and copies of each lighting; Type is not copied
            // because this constructor already sets it.
            var clone = new MousePadBreathingEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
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

        public MousePadBreathingEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MousePadEffectType.LoopedBreathing;
            // Speed starts equal to the default interval, inside the 500 to 4000 range.
            this.Speed = 2250;
            this.MinInterval = 500;
            this.DefaultInterval = 2250;
            this.MaxInterval = 4000;

            this.AllowOpacity = false;
        }

        public MousePadBreathingEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MousePadEffectType.LoopedBreathing;
            this.Speed = 2250;
            this.MinInterval = 500;
            this.DefaultInterval = 2250;
            this.MaxInterval = 4000;

            this.AllowOpacity = false;

            // Runs after the defaults, so values read from the stream replace them.
            this.Deserialize(reader, version);
        }

        public override int Duration
        {
            get
            {
                // Twice the base length; for example, a base of 2250 gives 4500.
                return base.Duration * 2;
            }
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            // No extra fields are read, so the stream layout stays the base's.
            base.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }
    }
}
