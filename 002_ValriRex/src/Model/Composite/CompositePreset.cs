/*
 * Holds an ID and a list of composite effects, persisted behind a fixed header value that
 * Deserialize checks. A new preset has no effects until Reset or ResetLights puts in a single
 * solid effect.
 */
using ValriRex.Common;
using ValriRex.Effects.Composite;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Model.Composite
{
    public class CompositePreset : IPersistObject
    {
        const int HEADER = 0x12CA3347;
        public List<CompositeEffect> Effects { get; private set; }
        public Guid ID { get; set; }

        public CompositePreset()
        {
            this.ID = Guid.NewGuid();
            this.Effects = new List<CompositeEffect>();
        }

        /// <summary>
        /// A wrong header throws FormatException before the list is touched. Otherwise the ID, an
        /// effect count and that many effects from CompositeEffect.CreateEffect replace the list. A
        /// count of 0 leaves the list empty.
        /// </summary>
        public void Deserialize(BinaryReader reader, int version)
        {
            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("CompositePreset.Deserialize");
            }

            this.ID = new Guid(reader.ReadBytes(16));

            int count = reader.ReadInt32();
            this.Effects.Clear();
            for (int i= 0; i < count; ++i)
            {
                this.Effects.Add(CompositeEffect.CreateEffect(reader, version));
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);
            writer.Write(ID.ToByteArray());
            Common.Utils.SerializePersistObjects(this.Effects, writer);
        }

        public void Reset()
        {
            this.ResetLights();
        }

        public void ResetLights()
        {
            this.Effects.Clear();
            this.Effects.Add(new CompositeSolidEffect(null));
        }
    }
}
