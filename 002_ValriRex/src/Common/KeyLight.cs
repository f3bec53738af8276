/*
 * Stores a lit key's grid position and RGB colour, with a fixed binary layout and a conversion to
 * a KeyMap.
 */
using ValriRex.Model;
using System;
using System.IO;

namespace ValriRex.Common
{
    public class KeyLight : IPersistObject
    {
        public Guid ID { get; set; }

        public ushort X { get; set; }
        public ushort Y { get; set; }
        public Color Color { get; set; }

        public KeyLight()
        {
            ID = Guid.NewGuid();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Color.R);
            writer.Write(Color.G);
            writer.Write(Color.B);
        }

        /// <summary>
        /// Reads the Serialize layout, two ushorts then three bytes, and ignores version; alpha is
        /// not stored, so Color is rebuilt with Color.FromRGB.
        /// </summary>
        public void Deserialize(BinaryReader reader, int version)
        {
            X = reader.ReadUInt16();
            Y = reader.ReadUInt16();
            var R = reader.ReadByte();
            var G = reader.ReadByte();
            var B = reader.ReadByte();
            Color = Color.FromRGB(R, G, B);
        }

        /// <summary>
        /// X becomes Column and Y becomes Row.
        /// </summary>
        public KeyMap ToKeyMap()
        {
            return new KeyMap { Row = Y, Column = X, Color = this.Color };
        }
    }
}
