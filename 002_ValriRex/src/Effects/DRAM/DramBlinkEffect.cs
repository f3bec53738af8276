/*
 * Describes a DRAM blink effect. It adds a Delay to the shared DRAM settings, writes and reads it
 * after the base fields, shows it in Description and copies it in Clone. DramBlinkEffectImpl reads
 * Delay and Speed from it each frame.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public class DramBlinkEffect : DramEffect
    {
        /// <summary>
        /// Milliseconds the lit phase lasts in DramBlinkEffectImpl. Speed sets the dark phase, so
        /// the defaults give 2000 ms on and 1000 ms off.
        /// </summary>
        public int Delay { get; set; }
        public DramBlinkEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = DramEffectType.LoopedBlink;
            Speed = 1000;
            Delay = 2000;
        }

        public DramBlinkEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = DramEffectType.LoopedBlink;
            Speed = 1000;
            Delay = 2000;

            // Runs after the defaults are set, so any value read from the stream replaces them.
            // The stream's type byte has already been consumed by DramEffect.CreateEffect.
            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Delay goes after every base field as a 4-byte int. Deserialize reads it back at the
            // same position, so the two must change together.
            writer.Write(Delay);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            Delay = reader.ReadInt32();
        }

        public override string Description
        {
            get
            {
                return $"{base.Description} Delay: {Delay}";
            }
        }

        public override EffectItemBase Clone()
        {
            // Type and the defaults come from the constructor. The listed settings are then copied
            // and both lighting lists are cloned item by item.
            DramBlinkEffect neffect = new DramBlinkEffect((IReadOnlyList<KeyMap>)null);
            neffect.AllowSelection = this.AllowSelection;
            neffect.Color = this.Color;
            neffect.Speed = this.Speed;
            neffect.MaxInterval = this.MaxInterval;
            neffect.MinInterval = this.MinInterval;
            neffect.DefaultInterval = this.DefaultInterval;
            neffect.Opacity = this.Opacity;
            neffect.Delay = this.Delay;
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
