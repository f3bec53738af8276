namespace ValriRex.Devices.Keyboard
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// A copy of length bytes from start.
        /// </summary>
        public static byte[] SubArray(this byte[] data, int start, int length)
        {
            var result = new byte[length];
            System.Array.Copy(data, start, result, 0, length);
            return result;
        }
    }
}
