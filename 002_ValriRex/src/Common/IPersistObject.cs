using System;
using System.IO;

namespace ValriRex
{
    /// <summary>
    /// An object with an ID that writes itself to a binary stream and reads itself back.
    /// </summary>
    public interface IPersistObject
    {
        Guid ID { get; set; }

        void Serialize(BinaryWriter writer);

        void Deserialize(BinaryReader reader, int version);
    }
}
