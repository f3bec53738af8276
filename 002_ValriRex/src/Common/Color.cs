using System;
using System.IO;

namespace ValriRex.Common
{
    /// <summary>
    /// An ARGB colour. It is a class: effects change colours in place (Reset, ColorVivid), and it
    /// round-trips through JSON (public A, R, G, B and a parameterless constructor).
    /// </summary>
    public class Color
    {
        private static readonly Random random = new Random();

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public Color()
        {
        }

        public Color(BinaryReader reader, int version)
        {
            A = reader.ReadByte();
            R = reader.ReadByte();
            G = reader.ReadByte();
            B = reader.ReadByte();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(A);
            writer.Write(R);
            writer.Write(G);
            writer.Write(B);
        }

        /// <summary>
        /// The brand red the UI uses for new lightings.
        /// </summary>
        public static Color ThemeColor
        {
            get { return FromRGB(255, 0, 0); }
        }

        public static Color FromRGB(int r, int g, int b)
        {
            return new Color { A = 255, R = (byte)r, G = (byte)g, B = (byte)b };
        }

        public static Color White(int alpha)
        {
            return new Color { A = (byte)alpha, R = 255, G = 255, B = 255 };
        }

        public static Color RandomColor()
        {
            lock (random)
            {
                return FromRGB(random.Next(256), random.Next(256), random.Next(256));
            }
        }

        /// <summary>
        /// The colour at position 0..1 on the straight line from one colour to the other, alpha
        /// included.
        /// </summary>
        public static Color GetGradientColor(Color from, Color to, double position)
        {
            position = Math.Max(0.0, Math.Min(1.0, position));
            return new Color
            {
                A = (byte)Math.Round(from.A + (to.A - from.A) * position),
                R = (byte)Math.Round(from.R + (to.R - from.R) * position),
                G = (byte)Math.Round(from.G + (to.G - from.G) * position),
                B = (byte)Math.Round(from.B + (to.B - from.B) * position)
            };
        }

        /// <summary>
        /// Composes top over below ("over" operator) as it shows over black: R, G and B come out
        /// premultiplied, so a translucent colour over a transparent one is dimmed (keys show no
        /// alpha). A fully transparent pair gives transparent black.
        /// </summary>
        public static Color Blend(Color top, Color below)
        {
            double at = top.A / 255.0;
            double ab = below.A / 255.0;
            double a = at + ab * (1 - at);
            if (a <= 0)
            {
                return new Color();
            }
            Func<byte, byte, byte> mix = (ct, cb) => (byte)Math.Round(ct * at + cb * ab * (1 - at));
            return new Color
            {
                A = (byte)Math.Round(a * 255),
                R = mix(top.R, below.R),
                G = mix(top.G, below.G),
                B = mix(top.B, below.B)
            };
        }

        /// <summary>
        /// A copy of this colour whose alpha is fraction (0..1) of full.
        /// </summary>
        public Color ColorWithAlpha(double fraction)
        {
            fraction = Math.Max(0.0, Math.Min(1.0, fraction));
            return new Color { A = (byte)Math.Round(fraction * 255), R = R, G = G, B = B };
        }

        /// <summary>
        /// Raises the saturation of this colour: each channel moves away from the grey level by
        /// rate percent.
        /// </summary>
        public void ColorVivid(int rate)
        {
            double grey = (R + G + B) / 3.0;
            double k = 1 + rate / 100.0;
            R = Clamp(grey + (R - grey) * k);
            G = Clamp(grey + (G - grey) * k);
            B = Clamp(grey + (B - grey) * k);
        }

        /// <summary>
        /// Makes this colour transparent black.
        /// </summary>
        public void Reset()
        {
            A = 0;
            R = 0;
            G = 0;
            B = 0;
        }

        private static byte Clamp(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }

        public override bool Equals(object obj)
        {
            return obj is Color c && c.A == A && c.R == R && c.G == G && c.B == B;
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public override string ToString()
        {
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }
}
