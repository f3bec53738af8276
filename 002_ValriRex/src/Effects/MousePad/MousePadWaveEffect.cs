/*
 * Settings item for the looped wave mouse pad effect, with the same layout as the mouse wave item.
 * It holds a Direction, a speed range of 1000 to 5000 starting at 3000, and a ten-stop default
 * gradient respaced to slot centres. The SetupDefaultValues override gives one pad model a longer
 * range. Serialize writes the direction byte after the base fields, and Deserialize reads it back
 * from the same place. The reader constructor calls Deserialize after setting the defaults.
 */
using System;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.MousePad
{
    public class MousePadWaveEffect : MousePadEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var clone = new MousePadWaveEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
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

        public MousePadWaveEffect(System.Collections.Generic.IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MousePadEffectType.LoopedWave;
            this.Direction = EffectDirection.Right;

            this.MinInterval = 1000;
            this.DefaultInterval = 3000;
            this.MaxInterval = 5000;
            this.Speed = this.DefaultInterval;

            this.Color = new ColorItem();
            this.Color.Type = ColorType.Gradiential;
            // Empty the new ColorItem so exactly the ten stops below remain.
            this.Color.ClearStops();
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 0), Position = 0 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 151, 0), Position = 1f / 9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(206, 255, 0), Position = 2f / 9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(50, 255, 0), Position = 3f / 9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 103), Position = 4f / 9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 255), Position = 5f / 9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 104, 255), Position = 6f / 9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(43, 0, 255), Position = 7f / 9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(205, 0, 255), Position = 8f / 9 });
            this.Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 158), Position = 1f });
            for (int i = 0; i < this.Color.Colors.Count; i++)
            {
                // Slot centres: 0.5/10 + i/10 gives 0.05, 0.15, up to 0.95, replacing the ninths
                // set above.
                this.Color.Colors[i].Position = (float)(0.5 / this.Color.Colors.Count + (double)i / this.Color.Colors.Count);
            }
        }

        public MousePadWaveEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MousePadEffectType.LoopedWave;
            this.Direction = EffectDirection.Right;

            this.MinInterval = 1000;
            this.DefaultInterval = 3000;
            this.MaxInterval = 5000;
            this.Speed = this.DefaultInterval;

            // Runs after the defaults, so values read from the stream replace them.
            this.Deserialize(reader, version);
        }

        public override void SetupDefaultValues(Devices.SelviTecDeviceModel model)
        {
            // Apply the base defaults first, then the model-specific change.
            base.SetupDefaultValues(model);

            // This model gets a maximum of 10000 and starts and defaults at 5000, while the
            // minimum stays 1000.
            if (model == SelviTecDeviceModel.MousePad_PulsefireMatRGB)
            {
                this.MaxInterval = 10000;
                this.Speed = 5000;
                this.DefaultInterval = 5000;
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // Written after the base fields, which is where Deserialize reads it.
            writer.Write((byte)this.Direction);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);

            // Reads the byte that Serialize wrote last.
            this.Direction = (EffectDirection)reader.ReadByte();
        }
    }
}
