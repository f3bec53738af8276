/*
 * Holds an X and a Y byte and formats both into a readable string.
 */
namespace ValriRex.Common
{
    public class LEDMatrix
    {
        public byte X { get; set; }
        public byte Y { get; set; }

        public override string ToString()
        {
            return string.Format("LED Matrix: X {0} Y {1}", X, Y);
        }
    }
}
