using System.Collections.Generic;
using System.IO;

namespace ValriRex.Common
{
    /// <summary>
    /// Writes and reads lists of persist objects as an Int32 count followed by the objects, through
    /// Utils.
    /// </summary>
    public static class PersistObjectListExtensions
    {
        public static void SerializePersistObjects<T>(this IList<T> list, BinaryWriter writer) where T : IPersistObject
        {
            Utils.SerializePersistObjects(list, writer);
        }

        public static void DeserializePersistObjects<T>(this ICollection<T> list, BinaryReader reader, int version) where T : IPersistObject
        {
            Utils.DeserializePersistObjects(list, reader, version);
        }
    }
}
