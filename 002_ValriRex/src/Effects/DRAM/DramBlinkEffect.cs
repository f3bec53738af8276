using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    /// <summary>
    /// Alternates between the colour and dark. The colour is held for Delay and the dark phase for
    /// Speed, with defaults of 2000 and 1000.
    /// </summary>
    public class DramBlinkEffect : DramEffect
    {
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

            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // Delay is written as an Int32 after the base fields. Deserialize reads it back in the
            // same order.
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
    }
}
