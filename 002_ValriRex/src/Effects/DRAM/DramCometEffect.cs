/*
 * Describes the DRAM comet effect, which adds a one-byte Tail to the shared DRAM settings, with
 * Tail defaulting to 100 and a minimum interval of 100. Tail is written after the base fields and
 * read back at that same place. It is also shown in Description and copied by Clone.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public class DramCometEffect : DramEffect
    {
        /// <summary>
        /// A byte, so values range from 0 to 255; the default is 100.
        /// </summary>
        public byte Tail { get; set; }
        public DramCometEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = DramEffectType.LoopedComet;
            this.MinInterval = 100;
            this.Tail = 100;
        }

        public DramCometEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = DramEffectType.LoopedComet;
            this.Tail = 100;
            this.MinInterval = 100;
            // Reads after the defaults are set, so stored values replace them.
            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // One byte after the base fields; it must match the ReadByte in Deserialize.
            writer.Write(this.Tail);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            this.Tail = reader.ReadByte();
        }

        public override string Description
        {
            get
            {
                return $"{base.Description} Tail: {Tail}";
            }
        }

        public override EffectItemBase Clone()
        {
            // Type comes from the constructor; Tail and the other settings are copied, and both
            // lighting lists are cloned item by item.
            DramCometEffect neffect = new DramCometEffect((IReadOnlyList<KeyMap>)null);
            neffect.AllowSelection = this.AllowSelection;
            neffect.Color = this.Color;
            neffect.Speed = this.Speed;
            neffect.MaxInterval = this.MaxInterval;
            neffect.MinInterval = this.MinInterval;
            neffect.DefaultInterval = this.DefaultInterval;
            neffect.Opacity = this.Opacity;
            neffect.Tail = this.Tail;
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
