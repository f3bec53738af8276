namespace ValriRex.Common
{
    /// <summary>
    /// A key's place in the keyboard's scan matrix; the twin of LEDMatrix. X and Y are bytes, so
    /// each coordinate ranges 0 to 255.
    /// </summary>
    public class KeyMatrix
    {
        public byte X { get; set; }
        public byte Y { get; set; }

        public override string ToString()
        {
            return string.Format("Key Matrix: X {0} Y {1}", X, Y);
        }
    }
}
