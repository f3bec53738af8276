/*
 * Holds an ID, a list of DRAM lighting effects and a NoNeedWorkaround flag, persisted behind a
 * header value that Deserialize checks. The constructor, ResetLights and a successful Deserialize
 * each leave at least one effect, falling back to a single rainbow effect.
 */
using ValriRex.Devices;
using ValriRex.Effects.DRAM;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Model.Dram
{
    public class DramPreset : IPersistObject
    {
        const int HEADER = 0x4A08F41B;

        public Guid ID { get; set; }
        public List<DramEffect> Effects { get; private set; }
        public bool NoNeedWorkaround { get; set; }

        public DramPreset()
        {
            // NoNeedWorkaround is set true only when an SelviTecDramDevice is found at
            // construction. Otherwise it stays false until a stream of version 13 or later
            // supplies it.
            if(SelviTecCenter.Center.FindDevice<SelviTecDramDevice>() != null)
            {
                this.NoNeedWorkaround = true;
            }

            this.ID = Guid.NewGuid();
            this.Effects = new List<DramEffect>();
            this.Effects.Add(new DramRainbowEffect(null));
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            // The list is cleared before the header check, so a mismatched header throws with the
            // list already empty.
            this.Effects.Clear();

            if(reader.ReadInt32() != HEADER)
            {
                throw new FormatException("DramPreset.Deserialize");
            }

            // The ID is stored only from version 15 and the flag from version 13. Older streams
            // keep the values set by the constructor.
            if (version >= 15)
            {
                this.ID = new Guid(reader.ReadBytes(16));
            }
            
            if (version > 12)
            {
                this.NoNeedWorkaround = reader.ReadBoolean();
            }

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                this.Effects.Add(DramEffect.CreateEffect(reader, version));
            }

            // Make sure there is at least one effect
            if (this.Effects.Count == 0)
            {
                this.Effects.Add(new DramRainbowEffect(null));
            }
        }

        /// <summary>
        /// Always writes the ID and the flag, matching what version 15 and later read.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);
            writer.Write(this.ID.ToByteArray());
            writer.Write(this.NoNeedWorkaround);
            Common.Utils.SerializePersistObjects(this.Effects, writer);
        }

        public void ResetLights()
        {
            this.Effects.Clear();
            this.Effects.Add(new DramRainbowEffect(null));
        }

        public void Reset()
        {
            this.ResetLights();
        }
       
    }
}
