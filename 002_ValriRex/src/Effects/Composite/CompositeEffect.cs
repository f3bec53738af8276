/*
 * Base class for all composite effects. It tags each effect with a CompositeEffectType and uses
 * that tag to round-trip effects through a binary stream. Serialize writes the tag as one byte
 * before the shared fields. CreateEffect reads that byte back and picks the subclass constructor
 * that reads the rest. Default values are chosen per device model, which is looked up from the
 * registered composite device.
 */
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Composite
{
    public abstract class CompositeEffect : EffectItemBase
    {
        /// <summary>
        /// Serialized as a single byte, so every value must fit in 0..255.
        /// </summary>
        public CompositeEffectType Type
        {
            get;
            set;
        }

        public CompositeEffect(IReadOnlyList<ValriRex.Common.KeyMap> keys) : base(keys)
        {
            // New composite effects start with selection off; the stream constructor leaves this
            // value to the data.
            this.AllowSelection = false;
        }

        public CompositeEffect(BinaryReader reader, int version) : base(reader, version)
        {
        }

        public override void Serialize(BinaryWriter writer)
        {
            // The tag must come first because CreateEffect reads it before any subclass reads the
            // rest.
            writer.Write((byte)this.Type);
            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        protected override void SetupDefaultValues()
        {
            SelviTecCompositeDevice com = SelviTecCenter.Center.FindDevice<SelviTecCompositeDevice>();

            // With no composite device registered the model is Unknown, so the overrides use their
            // generic branch.
            SelviTecDeviceModel model = com == null ? SelviTecDeviceModel.Unknown : com.Model;

            this.SetupDefaultValues(model);
        }

        public static CompositeEffect CreateEffect(BinaryReader reader, int version)
        {
            // After this byte the reader is positioned at the shared fields, which the chosen
            // subclass constructor goes on to read.
            CompositeEffectType type = (CompositeEffectType)reader.ReadByte();

            switch (type)
            {
                case CompositeEffectType.LoopedBreathing:
                    return new CompositeBreathingEffect(reader, version);
                case CompositeEffectType.LoopedConfetti:
                    return new CompositeConfettiEffect(reader, version);
                case CompositeEffectType.LoopedSolid:
                    return new CompositeSolidEffect(reader, version);
                case CompositeEffectType.LoopedTwilight:
                    return new CompositeTwilightEffect(reader, version);
                case CompositeEffectType.LoopedSun:
                    return new CompositeSunEffect(reader, version);
                case CompositeEffectType.LoopedCycle:
                    return new CompositeCycleEffect(reader, version);
                // Any tag without a case here throws NotSupportedException rather than returning
                // null.
                default:
                    throw new NotSupportedException("CompositeEffect");
            }
        }
    }
}
