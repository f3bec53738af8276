/*
 * Mouse pad preset holding lighting effects and two flags, with binary persistence. The
 * constructor sets NoNeedWorkaround when a mouse pad device is found, then calls Reset, which
 * leaves keys untouched and replaces the effects with a single wave effect. Deserialize reads
 * fields in the order Serialize writes them and gates fields by version.
 */
using System;
using ValriRex.Effects.MousePad;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Model.MousePad
{
    public class MousePadPreset : IPersistObject
    {
        private const int HEADER = 1941730302;

        public List<MousePadEffect> Effects { get; private set; }

        public bool UseBaseEffects { get; set; }
        public bool NoNeedWorkaround { get; set; }

        public Guid ID { get; set; }

        public MousePadPreset()
        {
            Effects = new List<MousePadEffect>();
            ID = Guid.NewGuid();

            if (SelviTecCenter.Center.FindDevice<SelviTecMousePadDevice>() != null)
            {
                NoNeedWorkaround = true;
            }

            Reset();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);
            writer.Write(ID.ToByteArray());
            writer.Write(UseBaseEffects);
            writer.Write(NoNeedWorkaround);
            Effects.SerializePersistObjects(writer);
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            // Below version 7 nothing is read, and the preset keeps its current values, including
            // the default wave effect.
            if (version < 7)
            {
                return;
            }

            // Clearing happens after the version check and before the header check, so a bad
            // header leaves Effects empty.
            Effects.Clear();

            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("MousePadPreset.Deserialize");
            }

            if (version >= 15)
            {
                ID = new Guid(reader.ReadBytes(16));
            }

            UseBaseEffects = reader.ReadBoolean();
            if (version > 12)
            {
                NoNeedWorkaround = reader.ReadBoolean();
            }
            // Effects are read as an Int32 count followed by that many MousePadEffect.CreateEffect
            // results.
            int effects = reader.ReadInt32();
            for (int i = 0; i < effects; i++)
            {
                Effects.Add(MousePadEffect.CreateEffect(reader, version));
            }
        }

        public void ResetLights()
        {
            UseBaseEffects = false;
            Effects.Clear();
            Effects.Add(new MousePadWaveEffect(null));
        }

        public void ResetKeys()
        {
            // Nothing to do
        }

        public void Reset()
        {
            ResetKeys();
            ResetLights();
        }

    }
}
