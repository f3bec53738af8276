/*
 * Represents a game entry by executable path and icon. It is stored as a fixed marker Int32, the
 * 16-byte ID and the two strings, and reading rejects a stream whose first Int32 is not that
 * marker. Two links count as equal when their executable paths match, ignoring case under the
 * current culture.
 */
using ValriRex.Common;
using System;
using System.IO;

namespace ValriRex.Model
{
    public class GameLink : IPersistObject
    {
        private const int HEADER = 2138301849;

        public Guid ID { get; set; }

        public string Executable { get; set; }

        public string Icon { get; set; }

        public bool IsAdd { get; set; }
        public bool Actived { get; set; }
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);

            writer.Write(ID.ToByteArray());

            // BinaryWriter.Write(string) throws on null, so missing strings are replaced with
            // empty ones; this changes the properties themselves, not just the bytes written.
            if (Executable == null)
            {
                Executable = string.Empty;
            }

            if (Icon == null)
            {
                Icon = string.Empty;
            }

            writer.Write(Executable);
            writer.Write(Icon);
        }

        public GameLink()
        {
            ID = System.Guid.NewGuid();
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("Gamelink.Deserialize");
            }

            ID = new System.Guid(reader.ReadBytes(16));

            Executable = reader.ReadString();
            Icon = reader.ReadString();
        }

        /// <summary>
        /// Does not run the parameterless constructor; ID comes from the stream instead of a new
        /// GUID.
        /// </summary>
        public GameLink(BinaryReader reader, int version)
        {
            Deserialize(reader, version);
        }

        public override bool Equals(object obj)
        {
            if (obj is GameLink)
            {
                GameLink other = (GameLink)obj;
                return string.Equals(Executable, other.Executable, System.StringComparison.CurrentCultureIgnoreCase);
            }

            return base.Equals(obj);
        }
    }
}
