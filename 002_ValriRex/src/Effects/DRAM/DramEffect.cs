/*
 * Base class for every DRAM lighting effect's settings, and a factory that rebuilds them from a
 * stream. Serialize writes a one-byte effect type before the EffectItemBase data. CreateEffect
 * reads that byte and picks the matching subclass. That subclass's reader constructor then sets
 * its own defaults and calls Deserialize for the rest.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public abstract class DramEffect : EffectItemBase
    {
        /// <summary>
        /// Written as a single byte, so each DramEffectType value must fit in a byte for
        /// CreateEffect to read it back.
        /// </summary>
        public DramEffectType Type { get; set; }

        public DramEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            // Shared timing defaults in milliseconds, e.g. a 1000 ms Speed inside a 500–2000
            // range. Subclass constructors override some of them after this runs.
            MinInterval = 500;
            Speed = 1000;
            MaxInterval = 2000;
            DefaultInterval = 1000;
        }

        public DramEffect(BinaryReader reader, int version) : base(reader, version)
        {
            MinInterval = 500;
            Speed = 1000;
            MaxInterval = 2000;
            DefaultInterval = 1000;
        }

        public override void Serialize(BinaryWriter writer)
        {
            // The type byte must come first. CreateEffect consumes it before constructing the
            // subclass, which then reads only the remaining data.
            writer.Write((byte)Type);
            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public static DramEffect CreateEffect(BinaryReader reader, int version)
        {
            switch ((DramEffectType)reader.ReadByte())
            {
                case DramEffectType.LoopedSolid:
                    return new DramSolidEffect(reader, version);
                case DramEffectType.LoopedBounce:
                    return new DramBounceEffect(reader, version);
                case DramEffectType.LoopedBreathing:
                    return new DramBreathingEffect(reader, version);
                case DramEffectType.LoopedCycle:
                    return new DramColorCycleEffect(reader, version);
                case DramEffectType.LoopedBlink:
                    return new DramBlinkEffect(reader, version);
                case DramEffectType.LoopedHeartbeat:
                    return new DramHeartbeatEffect(reader, version);
                case DramEffectType.LoopedRainbow:
                    return new DramRainbowEffect(reader, version);
                case DramEffectType.LoopedComet:
                    return new DramCometEffect(reader, version);
                // Any type byte without a case here stops loading with NotSupportedException.
                default:
                    throw new NotSupportedException("DramEffect");
            }
        }
    }
}
