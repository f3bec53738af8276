/*
 * Holds headset equalizer presets and their per-band settings, and writes and reads them as binary
 * records. EqualizerPreset writes its header, ID, name, flags and owning device model, then passes
 * its band list to SerializePersistObjects, which stores the EQSetting records; reading follows
 * the same order. Each record starts with a class-specific header constant that Deserialize checks
 * before reading anything else, so misaligned or foreign data raises FormatException.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Model.Headset
{
    /// <summary>
    /// One equalizer band. Its Deserialize ignores the version argument, so its field layout has no
    /// version gates and must stay fixed for stored data to keep reading correctly.
    /// </summary>
    public class EQSetting : IPersistObject
    {
        private const int HEADER = 212451212;

        public int BandID { get; set; }
        public int FilterType { get; set; }
        public int Frequency { get; set; }
        public decimal QFactor { get; set; }
        public float Gain { get; set; }

        public Guid ID { get; set; }

        public EQSetting()
        {
            ID = Guid.NewGuid();
        }

        /// <summary>
        /// Copies the band values but not ID: the chained constructor gives the copy a fresh Guid,
        /// so the copy and its source are distinct records.
        /// </summary>
        public EQSetting(EQSetting setting) : this()
        {
            BandID = setting.BandID;
            FilterType = setting.FilterType;
            Frequency = setting.Frequency;
            QFactor = setting.QFactor;
            Gain = setting.Gain;
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("EqualizerPreset.Deserialize");
            }
            ID = new Guid(reader.ReadBytes(16));
            BandID = reader.ReadInt32();
            FilterType = reader.ReadInt32();
            Frequency = reader.ReadInt32();
            QFactor = reader.ReadDecimal();
            Gain = reader.ReadSingle();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);
            writer.Write(ID.ToByteArray()); //16 bytes = 4 + 4 + 4 + 4
            writer.Write(BandID);
            writer.Write(FilterType);
            writer.Write(Frequency);
            writer.Write(QFactor);
            writer.Write(Gain);
        }
    }

    public class EqualizerPreset : IPersistObject
    {
        private const int HEADER = 945656121;

        public string Name { get; set; }
        public List<EQSetting> Bands { get; set; }
        public Guid ID { get; set; }
        public bool Selected { get; set; }

        public bool IsBuiltInPreset { get; set; }

        public SelviTecDeviceModel BelongTo { get; set; }

        public EqualizerPreset()
        {
            ID = Guid.NewGuid();
            Bands = new List<EQSetting>();
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("EqualizerPreset.Deserialize");
            }
            ID = new Guid(reader.ReadBytes(16));
            Name = reader.ReadString();
            // Each gate skips a field that older data lacks. For version 30 only Selected is read,
            // while IsBuiltInPreset and BelongTo keep their current values. Serialize writes all
            // three fields, so newly written data has the newest layout.
            if (version > 29)
            {
                Selected = reader.ReadBoolean();
            }
            if (version > 34)
            {
                IsBuiltInPreset = reader.ReadBoolean();
            }
            if (version > 36)
            {
                BelongTo = (SelviTecDeviceModel)reader.ReadInt32();
            }

            Bands.DeserializePersistObjects(reader, version);
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);
            writer.Write(ID.ToByteArray()); //16 bytes = 4 + 4 + 4 + 4
            writer.Write(Name);
            writer.Write(Selected);
            writer.Write(IsBuiltInPreset);
            writer.Write((int)BelongTo);
            Bands.SerializePersistObjects(writer);
        }
    }
}
