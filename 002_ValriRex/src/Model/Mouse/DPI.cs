/*
 * Holds one mouse DPI level with its color and an ID, and reads and writes them as binary.
 * Deserialize reads the ID only from data of version 15 or later, while Serialize always writes
 * it, so written data always uses the newer layout.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;

namespace ValriRex.Model.Mouse
{
    public class DPI : IPersistObject
    {
        public int Dpi { get; set; }
        public Color Color { get; set; }
        public Guid ID { get; set; }

        public void Deserialize(System.IO.BinaryReader reader, int version)
        {
            // Data older than version 15 stores no ID here, so an object built by the reading
            // constructor from such data has no ID assigned.
            if (version >= 15)
                this.ID = new Guid(reader.ReadBytes(16));
            Dpi = reader.ReadInt32();
            Color = new Color(reader, version);
        }

        public DPI()
        {
            this.ID = Guid.NewGuid();
        }
        public DPI(System.IO.BinaryReader reader, int version)
        {
            this.Deserialize(reader, version);
        }

        public void Serialize(System.IO.BinaryWriter writer)
        {
            writer.Write(ID.ToByteArray());
            writer.Write(Dpi);
            Color.Serialize(writer);
        }
        public override string ToString()
        {
            return String.Format("{0} Color: {1}", Dpi, Color);
        }
    }

}
