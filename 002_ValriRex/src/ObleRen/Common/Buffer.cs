/*
 * Implements IBuffer over a byte array: Capacity follows the array size, and Length starts at zero
 * and is set by callers.
 */
using System;
using Windows.Storage.Streams;


namespace ObleRen.Common
{
    public class Buffer : IBuffer
    {
        public Buffer(uint capacity)
        {
            Bytes = new byte[(int)capacity];
        }

        public uint Capacity => (uint)(Bytes?.Length ?? 0);

        public uint Length { get; set; }

        public byte[] Bytes { get; set; }
    }
}
