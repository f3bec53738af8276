namespace ValriRex.Common
{
    /// <summary>
    /// A colour at a position 0..1 of a gradient.
    /// </summary>
    public class ColorStop
    {
        public Color Color { get; set; }
        public float Position { get; set; }

        public ColorStop Clone()
        {
            return new ColorStop
            {
                Color = Color == null ? null : new Color { A = Color.A, R = Color.R, G = Color.G, B = Color.B },
                Position = Position
            };
        }
    }
}
