/*
 * Defines the looped solid-colour effect for mice. It pins speed and all interval limits to 100,
 * so there is no speed range to adjust, and a new effect uses the theme colour. Stored data is
 * only the base MouseEffect data.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    public class MouseSolidEffect : MouseEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var clone = new MouseSolidEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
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

        public MouseSolidEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.LoopedSolid;
            // Equal minimum, default and maximum leave nothing for the speed setting to change.
            this.MinInterval = 100;
            this.Speed = 100;
            this.DefaultInterval = 100;
            this.MaxInterval = 100;
            this.Color = new ColorItem(Common.Color.ThemeColor);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public MouseSolidEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            // The fixed values are assigned before Deserialize, so any values it reads replace
            // them.
            this.Type = MouseEffectType.LoopedSolid;
            this.MinInterval = 100;
            this.Speed = 100;
            this.DefaultInterval = 100;
            this.MaxInterval = 100;
            this.Deserialize(reader, version);
        }
    }
}
