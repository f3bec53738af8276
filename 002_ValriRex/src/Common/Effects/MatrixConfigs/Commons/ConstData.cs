/*
 * Holds a byte constant with only its highest bit, bit 7 (0x80), set.
 */
namespace ValriRex.Common.Effects.MatrixConfigs.Commons
{
    internal static class ConstData
    {
        public const byte MATRIX_START_BITMASK = 0b1000_0000;
    }
}
