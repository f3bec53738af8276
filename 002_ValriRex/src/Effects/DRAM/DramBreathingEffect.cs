/*
 * Describes the DRAM breathing effect, which adds a one-byte Depth to the shared DRAM settings.
 * Depth defaults to 15, is written as a single byte after the base fields and is read back at the
 * same place. It is also shown in Description and copied by Clone.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public class DramBreathingEffect : DramEffect
    {
        /// <summary>
        /// Stored as a byte, so values range from 0 to 255.
        /// </summary>
        public byte Depth { get; set; }
        public DramBreathingEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = DramEffectType.LoopedBreathing;
            this.Depth = 15;
        }

        public DramBreathingEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = DramEffectType.LoopedBreathing;
            this.Depth = 15;

            // Defaults are set first, so the stream values read here replace them.
            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Writes exactly one byte after the base data. Deserialize reads it with ReadByte, so
            // changing the type here changes the stream layout.
            writer.Write(this.Depth);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            this.Depth = reader.ReadByte();
        }

        public override string Description
        {
            get
            {
                return $"{base.Description} Depth: {Depth}";
            }
        }

        public override EffectItemBase Clone()
        {
            // The constructor supplies Type; the settings and Depth are copied, and both lighting
            // lists are cloned item by item.
            DramBreathingEffect neffect = new DramBreathingEffect((IReadOnlyList<KeyMap>)null);
            neffect.AllowSelection = this.AllowSelection;
            neffect.Color = this.Color;
            neffect.Speed = this.Speed;
            neffect.MaxInterval = this.MaxInterval;
            neffect.MinInterval = this.MinInterval;
            neffect.DefaultInterval = this.DefaultInterval;
            neffect.Opacity = this.Opacity;
            neffect.Depth = this.Depth;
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
