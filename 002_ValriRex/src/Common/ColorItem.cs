using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRex.Common
{
    /// <summary>
    /// The colour setting of an effect or a preset slot: one solid colour, two colours or a
    /// gradient of stops, optionally random. Stored as ID, type, random flag, angle, then the
    /// stops (position and colour).
    /// </summary>
    public class ColorItem : IPersistObject
    {
        // The parameterless constructor must stay the first one declared:
        // Utils.DeserializePersistObjects invokes GetConstructors()[0] with no arguments.
        public ColorItem()
        {
            ID = Guid.NewGuid();
            Colors = new List<ColorStop>();
            Type = ColorType.Solid;
        }

        public ColorItem(Color color) : this()
        {
            SetSolidColor(color);
        }

        public ColorItem(ColorItem item) : this()
        {
            CopyFrom(item);
        }

        public ColorItem(BinaryReader reader, int version) : this()
        {
            Deserialize(reader, version);
        }

        public Guid ID { get; set; }
        public ColorType Type { get; set; }
        public bool IsRandom { get; set; }

        /// <summary>
        /// Marks the UI's "add" placeholder; it is never stored.
        /// </summary>
        public bool IsAdd { get; set; }
        public double Angle { get; set; }
        public List<ColorStop> Colors { get; private set; }

        /// <summary>
        /// A rainbow gradient.
        /// </summary>
        public static ColorItem DefaultGradientColor
        {
            get
            {
                var item = new ColorItem { Type = ColorType.Gradiential };
                var colors = new[]
                {
                    Color.FromRGB(255, 0, 0), Color.FromRGB(255, 255, 0), Color.FromRGB(0, 255, 0),
                    Color.FromRGB(0, 255, 255), Color.FromRGB(0, 0, 255), Color.FromRGB(255, 0, 255),
                    Color.FromRGB(255, 0, 0)
                };
                for (int i = 0; i < colors.Length; i++)
                {
                    item.Add(new ColorStop { Color = colors[i], Position = (float)i / (colors.Length - 1) });
                }
                return item;
            }
        }

        /// <summary>
        /// The theme colour and blue, as two solid colours.
        /// </summary>
        public static ColorItem DefaultDualColor
        {
            get
            {
                var item = new ColorItem { Type = ColorType.TwoSolid };
                item.Add(new ColorStop { Color = Color.ThemeColor, Position = 0 });
                item.Add(new ColorStop { Color = Color.FromRGB(0, 0, 255), Position = 1 });
                return item;
            }
        }

        public void Add(ColorStop stop)
        {
            lock (this)
            {
                Colors.Add(stop);
            }
        }

        public void ClearStops()
        {
            lock (this)
            {
                Colors.Clear();
            }
        }

        /// <summary>
        /// The first stop's colour, or the theme colour when there is none.
        /// </summary>
        public Color GetSolidColor()
        {
            lock (this)
            {
                var stop = Colors.FirstOrDefault();
                return stop?.Color ?? Color.ThemeColor;
            }
        }

        /// <summary>
        /// Makes this a single solid colour.
        /// </summary>
        public void SetSolidColor(Color color)
        {
            lock (this)
            {
                Type = ColorType.Solid;
                Colors.Clear();
                Colors.Add(new ColorStop { Color = color, Position = 0 });
            }
        }

        public ColorItem Clone()
        {
            var item = new ColorItem();
            item.CopyFrom(this);
            return item;
        }

        /// <summary>
        /// Copies everything but the ID; the stops are copied, not shared.
        /// </summary>
        public void CopyFrom(ColorItem item)
        {
            if (item == null)
            {
                return;
            }
            List<ColorStop> stops;
            lock (item)
            {
                stops = item.Colors.Select(o => o.Clone()).ToList();
            }
            lock (this)
            {
                Type = item.Type;
                IsRandom = item.IsRandom;
                IsAdd = item.IsAdd;
                Angle = item.Angle;
                Colors.Clear();
                Colors.AddRange(stops);
            }
        }

        public void Serialize(BinaryWriter writer)
        {
            lock (this)
            {
                writer.Write(ID.ToByteArray());
                writer.Write((int)Type);
                writer.Write(IsRandom);
                writer.Write(Angle);
                writer.Write(Colors.Count);
                foreach (var stop in Colors)
                {
                    writer.Write(stop.Position);
                    (stop.Color ?? new Color()).Serialize(writer);
                }
            }
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            lock (this)
            {
                ID = new Guid(reader.ReadBytes(16));
                Type = (ColorType)reader.ReadInt32();
                IsRandom = reader.ReadBoolean();
                Angle = reader.ReadDouble();
                var count = reader.ReadInt32();
                Colors.Clear();
                for (int i = 0; i < count; i++)
                {
                    var position = reader.ReadSingle();
                    Colors.Add(new ColorStop { Position = position, Color = new Color(reader, version) });
                }
            }
        }
    }
}
