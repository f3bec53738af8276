/*
 * Defines the looped pulse effect for mice, which adds a Direction to the common settings. A new
 * effect gets a five-stop gradient from 0 to 1. SetupDefaultValues sets direction Down and an 800
 * to 1200 ms range for every model. Direction is stored as one byte after the base data, is read
 * back in the same order, and is appended to Description.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    public class MousePulseEffect : MouseEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var clone = new MousePulseEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            // Direction is the only setting beyond the common ones, so it is copied explicitly.
            clone.Direction = this.Direction;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        public EffectDirection Direction { get; set; }

        public MousePulseEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.LoopedPulse;
            this.Color = new ColorItem();
            this.Color.Type = ColorType.Gradiential;
            this.Color.ClearStops();
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 0, 0),
                Position = 0,
            });
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(206, 255, 0),
                Position = 0.25f,
            });
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(0, 255, 103),
                Position = 0.5f,
            });
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(0, 104, 255),
                Position = 0.75f,
            });
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(205, 0, 255),
                Position = 1.0f,
            });
        }

        public MousePulseEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MouseEffectType.LoopedPulse;
            this.Deserialize(reader, version);
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            // Unlike the other mouse effects, these values do not vary by model.
            this.Direction = EffectDirection.Down;
            this.MinInterval = 800;
            this.DefaultInterval = 1000;
            this.Speed = 1000;
            this.MaxInterval = 1200;
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Written after the base data; Deserialize must read it at the same point.
            writer.Write((byte)Direction);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            // Reads the byte that Serialize writes last and casts it without a range check.
            this.Direction = (EffectDirection)reader.ReadByte();
        }

        public override string Description
        {
            get
            {
                // For example, the base description followed by " Direction: Down".
                return string.Format("{0} Direction: {1}", base.Description, Direction);
            }
        }
    }
}
