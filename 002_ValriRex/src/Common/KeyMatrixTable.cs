/*
 * Provides fixed lookup tables from KeyCode values to byte X/Y coordinate pairs, plus a list that
 * attaches three integers to selected codes. KeyMatrixTable and KeyLEDMatrixTable have the same
 * shape. The constructor fills a private dictionary once, GetKeyMatrix looks a code up by key, and
 * GetKeyCode scans the entries to find the code at a given pair. The two tables place the same
 * keys at different pairs and cover different sets of codes, so a pair taken from one must not be
 * resolved against the other. SpecialKeyLEDMatrixTable keeps its values in a list that is searched
 * by code, and no instance shares data with another.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Common
{
    /// <summary>
    /// Coordinate table in which X runs from 0x00 to 0x09 and Y from 0x00 to 0x0B. Groups 0x00 to
    /// 0x04 fill all twelve Y slots, while groups 0x05 to 0x09 leave some slots empty.
    /// </summary>
    public sealed class KeyMatrixTable
    {
        /// <summary>
        /// Filled only by the constructor and never changed afterwards, so lookups always see the
        /// full set of entries below.
        /// </summary>
        private Dictionary<KeyCode, KeyMatrix> _table;

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so each KeyCode may appear
        /// only once here, and listing a code twice makes construction fail. The dictionary does
        /// not check coordinate pairs, but every pair below is distinct, which lets GetKeyCode
        /// return one definite code.
        /// </summary>
        public KeyMatrixTable()
        {
            _table = new Dictionary<KeyCode, KeyMatrix>();

            // Within an X group each following key takes the next Y, so group 0x00 runs Escape,
            // then F1 to F11 at Y 0x01 to 0x0B.
            _table.Add(KeyCode.Escape, new KeyMatrix() { X = 0x00, Y = 0x00 });
            _table.Add(KeyCode.F1, new KeyMatrix() { X = 0x00, Y = 0x01 });
            _table.Add(KeyCode.F2, new KeyMatrix() { X = 0x00, Y = 0x02 });
            _table.Add(KeyCode.F3, new KeyMatrix() { X = 0x00, Y = 0x03 });
            _table.Add(KeyCode.F4, new KeyMatrix() { X = 0x00, Y = 0x04 });
            _table.Add(KeyCode.F5, new KeyMatrix() { X = 0x00, Y = 0x05 });
            _table.Add(KeyCode.F6, new KeyMatrix() { X = 0x00, Y = 0x06 });
            _table.Add(KeyCode.F7, new KeyMatrix() { X = 0x00, Y = 0x07 });
            _table.Add(KeyCode.F8, new KeyMatrix() { X = 0x00, Y = 0x08 });
            _table.Add(KeyCode.F9, new KeyMatrix() { X = 0x00, Y = 0x09 });
            _table.Add(KeyCode.F10, new KeyMatrix() { X = 0x00, Y = 0x0A });
            _table.Add(KeyCode.F11, new KeyMatrix() { X = 0x00, Y = 0x0B });
            _table.Add(KeyCode.Tilde, new KeyMatrix() { X = 0x01, Y = 0x00 });
            _table.Add(KeyCode.Digit_1, new KeyMatrix() { X = 0x01, Y = 0x01 });
            _table.Add(KeyCode.Digit_2, new KeyMatrix() { X = 0x01, Y = 0x02 });
            _table.Add(KeyCode.Digit_3, new KeyMatrix() { X = 0x01, Y = 0x03 });
            _table.Add(KeyCode.Digit_4, new KeyMatrix() { X = 0x01, Y = 0x04 });
            _table.Add(KeyCode.Digit_5, new KeyMatrix() { X = 0x01, Y = 0x05 });
            _table.Add(KeyCode.Digit_6, new KeyMatrix() { X = 0x01, Y = 0x06 });
            _table.Add(KeyCode.Digit_7, new KeyMatrix() { X = 0x01, Y = 0x07 });
            _table.Add(KeyCode.Digit_8, new KeyMatrix() { X = 0x01, Y = 0x08 });
            _table.Add(KeyCode.Digit_9, new KeyMatrix() { X = 0x01, Y = 0x09 });
            _table.Add(KeyCode.Digit_0, new KeyMatrix() { X = 0x01, Y = 0x0A });
            _table.Add(KeyCode.Minus, new KeyMatrix() { X = 0x01, Y = 0x0B });
            _table.Add(KeyCode.Tab, new KeyMatrix() { X = 0x02, Y = 0x00 });
            _table.Add(KeyCode.Q, new KeyMatrix() { X = 0x02, Y = 0x01 });
            _table.Add(KeyCode.W, new KeyMatrix() { X = 0x02, Y = 0x02 });
            _table.Add(KeyCode.E, new KeyMatrix() { X = 0x02, Y = 0x03 });
            _table.Add(KeyCode.R, new KeyMatrix() { X = 0x02, Y = 0x04 });
            _table.Add(KeyCode.T, new KeyMatrix() { X = 0x02, Y = 0x05 });
            _table.Add(KeyCode.Y, new KeyMatrix() { X = 0x02, Y = 0x06 });
            _table.Add(KeyCode.U, new KeyMatrix() { X = 0x02, Y = 0x07 });
            _table.Add(KeyCode.I, new KeyMatrix() { X = 0x02, Y = 0x08 });
            _table.Add(KeyCode.O, new KeyMatrix() { X = 0x02, Y = 0x09 });
            _table.Add(KeyCode.P, new KeyMatrix() { X = 0x02, Y = 0x0A });
            _table.Add(KeyCode.BracketOpen, new KeyMatrix() { X = 0x02, Y = 0x0B });
            _table.Add(KeyCode.Caps, new KeyMatrix() { X = 0x03, Y = 0x00 });
            _table.Add(KeyCode.A, new KeyMatrix() { X = 0x03, Y = 0x01 });
            _table.Add(KeyCode.S, new KeyMatrix() { X = 0x03, Y = 0x02 });
            _table.Add(KeyCode.D, new KeyMatrix() { X = 0x03, Y = 0x03 });
            _table.Add(KeyCode.F, new KeyMatrix() { X = 0x03, Y = 0x04 });
            _table.Add(KeyCode.G, new KeyMatrix() { X = 0x03, Y = 0x05 });
            _table.Add(KeyCode.H, new KeyMatrix() { X = 0x03, Y = 0x06 });
            _table.Add(KeyCode.J, new KeyMatrix() { X = 0x03, Y = 0x07 });
            _table.Add(KeyCode.K, new KeyMatrix() { X = 0x03, Y = 0x08 });
            _table.Add(KeyCode.L, new KeyMatrix() { X = 0x03, Y = 0x09 });
            _table.Add(KeyCode.Semicolon, new KeyMatrix() { X = 0x03, Y = 0x0A });
            _table.Add(KeyCode.SingleQuote, new KeyMatrix() { X = 0x03, Y = 0x0B });
            _table.Add(KeyCode.LShift, new KeyMatrix() { X = 0x04, Y = 0x00 });
            _table.Add(KeyCode.Backslash, new KeyMatrix() { X = 0x04, Y = 0x01 });
            _table.Add(KeyCode.Z, new KeyMatrix() { X = 0x04, Y = 0x02 });
            _table.Add(KeyCode.X, new KeyMatrix() { X = 0x04, Y = 0x03 });
            _table.Add(KeyCode.C, new KeyMatrix() { X = 0x04, Y = 0x04 });
            _table.Add(KeyCode.V, new KeyMatrix() { X = 0x04, Y = 0x05 });
            _table.Add(KeyCode.B, new KeyMatrix() { X = 0x04, Y = 0x06 });
            _table.Add(KeyCode.N, new KeyMatrix() { X = 0x04, Y = 0x07 });
            _table.Add(KeyCode.M, new KeyMatrix() { X = 0x04, Y = 0x08 });
            _table.Add(KeyCode.Comma, new KeyMatrix() { X = 0x04, Y = 0x09 });
            _table.Add(KeyCode.Dot, new KeyMatrix() { X = 0x04, Y = 0x0A });
            _table.Add(KeyCode.Slash, new KeyMatrix() { X = 0x04, Y = 0x0B });
            // Group 0x05 leaves Y 0x03, 0x05 and 0x06 empty, so GetKeyCode(0x05, 0x03) finds no
            // entry and throws.
            _table.Add(KeyCode.LCtrl, new KeyMatrix() { X = 0x05, Y = 0x00 });
            _table.Add(KeyCode.LWin, new KeyMatrix() { X = 0x05, Y = 0x01 });
            _table.Add(KeyCode.LAlt, new KeyMatrix() { X = 0x05, Y = 0x02 });
            _table.Add(KeyCode.Space, new KeyMatrix() { X = 0x05, Y = 0x04 });
            _table.Add(KeyCode.RAlt, new KeyMatrix() { X = 0x05, Y = 0x07 });
            _table.Add(KeyCode.RWin, new KeyMatrix() { X = 0x05, Y = 0x08 });
            _table.Add(KeyCode.App, new KeyMatrix() { X = 0x05, Y = 0x09 });
            _table.Add(KeyCode.LightEffect, new KeyMatrix() { X = 0x05, Y = 0x0A });
            _table.Add(KeyCode.Brightness, new KeyMatrix() { X = 0x05, Y = 0x0B });
            _table.Add(KeyCode.F12, new KeyMatrix() { X = 0x06, Y = 0x00 });
            _table.Add(KeyCode.Print, new KeyMatrix() { X = 0x06, Y = 0x01 });
            _table.Add(KeyCode.Scroll, new KeyMatrix() { X = 0x06, Y = 0x02 });
            _table.Add(KeyCode.Pause, new KeyMatrix() { X = 0x06, Y = 0x03 });
            _table.Add(KeyCode.Insert, new KeyMatrix() { X = 0x06, Y = 0x04 });
            _table.Add(KeyCode.Home, new KeyMatrix() { X = 0x06, Y = 0x05 });
            _table.Add(KeyCode.PageUp, new KeyMatrix() { X = 0x06, Y = 0x06 });
            _table.Add(KeyCode.BracketClose, new KeyMatrix() { X = 0x06, Y = 0x07 });
            // Y 0x08 in group 0x06 has no entry, and K42 and K56 sit at 0x09 and 0x0B on either
            // side of Enter.
            _table.Add(KeyCode.K42, new KeyMatrix() { X = 0x06, Y = 0x09 });
            _table.Add(KeyCode.Enter, new KeyMatrix() { X = 0x06, Y = 0x0A });
            _table.Add(KeyCode.K56, new KeyMatrix() { X = 0x06, Y = 0x0B });
            // Group 0x07 skips Y 0x01.
            _table.Add(KeyCode.Plus, new KeyMatrix() { X = 0x07, Y = 0x00 });
            _table.Add(KeyCode.Backspace, new KeyMatrix() { X = 0x07, Y = 0x02 });
            _table.Add(KeyCode.Delete, new KeyMatrix() { X = 0x07, Y = 0x03 });
            _table.Add(KeyCode.End, new KeyMatrix() { X = 0x07, Y = 0x04 });
            _table.Add(KeyCode.PageDown, new KeyMatrix() { X = 0x07, Y = 0x05 });
            _table.Add(KeyCode.RShift, new KeyMatrix() { X = 0x07, Y = 0x06 });
            _table.Add(KeyCode.RCtrl, new KeyMatrix() { X = 0x07, Y = 0x07 });
            _table.Add(KeyCode.Up, new KeyMatrix() { X = 0x07, Y = 0x08 });
            _table.Add(KeyCode.Left, new KeyMatrix() { X = 0x07, Y = 0x09 });
            _table.Add(KeyCode.Down, new KeyMatrix() { X = 0x07, Y = 0x0A });
            _table.Add(KeyCode.Right, new KeyMatrix() { X = 0x07, Y = 0x0B });
            // Group 0x08 holds the MM_ codes and skips Y 0x02. These codes have no entry in
            // KeyLEDMatrixTable and appear in SpecialKeyLEDMatrixTable instead.
            _table.Add(KeyCode.Game, new KeyMatrix() { X = 0x08, Y = 0x00 });
            _table.Add(KeyCode.MM_Mute, new KeyMatrix() { X = 0x08, Y = 0x01 });
            _table.Add(KeyCode.MM_PrevTrack, new KeyMatrix() { X = 0x08, Y = 0x03 });
            _table.Add(KeyCode.MM_PlayOrPause, new KeyMatrix() { X = 0x08, Y = 0x04 });
            _table.Add(KeyCode.MM_NextTrack, new KeyMatrix() { X = 0x08, Y = 0x05 });
            _table.Add(KeyCode.NumLock, new KeyMatrix() { X = 0x08, Y = 0x06 });
            _table.Add(KeyCode.Pad_Divide, new KeyMatrix() { X = 0x08, Y = 0x07 });
            _table.Add(KeyCode.Pad_Multiply, new KeyMatrix() { X = 0x08, Y = 0x08 });
            _table.Add(KeyCode.Pad_Minus, new KeyMatrix() { X = 0x08, Y = 0x09 });
            _table.Add(KeyCode.Pad_Plus, new KeyMatrix() { X = 0x08, Y = 0x0A });
            _table.Add(KeyCode.Pad_Enter, new KeyMatrix() { X = 0x08, Y = 0x0B });
            // Group 0x09 skips Y 0x03, and its keypad codes occupy different pairs in
            // KeyLEDMatrixTable.
            _table.Add(KeyCode.Pad_7, new KeyMatrix() { X = 0x09, Y = 0x00 });
            _table.Add(KeyCode.Pad_8, new KeyMatrix() { X = 0x09, Y = 0x01 });
            _table.Add(KeyCode.Pad_9, new KeyMatrix() { X = 0x09, Y = 0x02 });
            _table.Add(KeyCode.Pad_4, new KeyMatrix() { X = 0x09, Y = 0x04 });
            _table.Add(KeyCode.Pad_5, new KeyMatrix() { X = 0x09, Y = 0x05 });
            _table.Add(KeyCode.Pad_6, new KeyMatrix() { X = 0x09, Y = 0x06 });
            _table.Add(KeyCode.Pad_1, new KeyMatrix() { X = 0x09, Y = 0x07 });
            _table.Add(KeyCode.Pad_2, new KeyMatrix() { X = 0x09, Y = 0x08 });
            _table.Add(KeyCode.Pad_3, new KeyMatrix() { X = 0x09, Y = 0x09 });
            _table.Add(KeyCode.Pad_0, new KeyMatrix() { X = 0x09, Y = 0x0A });
            _table.Add(KeyCode.Pad_Dot, new KeyMatrix() { X = 0x09, Y = 0x0B });
        }

        /// <summary>
        /// Returns the entry for key, or null when the code has no entry, as with KeyCode.Void or
        /// any TopLed code, so callers must check for null before reading X or Y. For KeyCode.E the
        /// result has X 0x02 and Y 0x03. The returned object is the instance held in the table.
        /// </summary>
        public KeyMatrix GetKeyMatrix(KeyCode key)
        {
            // The check keeps the indexer from throwing KeyNotFoundException for codes that have
            // no entry.
            if (_table.ContainsKey(key))
                return _table[key];

            return null;
        }

        /// <summary>
        /// Reverse lookup by a linear scan over all entries that compares both coordinates, so its
        /// cost grows with the table size. GetKeyCode(0x02, 0x03) returns KeyCode.E, and because
        /// every pair is distinct the first match is the only match.
        /// </summary>
        public KeyCode GetKeyCode(byte x, byte y)
        {
            foreach(KeyValuePair<KeyCode, KeyMatrix> pair in _table)
            {
                if (pair.Value.X == x && pair.Value.Y == y)
                    return pair.Key;
            }

            // Reached when no entry has both coordinates, for a gap such as (0x07, 0x01) or for
            // any X above 0x09. Unlike GetKeyMatrix, which returns null on a miss, this throws a
            // plain Exception with no message, so callers that may pass unknown pairs must catch
            // it.
            throw new Exception();
        }
    }

    /// <summary>
    /// Second coordinate table with the same lookup methods but a different layout. X runs from
    /// 0x00 to 0x07 and Y reaches 0x11, keys of different keyboard rows are interleaved within one
    /// X group, and many groups use only even Y values for part of their length.
    /// </summary>
    public sealed class KeyLEDMatrixTable
    {
        /// <summary>
        /// Holds this table's own pairs, which differ from KeyMatrixTable's pairs for the same
        /// code.
        /// </summary>
        private Dictionary<KeyCode, KeyMatrix> _table;

        /// <summary>
        /// Covers KeyCode.Void, which KeyMatrixTable lacks. It omits Game, the MM_ codes,
        /// LightEffect, Brightness, K42 and K56, for which GetKeyMatrix here returns null. A
        /// repeated code would make Add throw, as in KeyMatrixTable.
        /// </summary>
        public KeyLEDMatrixTable()
        {
            _table = new Dictionary<KeyCode, KeyMatrix>();

            _table.Add(KeyCode.Escape, new KeyMatrix() { X = 0x00, Y = 0x00 });
            _table.Add(KeyCode.F9, new KeyMatrix() { X = 0x00, Y = 0x01 });
            _table.Add(KeyCode.F1, new KeyMatrix() { X = 0x00, Y = 0x02 });
            _table.Add(KeyCode.F10, new KeyMatrix() { X = 0x00, Y = 0x03 });
            _table.Add(KeyCode.F2, new KeyMatrix() { X = 0x00, Y = 0x04 });
            _table.Add(KeyCode.F11, new KeyMatrix() { X = 0x00, Y = 0x05 });
            _table.Add(KeyCode.F3, new KeyMatrix() { X = 0x00, Y = 0x06 });
            // Void fills Y 0x07 in group 0x00, and from F4 on the group continues with even Y
            // values only.
            _table.Add(KeyCode.Void, new KeyMatrix() { X = 0x00, Y = 0x07 });
            _table.Add(KeyCode.F4, new KeyMatrix() { X = 0x00, Y = 0x08 });
            // Y 0x09, 0x0B, 0x0D and 0x0F stay empty in this group, so GetKeyCode on those pairs
            // throws.
            _table.Add(KeyCode.F5, new KeyMatrix() { X = 0x00, Y = 0x0A });
            _table.Add(KeyCode.F6, new KeyMatrix() { X = 0x00, Y = 0x0C });
            _table.Add(KeyCode.F7, new KeyMatrix() { X = 0x00, Y = 0x0E });
            _table.Add(KeyCode.F8, new KeyMatrix() { X = 0x00, Y = 0x10 });
            _table.Add(KeyCode.Tilde, new KeyMatrix() { X = 0x01, Y = 0x00 });
            _table.Add(KeyCode.Digit_9, new KeyMatrix() { X = 0x01, Y = 0x01 });
            _table.Add(KeyCode.Digit_1, new KeyMatrix() { X = 0x01, Y = 0x02 });
            _table.Add(KeyCode.Digit_0, new KeyMatrix() { X = 0x01, Y = 0x03 });
            _table.Add(KeyCode.Digit_2, new KeyMatrix() { X = 0x01, Y = 0x04 });
            _table.Add(KeyCode.Minus, new KeyMatrix() { X = 0x01, Y = 0x05 });
            _table.Add(KeyCode.Digit_3, new KeyMatrix() { X = 0x01, Y = 0x06 });
            // Keypad codes share X 0x01 with the digit row, and Pad_7 at Y 0x07 sits between
            // Digit_3 and Digit_4. A caller that groups keys by X in this table therefore gets
            // mixed rows.
            _table.Add(KeyCode.Pad_7, new KeyMatrix() { X = 0x01, Y = 0x07 });
            _table.Add(KeyCode.Digit_4, new KeyMatrix() { X = 0x01, Y = 0x08 });
            _table.Add(KeyCode.Pad_8, new KeyMatrix() { X = 0x01, Y = 0x09 });
            _table.Add(KeyCode.Digit_5, new KeyMatrix() { X = 0x01, Y = 0x0A });
            _table.Add(KeyCode.Pad_9, new KeyMatrix() { X = 0x01, Y = 0x0B });
            _table.Add(KeyCode.Digit_6, new KeyMatrix() { X = 0x01, Y = 0x0C });
            _table.Add(KeyCode.Digit_7, new KeyMatrix() { X = 0x01, Y = 0x0E });
            _table.Add(KeyCode.Pad_4, new KeyMatrix() { X = 0x01, Y = 0x0F });
            _table.Add(KeyCode.Digit_8, new KeyMatrix() { X = 0x01, Y = 0x10 });
            _table.Add(KeyCode.Pad_5, new KeyMatrix() { X = 0x01, Y = 0x11 });
            // Group 0x02, like group 0x03 below, alternates letters at odd and even Y up to 0x06
            // and then steps by two from 0x08 to 0x10.
            _table.Add(KeyCode.Tab, new KeyMatrix() { X = 0x02, Y = 0x00 });
            _table.Add(KeyCode.O, new KeyMatrix() { X = 0x02, Y = 0x01 });
            _table.Add(KeyCode.Q, new KeyMatrix() { X = 0x02, Y = 0x02 });
            _table.Add(KeyCode.P, new KeyMatrix() { X = 0x02, Y = 0x03 });
            _table.Add(KeyCode.W, new KeyMatrix() { X = 0x02, Y = 0x04 });
            _table.Add(KeyCode.BracketOpen, new KeyMatrix() { X = 0x02, Y = 0x05 });
            _table.Add(KeyCode.E, new KeyMatrix() { X = 0x02, Y = 0x06 });
            _table.Add(KeyCode.R, new KeyMatrix() { X = 0x02, Y = 0x08 });
            _table.Add(KeyCode.T, new KeyMatrix() { X = 0x02, Y = 0x0A });
            _table.Add(KeyCode.Y, new KeyMatrix() { X = 0x02, Y = 0x0C });
            _table.Add(KeyCode.U, new KeyMatrix() { X = 0x02, Y = 0x0E });
            _table.Add(KeyCode.I, new KeyMatrix() { X = 0x02, Y = 0x10 });
            _table.Add(KeyCode.Caps, new KeyMatrix() { X = 0x03, Y = 0x00 });
            _table.Add(KeyCode.L, new KeyMatrix() { X = 0x03, Y = 0x01 });
            _table.Add(KeyCode.A, new KeyMatrix() { X = 0x03, Y = 0x02 });
            _table.Add(KeyCode.Semicolon, new KeyMatrix() { X = 0x03, Y = 0x03 });
            _table.Add(KeyCode.S, new KeyMatrix() { X = 0x03, Y = 0x04 });
            _table.Add(KeyCode.SingleQuote, new KeyMatrix() { X = 0x03, Y = 0x05 });
            _table.Add(KeyCode.D, new KeyMatrix() { X = 0x03, Y = 0x06 });
            _table.Add(KeyCode.F, new KeyMatrix() { X = 0x03, Y = 0x08 });
            _table.Add(KeyCode.G, new KeyMatrix() { X = 0x03, Y = 0x0A });
            _table.Add(KeyCode.H, new KeyMatrix() { X = 0x03, Y = 0x0C });
            _table.Add(KeyCode.J, new KeyMatrix() { X = 0x03, Y = 0x0E });
            _table.Add(KeyCode.K, new KeyMatrix() { X = 0x03, Y = 0x10 });
            // Group 0x04 fills every Y from 0x00 to 0x11, interleaving the bottom letter row with
            // keypad codes.
            _table.Add(KeyCode.LShift, new KeyMatrix() { X = 0x04, Y = 0x00 });
            _table.Add(KeyCode.Comma, new KeyMatrix() { X = 0x04, Y = 0x01 });
            _table.Add(KeyCode.Backslash, new KeyMatrix() { X = 0x04, Y = 0x02 });
            _table.Add(KeyCode.Dot, new KeyMatrix() { X = 0x04, Y = 0x03 });
            _table.Add(KeyCode.Z, new KeyMatrix() { X = 0x04, Y = 0x04 });
            _table.Add(KeyCode.Slash, new KeyMatrix() { X = 0x04, Y = 0x05 });
            _table.Add(KeyCode.X, new KeyMatrix() { X = 0x04, Y = 0x06 });
            _table.Add(KeyCode.NumLock, new KeyMatrix() { X = 0x04, Y = 0x07 });
            _table.Add(KeyCode.C, new KeyMatrix() { X = 0x04, Y = 0x08 });
            _table.Add(KeyCode.Pad_Divide, new KeyMatrix() { X = 0x04, Y = 0x09 });
            _table.Add(KeyCode.V, new KeyMatrix() { X = 0x04, Y = 0x0A });
            _table.Add(KeyCode.Pad_Multiply, new KeyMatrix() { X = 0x04, Y = 0x0B });
            _table.Add(KeyCode.B, new KeyMatrix() { X = 0x04, Y = 0x0C });
            _table.Add(KeyCode.Pad_Minus, new KeyMatrix() { X = 0x04, Y = 0x0D });
            _table.Add(KeyCode.N, new KeyMatrix() { X = 0x04, Y = 0x0E });
            _table.Add(KeyCode.Pad_Plus, new KeyMatrix() { X = 0x04, Y = 0x0F });
            _table.Add(KeyCode.M, new KeyMatrix() { X = 0x04, Y = 0x10 });
            _table.Add(KeyCode.Pad_Enter, new KeyMatrix() { X = 0x04, Y = 0x11 });
            // Group 0x05 mixes modifiers, Space and keypad codes and leaves Y 0x03, 0x05, 0x06,
            // 0x0A and 0x0C empty.
            _table.Add(KeyCode.LCtrl, new KeyMatrix() { X = 0x05, Y = 0x00 });
            _table.Add(KeyCode.App, new KeyMatrix() { X = 0x05, Y = 0x01 });
            _table.Add(KeyCode.LWin, new KeyMatrix() { X = 0x05, Y = 0x02 });
            _table.Add(KeyCode.LAlt, new KeyMatrix() { X = 0x05, Y = 0x04 });
            _table.Add(KeyCode.Pad_6, new KeyMatrix() { X = 0x05, Y = 0x07 });
            _table.Add(KeyCode.Space, new KeyMatrix() { X = 0x05, Y = 0x08 });
            _table.Add(KeyCode.Pad_1, new KeyMatrix() { X = 0x05, Y = 0x09 });
            _table.Add(KeyCode.Pad_2, new KeyMatrix() { X = 0x05, Y = 0x0B });
            _table.Add(KeyCode.Pad_3, new KeyMatrix() { X = 0x05, Y = 0x0D });
            _table.Add(KeyCode.RAlt, new KeyMatrix() { X = 0x05, Y = 0x0E });
            _table.Add(KeyCode.Pad_0, new KeyMatrix() { X = 0x05, Y = 0x0F });
            _table.Add(KeyCode.RWin, new KeyMatrix() { X = 0x05, Y = 0x10 });
            _table.Add(KeyCode.Pad_Dot, new KeyMatrix() { X = 0x05, Y = 0x11 });
            // Enter sits at Y 0x01 here, against 0x0A in KeyMatrixTable.
            _table.Add(KeyCode.F12, new KeyMatrix() { X = 0x06, Y = 0x00 });
            _table.Add(KeyCode.Enter, new KeyMatrix() { X = 0x06, Y = 0x01 });
            _table.Add(KeyCode.Print, new KeyMatrix() { X = 0x06, Y = 0x02 });
            _table.Add(KeyCode.Scroll, new KeyMatrix() { X = 0x06, Y = 0x04 });
            _table.Add(KeyCode.Pause, new KeyMatrix() { X = 0x06, Y = 0x06 });
            _table.Add(KeyCode.Insert, new KeyMatrix() { X = 0x06, Y = 0x08 });
            _table.Add(KeyCode.Home, new KeyMatrix() { X = 0x06, Y = 0x0A });
            _table.Add(KeyCode.PageUp, new KeyMatrix() { X = 0x06, Y = 0x0C });
            _table.Add(KeyCode.BracketClose, new KeyMatrix() { X = 0x06, Y = 0x0E });
            // In group 0x07 the arrow keys take low odd slots and the later keys step by two from
            // 0x08, leaving Y 0x02 empty.
            _table.Add(KeyCode.Plus, new KeyMatrix() { X = 0x07, Y = 0x00 });
            _table.Add(KeyCode.Left, new KeyMatrix() { X = 0x07, Y = 0x01 });
            _table.Add(KeyCode.Down, new KeyMatrix() { X = 0x07, Y = 0x03 });
            _table.Add(KeyCode.Backspace, new KeyMatrix() { X = 0x07, Y = 0x04 });
            _table.Add(KeyCode.Right, new KeyMatrix() { X = 0x07, Y = 0x05 });
            _table.Add(KeyCode.Delete, new KeyMatrix() { X = 0x07, Y = 0x06 });
            _table.Add(KeyCode.End, new KeyMatrix() { X = 0x07, Y = 0x08 });
            _table.Add(KeyCode.PageDown, new KeyMatrix() { X = 0x07, Y = 0x0A });
            _table.Add(KeyCode.RShift, new KeyMatrix() { X = 0x07, Y = 0x0C });
            _table.Add(KeyCode.RCtrl, new KeyMatrix() { X = 0x07, Y = 0x0E });
            _table.Add(KeyCode.Up, new KeyMatrix() { X = 0x07, Y = 0x10 });
        }

        /// <summary>
        /// Works like KeyMatrixTable.GetKeyMatrix but against this table. KeyCode.E gives X 0x02
        /// and Y 0x06 here rather than Y 0x03, and codes with no entry here, such as MM_Mute, give
        /// null.
        /// </summary>
        public KeyMatrix GetKeyMatrix(KeyCode key)
        {
            if (_table.ContainsKey(key))
                return _table[key];

            return null;
        }

        /// <summary>
        /// Linear reverse scan like KeyMatrixTable.GetKeyCode. GetKeyCode(0x02, 0x03) returns
        /// KeyCode.P here but KeyCode.E in KeyMatrixTable, which shows why pairs must be resolved
        /// against the table they came from.
        /// </summary>
        public KeyCode GetKeyCode(byte x, byte y)
        {
            foreach (KeyValuePair<KeyCode, KeyMatrix> pair in _table)
            {
                if (pair.Value.X == x && pair.Value.Y == y)
                    return pair.Key;
            }

            // Thrown for any pair with no entry, including every X above 0x07 and every Y above
            // 0x11.
            throw new Exception();
        }
    }

    /// <summary>
    /// Holder that pairs a KeyCode with three integers. All properties are public and settable, so
    /// a caller can change an instance returned by SpecialKeyLEDMatrixTable.GetColor, and later
    /// lookups on that table will see the change.
    /// </summary>
    public sealed class SpecialKeyColor
    {
        /// <summary>
        /// Key that GetColor matches on, and nothing enforces that it is unique.
        /// </summary>
        public KeyCode Code { get; set; }
        /// <summary>
        /// R, G and B are plain ints with no range check, and GetColor returns the values set in
        /// SpecialKeyLEDMatrixTable unchanged.
        /// </summary>
        public int R { get; set; }
        public int G { get; set; }
        public int B { get; set; }
    }

    /// <summary>
    /// Fixed list of 26 entries, TopLed1 through TopLed22 followed by four MM_ codes, searched by
    /// code.
    /// </summary>
    public sealed class SpecialKeyLEDMatrixTable
    {
        /// <summary>
        /// Private, so only the constructor fills the list and callers reach entries only through
        /// GetColor. Being a List and not a dictionary, it would accept duplicate codes silently,
        /// and only the first of them would be found.
        /// </summary>
        private List<SpecialKeyColor> Colors { get; set; }
        /// <summary>
        /// Each instance builds its own list of new SpecialKeyColor objects, so edits made through
        /// one instance's entries do not reach another instance.
        /// </summary>
        public SpecialKeyLEDMatrixTable()
        {
            Colors = new List<SpecialKeyColor>();

            // The three integers of each entry are stored exactly as given, and nothing in this
            // class relates them to the codes or to each other.
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed1, R = 0, G = 33, B = 49 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed2, R = 64, G = 32, B = 48 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed3, R = 128, G = 112, B = 96 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed4, R = 1, G = 17, B = 50 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed5, R = 129, G = 113, B = 97 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed6, R = 2, G = 18, B = 34 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed7, R = 130, G = 114, B = 98 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed8, R = 3, G = 19, B = 35 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed9, R = 131, G = 115, B = 99 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed10, R = 4, G = 20, B = 36 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed11, R = 132, G = 116, B = 100 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed12, R = 5, G = 21, B = 37 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed13, R = 133, G = 117, B = 101 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed14, R = 6, G = 22, B = 38 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed15, R = 135, G = 102, B = 86 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed16, R = 134, G = 118, B = 85 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed17, R = 7, G = 23, B = 39 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed18, R = 71, G = 103, B = 87 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed19, R = 8, G = 41, B = 57 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed20, R = 72, G = 40, B = 56 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed21, R = 136, G = 120, B = 104 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.TopLed22, R = 9, G = 25, B = 58 });
            // These MM_ codes are the ones KeyLEDMatrixTable omits, and they keep their pairs in
            // KeyMatrixTable.
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.MM_Mute, R = 10, G = 26, B = 42 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.MM_PlayOrPause, R = 11, G = 27, B = 43 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.MM_PrevTrack, R = 138, G = 122, B = 106 });
            Colors.Add(new SpecialKeyColor() { Code = KeyCode.MM_NextTrack, R = 139, G = 123, B = 107 });
        }

        /// <summary>
        /// Returns the first entry whose Code matches, or null when none does, as for
        /// KeyCode.Escape, so callers must check for null before reading R, G or B.
        /// </summary>
        public SpecialKeyColor GetColor(KeyCode code)
        {
            // FirstOrDefault walks the list in insertion order and compares each Code, so lookup
            // time grows with the list length.
            return Colors.FirstOrDefault(o => o.Code == code);
        }
    }
}
