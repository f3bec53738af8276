/*
 * Defines the DPI-triggered mouse effect. Both constructors set the same fixed defaults instead of
 * varying them by model: a 2000 ms speed in a 1000 to 5000 range, opacity off and colour index 0.
 * The reader constructor then deserializes the saved data over these defaults, and Clone also
 * copies ColorIndex.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    class MouseTriggerDPIEffect : MouseTriggerEffectBase
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var clone = new MouseTriggerDPIEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            clone.ColorIndex = this.ColorIndex;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        /// <summary>
        /// Starts at 0 in both constructors and is carried over by Clone.
        /// </summary>
        public int ColorIndex { get; set; }

        public MouseTriggerDPIEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.TriggeredDPI;

            this.DefaultInterval = 2000;
            this.Speed = 2000;
            this.MaxInterval = 5000;
            this.MinInterval = 1000;
            this.AllowOpacity = false;

            ColorIndex = 0;
        }

        public MouseTriggerDPIEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MouseEffectType.TriggeredDPI;

            this.DefaultInterval = 2000;
            this.Speed = 2000;
            this.MaxInterval = 5000;
            this.MinInterval = 1000;
            this.AllowOpacity = false;

            ColorIndex = 0;

            // Deserialize runs last, so anything it reads replaces the defaults above.
            this.Deserialize(reader, version);
        }
    }
}
