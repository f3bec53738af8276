/*
 * Describes one key of a keyboard layout: its drawn rectangle, grid row and column, a linked row
 * and column, byte coordinates in a key matrix and an LED matrix, plus color, highlight,
 * brightness and active state. Serialize writes the fields in a fixed order ending with a tail
 * constant, and Deserialize must read them back in the same order. For versions above 27,
 * Deserialize also reads the linked cell. Equality and hashing look only at Column and Row, and
 * ToKeyLight reduces a key to its cell and color.
 */
using ValriRex.Model;
using System;
using System.Drawing;
using System.IO;

namespace ValriRex.Common
{
    public class KeyMap : IPersistObject
    {
        /// <summary>
        /// Written after every record and consumed by Deserialize, so the stream ends up positioned
        /// after the record.
        /// </summary>
        private const int SERIALIZE_TAILER = 881009682;
        public Guid ID { get; set; }
        public Point Position { get; set; }
        public Size Size { get; set; }
        public KeyCode Key { get; set; }
        public Color Color { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int LinkRow { get; set; }
        public int LinkColum { get; set; }
        public int Highlighted { get; set; }

        public double Brightness { get; set; }

        public bool Actived { get; set; }
        public KeyMatrix KeyMatrix { get; set; }
        public LEDMatrix LEDMatrix { get; set; }

        /// <summary>
        /// ID is not copied, so the clone keeps the new Guid made by the parameterless constructor.
        /// Both matrices are rebuilt from their X and Y values, so later edits to the clone's
        /// matrices do not reach this key.
        /// </summary>
        public KeyMap Clone()
        {
            var map = new KeyMap()
            {
                Position = Position,
                Size = Size,
                Key = Key,
                Color = Color.FromRGB(Color.R, Color.G, Color.B),
                Row = Row,
                Column = Column,
                Highlighted = Highlighted,
                Brightness = Brightness,
                Actived = Actived,
                KeyMatrix = new KeyMatrix() { X = KeyMatrix.X, Y = KeyMatrix.Y },
                LEDMatrix = new LEDMatrix() { X = LEDMatrix.X, Y = LEDMatrix.Y },
                LinkRow = LinkRow,
                LinkColum = LinkColum,
            };

            return map;
        }


        public KeyMap()
        {
            this.ID = Guid.NewGuid();
            KeyMatrix = new KeyMatrix();
            LEDMatrix = new LEDMatrix();
            // Starts each key black and unhighlighted. The other constructors then fill in their
            // own fields on top of this.
            this.Reset();
        }

        /// <summary>
        /// The write order is the record format and must match Deserialize exactly. After the
        /// GUID's 16 bytes come int fields, then the color's own encoding, then more ints, a
        /// double, a bool and four matrix coordinates.
        /// </summary>
        public void Serialize(BinaryWriter bw)
        {
            bw.Write(this.ID.ToByteArray());
            bw.Write(this.Position.X);
            bw.Write(this.Position.Y);
            bw.Write(this.Size.Width);
            bw.Write(this.Size.Height);
            bw.Write((int)this.Key);
            this.Color.Serialize(bw);
            bw.Write(this.Row);
            bw.Write(this.Column);
            bw.Write(this.LinkRow);
            bw.Write(this.LinkColum);
            bw.Write(this.Highlighted);
            bw.Write(this.Brightness);
            bw.Write(Actived);
            bw.Write(KeyMatrix.X);
            bw.Write(KeyMatrix.Y);
            bw.Write(LEDMatrix.X);
            bw.Write(LEDMatrix.Y);
            bw.Write(SERIALIZE_TAILER);
        }

        public void Deserialize(BinaryReader br, int version)
        {
            byte[] idData = br.ReadBytes(16);
            this.ID = new Guid(idData);
            int x = br.ReadInt32();
            int y = br.ReadInt32();
            this.Position = new System.Drawing.Point(x, y);
            x = br.ReadInt32();
            y = br.ReadInt32();
            this.Size = new System.Drawing.Size(x, y);
            this.Key = (KeyCode)br.ReadInt32();
            long pos = br.BaseStream.Position;
            // The color reads its own bytes and is passed the version, so its layout can change
            // with the format.
            this.Color = new Color(br, version);

            this.Row = br.ReadInt32();
            this.Column = br.ReadInt32();
            // Records of version 27 or lower have no linked cell. In that case LinkRow and
            // LinkColum keep whatever this instance already holds, which is 0 after the
            // parameterless constructor.
            if (version > 27)
            {
                LinkRow = br.ReadInt32();
                LinkColum = br.ReadInt32();
            }
            this.Highlighted = br.ReadInt32();
            this.Brightness = br.ReadDouble();
            Actived = br.ReadBoolean();
            KeyMatrix.X = br.ReadByte();
            KeyMatrix.Y = br.ReadByte();
            LEDMatrix.X = br.ReadByte();
            LEDMatrix.Y = br.ReadByte();
            // Reads the tail constant only to move past it; the value is not compared.
            var t = br.ReadInt32();

        }

        /// <summary>
        /// The linked cell starts out the same as the key's own cell.
        /// </summary>
        public KeyMap(KeyCode keyCode, int x, int y, int w, int h, int row, int column) : this()
        {
            Key = keyCode;
            Position = new Point(x, y);
            Size = new Size(w, h);
            Row = row;
            Column = column;
            LinkRow = row;
            LinkColum = column;
        }
        /// <summary>
        /// A key on row 0, column 0.
        /// </summary>
        public KeyMap(KeyCode keyCode, int x, int y, int w, int h) : this(keyCode, x, y, w, h, 0, 0)
        {
        }
        /// <summary>
        /// A key on the given row, column 0.
        /// </summary>
        public KeyMap(KeyCode keyCode, int x, int y, int w, int h, int row) : this(keyCode, x, y, w, h, row, 0)
        {
        }
        /// <summary>
        /// Sets only the LED matrix position; the key matrix stays at 0,0.
        /// </summary>
        public KeyMap(KeyCode keyCode, int x, int y, int w, int h, int row, int column, byte ledMatrixX, byte ledMatrixY) : this(keyCode, x, y, w, h, row, column, ledMatrixX, ledMatrixY, (byte)0, (byte)0)
        {

        }
        public KeyMap(KeyCode keyCode, int x, int y, int w, int h, int row, int column, byte ledMatrixX, byte ledMatrixY, byte keyMatrixX, byte keyMatrixY) : this(keyCode, x, y, w, h, row, column)
        {

            KeyMatrix.X = keyMatrixX;
            KeyMatrix.Y = keyMatrixY;
            LEDMatrix.X = ledMatrixX;
            LEDMatrix.Y = ledMatrixY;
        }
        /// <summary>
        /// Overrides the linked cell that the chained constructor set equal to row and column.
        /// </summary>
        public KeyMap(KeyCode keyCode, int x, int y, int w, int h, int row, int column, byte ledMatrixX, byte ledMatrixY, byte keyMatrixX, byte keyMatrixY, int linkRow, int linkColumn) : this(keyCode, x, y, w, h, row, column, ledMatrixX, ledMatrixY, keyMatrixX, keyMatrixY)
        {
            LinkRow = linkRow;
            LinkColum = linkColumn;
        }

        public void Reset()
        {
            Color = Color.FromRGB(0, 0, 0);
            Highlighted = 0;
        }
        public override string ToString()
        {
            return string.Format("{0}: {1} - {2}  {3}", Key, Column, Row, Color);

        }

        public override int GetHashCode()
        {
            // Combines the cell into one number, for example Column 3 and Row 7 give 30007.
            return (this.Column * 10000) + Row;
        }

        /// <summary>
        /// Two keys at the same Column and Row are equal whatever their other fields hold. Anything
        /// that is not a KeyMap falls back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is KeyMap)
            {
                KeyMap t = obj as KeyMap;
                return (t.Column == Column && t.Row == Row);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Column and Row are cast to ushort, so a negative value wraps, for example -1 becomes
        /// 65535.
        /// </summary>
        internal KeyLight ToKeyLight()
        {
            return new KeyLight()
            {
                X = (ushort)Column,
                Y = (ushort)Row,
                Color = Color
            };
        }
    }
}
