/*
 * Helpers for matrix configs: DataContractSerializer round trips between objects and byte arrays,
 * and the mapping from a matrix effect to its keyboard effect number.
 */
using System.IO;
using System.Runtime.Serialization;
using ValriRex.Common.Effects.MatrixConfigs.Commons;

namespace ValriRex.Common.Effects.MatrixConfigs
{
    internal static class MatrixExtension
    {
        /// <summary>
        /// A null buffer gives null. The serializer is built for T, so the bytes must have been
        /// written for the same type.
        /// </summary>
        public static T Buffer2Object<T>(this byte[] buffers) where T : class
        {
            if (buffers == null)
                return null;
            using (MemoryStream memoryStream = new MemoryStream(buffers))
            {
                var _object = (T)new DataContractSerializer(typeof(T)).ReadObject(memoryStream);
                return _object;
            }
        }

        /// <summary>
        /// A null object gives null. typeof(T) is the static type at the call site, which is why
        /// callers cast to the concrete config first.
        /// </summary>
        public static byte[] Object2Buffer<T>(this T currentObject) where T : class
        {
            if (currentObject == null)
                return null;
            using (MemoryStream memoryStream = new MemoryStream())
            {
                new DataContractSerializer(typeof(T)).WriteObject(memoryStream, currentObject);
                return memoryStream.ToArray();
            }
        }

        internal static byte GetOriginEffect(this MatrixEffects matrixType)
        {
            // Sets the top bit, so values 0 to 127 map to 128 to 255; for example, 3 becomes 131.
            return (byte)((byte)matrixType | 0x80);
        }
    }
}
