/*
 * Converts bool, float and double to a long that holds the same bits, and back. The conversions
 * write the value with BinaryWriter and read it back as another type from the same memory stream.
 * Writer and reader use the same byte order, so the bit pattern is kept exactly.
 */
using System;
using System.IO;

namespace ValriRex.Common.Devices
{
    public static class ExtraPropertyUtils
    {
        /// <summary>
        /// true maps to 1 and false to 0; Boolean below reads any nonzero value as true.
        /// </summary>
        public static long ExtraPropertyValue(this bool val)
        {
            return val ? 1L : 0L;
        }

        /// <summary>
        /// The 4 bytes are read back as an unsigned int, so the result is never negative. For
        /// example, 1.0f becomes 0x3F800000, which is 1065353216.
        /// </summary>
        public static long ExtraPropertyValue(this float val)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(val);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    return reader.ReadUInt32();
                }
            }
        }

        /// <summary>
        /// All 8 bytes become the long, so a negative double gives a negative long. For example,
        /// 1.0 becomes 0x3FF0000000000000.
        /// </summary>
        public static long ExtraPropertyValue(this double val)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(val);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    return reader.ReadInt64();
                }
            }
        }

        public static float Float(this long val)
        {
            // Only the low 32 bits are kept; this reverses the float packing above, and any higher
            // bits are discarded.
            uint convertVal = (uint)(val & 0xFFFFFFFF);
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(convertVal);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    return reader.ReadSingle();
                }
            }

        }

        /// <summary>
        /// Uses all 64 bits, the reverse of the double packing.
        /// </summary>
        public static double Double(this long val)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(val);
                stream.Position = 0;
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    return reader.ReadDouble();
                }
            }

        }

        public static bool Boolean(this long val)
        {
            return val != 0 ? true : false;
        }
    }
}
