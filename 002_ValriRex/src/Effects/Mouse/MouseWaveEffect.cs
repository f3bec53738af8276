/*
 * Settings item for the looped wave mouse effect. It holds speed limits, a Direction, and a
 * default ten-stop gradient whose stops are respaced to the centres of equal slots. Both
 * constructors set the same interval defaults, and the reader constructor then calls Deserialize.
 * Deserialize reads the base fields and then one direction byte, matching Serialize, which writes
 * the base fields and then that byte. Description appends the direction to the base text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Effects.Mouse
{
    public class MouseWaveEffect : MouseEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            // The clone is built with a null key list; its lighting lists are then filled by
            // copying this instance's items one by one.
            var clone = new MouseWaveEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            // Direction is this class's own setting, so it is copied alongside the shared ones.
            clone.Direction = this.Direction;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        public EffectDirection Direction { get; set; }

        public MouseWaveEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.LoopedWave;
            this.Direction = EffectDirection.Right;
            // Speed starts at the default of 3000, between the 1000 minimum and 5000 maximum.
            this.MinInterval = 1000;
            this.DefaultInterval = 3000;
            this.MaxInterval = 5000;
            this.Speed = this.DefaultInterval;

            this.Color = new ColorItem();
            this.Color.Type = ColorType.Gradiential;
            // Empty the new ColorItem so exactly the ten stops below remain.
            this.Color.ClearStops();
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 0), Position = 0 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 151, 0), Position = 1f/9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(206, 255, 0), Position = 2f/9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(50, 255, 0), Position = 3f/9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 103), Position = 4f/9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 255), Position = 5f/9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 104, 255), Position = 6f/9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(43, 0, 255), Position = 7f/9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(205, 0, 255), Position = 8f/9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 158), Position = 1f });
            for (int i = 0; i < this.Color.Colors.Count; i++)
            {
                // Respace the stops to slot centres: with 10 stops, position is 0.05 + i/10,
                // giving 0.05, 0.15, up to 0.95 and replacing the ninths set above. This leaves a
                // gap before the first stop and after the last.
                this.Color.Colors[i].Position = (float)(0.5 / this.Color.Colors.Count + (double)i / this.Color.Colors.Count);
            }
        }

        public MouseWaveEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MouseEffectType.LoopedWave;
            this.Direction = EffectDirection.Right;
            this.MinInterval = 1000;
            this.DefaultInterval = 3000;
            this.MaxInterval = 5000;
            this.Speed = this.DefaultInterval;

            // Runs after the defaults, so values read from the stream replace them.
            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Direction goes after the base fields, which is where Deserialize reads it.
            writer.Write((byte)this.Direction);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);

            // Reads the byte that Serialize wrote last.
            this.Direction = (EffectDirection)reader.ReadByte();
        }

        public override string Description
        {
            get
            {
                return base.Description + " Direction: " + this.Direction.ToString();
            }
        }
    }
}
