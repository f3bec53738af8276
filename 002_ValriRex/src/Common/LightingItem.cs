/*
 * Holds one colour cell at a grid position, persisted in a versioned binary format, and can fold
 * the colours of other cells at the same position into its own. Callers add sub-items with
 * AddSubItem, call BlendColors to combine them, and call ClearSubItems before collecting again.
 */
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRex.Common
{
    public class LightingItem : IPersistObject
    {
        public Guid ID { get; set; }

        public int X { get; set; }
        public int Y { get; set; }
        public Color Color { get; set; }
        public int Step { get; set; }

        public bool On { get; set; }

        public Color FromColor { get; set; }

        public Color ToColor { get; set; }

        public DateTime Timestamp { get; set; }

        public KeyCode Key { get; set; }

        /// <summary>
        /// Filled only through AddSubItem, so every entry shares this item's X and Y and was on
        /// when added.
        /// </summary>
        private List<LightingItem> _subitems = new List<LightingItem>();

        /// <summary>
        /// A new item has no colour yet: transparent black, which Serialize and the blending read.
        /// </summary>
        public LightingItem()
        {
            On = true;
            ID = Guid.NewGuid();
            Color = new Color();
        }

        public void AddSubItem(LightingItem item)
        {
            if (item.X != X || item.Y != Y || !item.On) return;
            _subitems.Add(item);
        }

        /// <summary>
        /// Returns at once if already opaque. Otherwise it blends the current colour with each
        /// sub-item in insertion order and stops as soon as the result reaches alpha 255; an opaque
        /// result is kept, else it gets one final blend with Color.White(0), the same step taken
        /// when there are no sub-items.
        /// </summary>
        public void BlendColors()
        {
            if (Color.A == 255) return;
            var from = Color;
            var to = Color.White(0);
            var newColor = Color.White(0);

            if (_subitems.Count == 0)
            {
                newColor = Color.Blend(from, Color.White(0));
                Color = newColor;
                return;
            }

            for (int i = 0; i < _subitems.Count; i++)
            {
                to = _subitems[i].Color;
                newColor = Color.Blend(from, to);
                from = newColor;
                if (from.A == 255) break;
            }

            if (from.A == 255)
            {
                Color = from;
                return;
            }

            Color = Color.Blend(from, Color.White(0));
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so ID and On come only from the stream;
        /// for version 17 or lower ID stays Guid.Empty.
        /// </summary>
        public LightingItem(BinaryReader reader, int version)
        {
            Deserialize(reader, version);
        }

        /// <summary>
        /// The copy gets a fresh ID from the default constructor and leaves out Timestamp and
        /// sub-items.
        /// </summary>
        internal LightingItem Clone()
        {
            return new LightingItem
            {
                Color = this.Color,
                On = this.On,
                Step = this.Step,
                X = this.X,
                Y = this.Y,
                FromColor = this.FromColor,
                ToColor = this.ToColor,
                Key = Key
            };
        }

        internal LightingItem Clone(bool on)
        {
            var item = Clone();
            item.On = on;
            return item;
        }

        public override string ToString()
        {
            if (On)
            {
                return $"[{X},{Y}]: {Color.ToString()}";
            }
            else return "";
        }

        /// <summary>
        /// Equality is by grid position only, ignoring colour, state and ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is LightingItem item)
            {
                return item.X == X && item.Y == Y;
            }
            return false;
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(ID.ToByteArray());
            // X and Y are written as single bytes, so only 0 to 255 survive; 300 would come back
            // as 44.
            writer.Write((byte)X);
            writer.Write((byte)Y);
            writer.Write(On);
            Color.Serialize(writer);
            writer.Write((int)Key);
        }
        public void Deserialize(BinaryReader reader, int version)
        {
            // Fields are read in the Serialize order; the ID exists only from version 18 and the
            // key from version 31, so older data keeps Guid.Empty and the default key.
            if (version > 17)
                ID = new Guid(reader.ReadBytes(16));
            X = reader.ReadByte();
            Y = reader.ReadByte();
            On = reader.ReadBoolean();
            Color = new Color(reader, version);
            if (version > 30) Key = (KeyCode)reader.ReadInt32();
        }

        public void ClearSubItems()
        {
            _subitems.Clear();
        }
    }
}
