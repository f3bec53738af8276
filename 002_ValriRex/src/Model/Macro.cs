/*
 * Models a recorded macro as an ordered list of input events, with binary storage, cloning and a
 * readable listing. MacroItem is one keyboard or mouse event: a Windows-style message code in
 * Action, extra data, a time and a key. Macro holds the item list plus its name, timing and
 * playback settings. Both types write a marker Int32 and then fields in a fixed order; reading
 * checks the marker and gates fields on the format version so older streams still load.
 * Macro.ToString builds one line per item from MacroItem.ToString.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Windows.Foundation;

namespace ValriRex.Model
{
    public class MacroItem : IPersistObject
    {
        private const int HEADER = 456499998;

        /// <summary>
        /// Standard Windows message codes; Action holds one of these or one of the extra button
        /// codes below.
        /// </summary>
        public const int WM_KEYDOWN = 0x100;
        public const int WM_KEYUP = 0x101;

        public const int WM_SYSKEYDOWN = 0x104;
        public const int WM_SYSKEYUP = 0x105;

        public const int WM_MOUSEFIRST = 0x200;

        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_LBUTTONDBLCLK = 0x0203;
        public const int WM_RBUTTONDOWN = 0x0204;
        public const int WM_RBUTTONUP = 0x0205;
        public const int WM_RBUTTONDBLCLK = 0x0206;
        public const int WM_MBUTTONDOWN = 0x0207;
        public const int WM_MBUTTONUP = 0x0208;
        public const int WM_MBUTTONDBLCLK = 0x0209;
        public const int WM_MOUSEWHEEL = 0x020A;
        public const int WM_XBUTTONDOWN = 0x020B;
        public const int WM_XBUTTONUP = 0x020C;
        public const int WM_XBUTTONDBLCLK = 0x020D;
        public const int WM_MOUSEHWHEEL = 0x020E;

        #region 4,5,6,7,8,9,10,11,12,13,high/low dpi
        /// <summary>
        /// Codes from 0x0500 on are defined here for extra buttons; each button's up code is even
        /// and its down code is one higher.
        /// </summary>
        public const int WM_BUTTON4UP = 0x0500;
        public const int WM_BUTTON4DOWN = 0x0501;
        public const int WM_BUTTON5UP = 0x0502;
        public const int WM_BUTTON5DOWN = 0x0503;
        public const int WM_BUTTON6UP = 0x0504;
        public const int WM_BUTTON6DOWN = 0x0505;
        public const int WM_BUTTON7UP = 0x0506;
        public const int WM_BUTTON7DOWN = 0x0507;
        public const int WM_BUTTON8UP = 0x0508;
        public const int WM_BUTTON8DOWN = 0x0509;
        public const int WM_BUTTON9UP = 0x050a;
        public const int WM_BUTTON9DOWN = 0x050b;
        public const int WM_BUTTON10UP = 0x050c;
        public const int WM_BUTTON10DOWN = 0x050d;
        public const int WM_BUTTON11UP = 0x050e;
        public const int WM_BUTTON11DOWN = 0x050f;
        public const int WM_BUTTON12UP = 0x0510;
        public const int WM_BUTTON12DOWN = 0x0511;
        public const int WM_BUTTON13UP = 0x0512;
        public const int WM_BUTTON13DOWN = 0x0513;

        #endregion

        /// <summary>
        /// Macro item type
        /// </summary>
        public MacroType Type { get; set; }

        /// <summary>
        /// Keyboard action type. one of WM_KEYDOWN, WM_KEYUP, WM_SYSKEYDOWN, WM_SYSKEYUP
        /// </summary>
        public Int32 Action { get; set; }

        public Guid ID { get; set; }

        /// <summary>
        /// True for every down code defined above, keyboard or mouse, and false for up,
        /// double-click, move and wheel codes.
        /// </summary>
        public bool IsPressed
        {
            get
            {
                if (Action == WM_KEYDOWN || Action == WM_SYSKEYDOWN || Action == WM_LBUTTONDOWN || Action == WM_RBUTTONDOWN ||
                    Action == WM_MBUTTONDOWN || Action == WM_XBUTTONDOWN || Action == WM_BUTTON4DOWN || Action == WM_BUTTON5DOWN ||
                    Action == WM_BUTTON6DOWN || Action == WM_BUTTON7DOWN || Action == WM_BUTTON8DOWN || Action == WM_BUTTON9DOWN
                    || Action == WM_BUTTON10DOWN || Action == WM_BUTTON11DOWN || Action == WM_BUTTON12DOWN || Action == WM_BUTTON13DOWN)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// For mouse events, ToString reads its high 16 bits as the X button flags or as the signed
        /// wheel delta.
        /// </summary>
        public UInt32 Data { get; set; }

        public UInt32 Time { get; set; }

        /// <summary>
        /// Keyboard key
        /// </summary>
        public KeyCode Key { get; set; }

        /// <summary>
        /// Data related to keyboard event
        /// </summary>
        public Byte KeyData { get; set; }

        /// <summary>
        /// An item defaults to Keyboard with a fresh ID.
        /// </summary>
        public MacroItem()
        {
            Type = MacroType.Keyboard;
            ID = System.Guid.NewGuid();
        }

        /// <summary>
        /// Selected and Sibling are not written by Serialize and not copied by Clone.
        /// </summary>
        public bool Selected { get; set; }

        public MacroItem Sibling { get; set; }

        /// <summary>
        /// Writes ID, Type and Action as Int32, Data and Time as UInt32, and Key as UInt16.
        /// Deserialize reads them in the same order, so the two change together.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);

            writer.Write(ID.ToByteArray());
            writer.Write((Int32)Type);
            writer.Write(Action);
            writer.Write((UInt32)Data);
            writer.Write((UInt32)Time);
            writer.Write((ushort)Key);
        }

        public void Deserialize(BinaryReader reader, int version)
        {
            var macroHeader = reader.ReadInt32();
            if (HEADER != macroHeader)
            {
                throw new FormatException("MacroItem.Deserialize");
            }

            // Items from streams before version 15 carry no ID and keep whatever ID the item
            // already had.
            if (version >= 15)
            {
                ID = new System.Guid(reader.ReadBytes(16));
            }

            Type = (MacroType)reader.ReadInt32();
            Action = reader.ReadInt32();
            Data = reader.ReadUInt32();
            Time = reader.ReadUInt32();
            Key = (KeyCode)reader.ReadUInt16();
        }

        /// <summary>
        /// The copy gets a new ID from the constructor and starts unselected with no sibling.
        /// </summary>
        public MacroItem Clone()
        {
            var macroItem = new MacroItem();
            macroItem.Type = Type;
            macroItem.Action = Action;
            macroItem.Data = Data;
            macroItem.Time = Time;
            macroItem.Key = Key;
            return macroItem;
        }

        /// <summary>
        /// Keyboard items read as key name, direction and time; a key-down with Time 20 ends in
        /// "Down: 20ms". Mouse items map Action to a fixed label, and other types fall back to the
        /// type name.
        /// </summary>
        public override string ToString()
        {
            if (Type == MacroType.Keyboard)
            {
                var s = "Up";
                // Any code other than the two keyboard down codes, including WM_KEYUP and
                // WM_SYSKEYUP, is shown as Up.
                if (Action == WM_KEYDOWN || Action == WM_SYSKEYDOWN)
                {
                    s = "Down";
                }

                var k = KeyUtils.GetBindName(Key);
                return string.Format("{0} - {1}: {2}ms", k, s, Time);
            }
            else if (Type == MacroType.Mouse)
            {
                string strMouseItem = string.Empty;
                switch (Action)
                {
                    case WM_LBUTTONUP:
                        strMouseItem = "Left Mouse Up";
                        break;
                    case WM_LBUTTONDOWN:
                        strMouseItem = "Left Mouse Down";
                        break;
                    case WM_RBUTTONUP:
                        strMouseItem = "Right Mouse Up";
                        break;
                    case WM_RBUTTONDOWN:
                        strMouseItem = "Right Mouse Down";
                        break;
                    // Bits 16 and 17 select the backward and forward buttons. Both are tested, so
                    // if both are set the forward label wins, and if neither is set the label
                    // stays empty.
                    case WM_XBUTTONUP:
                        if ((Data & 0x010000) == 0x010000) {
                            strMouseItem = "Backward Up";
                        }
                        if ((Data & 0x020000) == 0x020000) {
                            strMouseItem = "Forward Up";
                        }
 
                        break;
                    case WM_XBUTTONDOWN:
                        if ((Data & 0x010000) == 0x010000) {
                            strMouseItem = "Backward Down";
                        }
                        if ((Data & 0x020000) == 0x020000) {
                            strMouseItem = "Forward Down";
                        }
           
                        break;


                    case WM_BUTTON4UP:
                        strMouseItem = "M Button 4 Up";
                        break;
                    case WM_BUTTON4DOWN:
                        strMouseItem = "M Button 4 Down";
                        break;
                    case WM_BUTTON5UP:
                        strMouseItem = "M Button 5 Up";
                        break;
                    case WM_BUTTON5DOWN:
                        strMouseItem = "M Button 5 Down";
                        break;
                    case WM_BUTTON6UP:
                        strMouseItem = "M Button 6 Up";
                        break;
                    case WM_BUTTON6DOWN:
                        strMouseItem = "M Button 6 Down";
                        break;
                    case WM_BUTTON7UP:
                        strMouseItem = "M Button 7 Up";
                        break;
                    case WM_BUTTON7DOWN:
                        strMouseItem = "M Button 7 Down";
                        break;
                    case WM_BUTTON8UP:
                        strMouseItem = "M Button 8 Up";
                        break;
                    case WM_BUTTON8DOWN:
                        strMouseItem = "M Button 8 Down";
                        break;
                    case WM_BUTTON9UP:
                        strMouseItem = "M Button DPI Up";
                        break;
                    case WM_BUTTON9DOWN:
                        strMouseItem = "M Button DPI Down";
                        break;
                    case WM_BUTTON10UP:
                        strMouseItem = "M Lilt Left Up";
                        break;
                    case WM_BUTTON10DOWN:
                        strMouseItem = "M Lilt Left Down";
                        break;
                    case WM_BUTTON11UP:
                        strMouseItem = "M Lilt Right Up";
                        break;
                    case WM_BUTTON11DOWN:
                        strMouseItem = "M Lilt Right Down";
                        break;
                    case WM_MOUSEWHEEL:
                        // The wheel delta is the high word read as a signed 16-bit value. Data
                        // 0x00780000 gives 120 and "Scroll Down", while 0xFF880000 gives -120 and
                        // "Scroll Up".
                        if ((Int16)((Data >> 16) & 0xFFFF) > 0)
                        {
                            strMouseItem = "Scroll Down";
                        }
                        else
                        {
                            strMouseItem = "Scroll Up";
                        }
                        break;
                }

                // Mouse codes with no case above, such as WM_MOUSEMOVE or the middle-button codes,
                // return an empty string.
                return strMouseItem;
            }

            return base.ToString();
        }
    }

    public class Macro : IPersistObject
    {
        private const int HEADER = 625329748;

        public event TypedEventHandler<Macro, bool> MacroUpdated;

        /// <summary>
        /// Raises MacroUpdated only when a handler is attached, because the event is null when
        /// there are none.
        /// </summary>
        public void OnMacroUpdated(Macro macro, bool finished)
        {
            if (MacroUpdated != null)
            {
                MacroUpdated(macro, finished);
            }
        }

        /// <summary>
        /// Macro name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Standard timing
        /// </summary>
        public int StandardTiming { get; set; }

        /// <summary>
        /// Use standard timing or timestamp
        /// </summary>
        public bool UseStandardTiming { get; set; }

        /// <summary>
        /// Whether the macro is shown expanded
        /// </summary>
        public bool Expanded { get; set; }
        /// <summary>
        /// Unique ID
        /// </summary>
        public Guid ID { get; set; }

        public List<MacroItem> Items { get; private set; }

        public MacroPlayMode PlayMode { get; set; }

        public int PlayTimes { get; set; }

        /// <summary>
        /// These defaults remain in place for any fields that an older stream does not supply:
        /// timing off at 20, play once, collapsed.
        /// </summary>
        public Macro()
        {
            Items = new List<MacroItem>();
            ID = System.Guid.NewGuid();
            StandardTiming = 20;
            UseStandardTiming = false;
            PlayMode = MacroPlayMode.Once;
            PlayTimes = 1;
            Expanded = false;
        }

        /// <summary>
        /// Chains to the parameterless constructor so Items exists and the defaults are set before
        /// the stream is read.
        /// </summary>
        public Macro(BinaryReader reader, int version) : this()
        {
            Deserialize(reader, version);
        }

        /// <summary>
        /// Save to stream
        /// </summary>
        /// <param name="writer">Stream writer</param>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(HEADER);

            writer.Write(ID.ToByteArray());

            writer.Write(Name);
            writer.Write(UseStandardTiming);
            writer.Write(StandardTiming);
            writer.Write((byte)PlayMode);
            writer.Write(PlayTimes);
            writer.Write(Expanded);

            // Items come after all of the macro's own fields; Deserialize reads them back at the
            // same point.
            Utils.SerializePersistObjects(Items, writer);
        }

        /// <summary>
        /// Load from stream
        /// </summary>
        /// <param name="reader">Stream reader</param>
        public void Deserialize(BinaryReader reader, int version)
        {
            if (reader.ReadInt32() != HEADER)
            {
                throw new FormatException("Macro.Deserialize");
            }

            ID = new System.Guid(reader.ReadBytes(16));

            Name = reader.ReadString();
            // Fields were added in steps, each check nested in the previous one: version 2 adds
            // the timing pair, 3 adds play mode and count, and 23 adds Expanded. For example, a
            // version 10 stream supplies timing and playback but leaves Expanded at its default.
            if (version > 1)
            {
                UseStandardTiming = reader.ReadBoolean();
                StandardTiming = reader.ReadInt32();

                if (version > 2)
                {
                    PlayMode = (MacroPlayMode)reader.ReadByte();
                    PlayTimes = reader.ReadInt32();
                    if (version > 22)
                    {
                        Expanded = reader.ReadBoolean();
                    }
                }
            }

            Utils.DeserializePersistObjects(Items, reader, version);
        }

        /// <summary>
        /// Each item is cloned so that edits to the copy's items do not reach this macro. The copy
        /// keeps this macro's ID, whereas the item clones get new IDs.
        /// </summary>
        public Macro Clone()
        {
            var macro = new Macro();
            macro.Name = Name;

            foreach (var i in Items)
            {
                var clone = i.Clone();
                macro.Items.Add(clone);
            }

            macro.StandardTiming = StandardTiming;
            macro.UseStandardTiming = UseStandardTiming;
            macro.PlayMode = PlayMode;
            macro.PlayTimes = PlayTimes;
            macro.ID = ID;
            macro.Expanded = Expanded;

            return macro;
        }

        /// <summary>
        /// Lines are joined with line breaks and there is none after the last; an empty macro gives
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            for (var i = 0; i < Items.Count; i++)
            {
                if (i > 0)
                {
                    sb.AppendLine();
                }

                sb.Append(Items[i].ToString());
            }
            return sb.ToString();
        }
    }
}
