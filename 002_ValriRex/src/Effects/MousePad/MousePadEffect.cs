/*
 * Base settings item for mouse pad effects; it holds the effect Type and turns selection off by
 * default. Serialize writes the type byte before the base fields. CreateEffect reads that byte
 * first to choose the subclass, whose reader constructor then reads the rest, so the two must stay
 * paired. SetupDefaultValues looks up a mouse pad device and passes its model, or Unknown when
 * none is found, to the model-specific overload.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ValriRex.Devices;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    public class MousePadEffect : EffectItemBase
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var clone = new MousePadEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            // Type is copied here because no MousePadEffect constructor sets it.
            clone.Type = this.Type;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        public MousePadEffectType Type { get; set; }

        public MousePadEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.AllowSelection = false;
        }

        public MousePadEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
        }

        public override void Serialize(BinaryWriter writer)
        {
            // The type byte comes first so CreateEffect can read it before any subclass is built;
            // Deserialize does not read it back.
            writer.Write((byte)this.Type);

            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            // The type byte is not read here because CreateEffect has already consumed it.
            base.Deserialize(reader, version);
        }

        protected override void SetupDefaultValues()
        {
            var d = SelviTecCenter.Center.FindDevice<SelviTecMousePadDevice>();
            // With no pad device found, defaults fall back to the Unknown model.
            var model = d == null ? SelviTecDeviceModel.Unknown : d.Model;

            this.SetupDefaultValues(model);
        }

        public static MousePadEffect CreateEffect(BinaryReader reader, int version)
        {
            // Reads one byte, and each known value builds its subclass from the rest of the
            // stream.
            switch ((MousePadEffectType)reader.ReadByte())
            {
                case MousePadEffectType.LoopedBreathing:
                    return new MousePadBreathingEffect(reader, version);

                case MousePadEffectType.LoopedCycle:
                    return new MousePadColorCycleEffect(reader, version);

                case MousePadEffectType.LoopedSolid:
                    return new MousePadSolidEffect(reader, version);

                case MousePadEffectType.LoopedWave:
                    return new MousePadWaveEffect(reader, version);

                default:
                    // An unknown type byte stops loading with NotSupportedException.
                    throw new NotSupportedException("MouseEffect");
            }
        }
    }
}
