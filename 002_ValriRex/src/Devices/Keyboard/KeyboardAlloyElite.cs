/*
 * Drives one RGB keyboard model in a 104-key or 105-key layout. It turns lighting into four
 * 144-byte color planes, turns key assignments into two 120-byte key tables plus macro commands,
 * and turns input reports into key, brightness and game-mode events. Two coordinate tables per
 * layout do the work: the LED table places each key in an 8-wide color grid, and the key matrix
 * places it in a 10-wide grid shared by key tables, macros and key reports. InitDevice or
 * SetupSimulator must load the tables first, because SetLightings and FillRGB read them without a
 * null check. Setup starts only once both the main and the notification handle are open, whichever
 * opens second.
 */
using ValriRex.Common;
using ValriRex.Effects;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// The two type arguments bind the base class to the CMDAlloyEliteBase command family and to
    /// CMDAlloyEliteSetAPLED, which is the command this class builds for every lighting update and
    /// for the LED reset.
    /// </summary>
    public sealed class KeyboardAlloyElite : SelviTecKeyboardDevice<CMDAlloyEliteBase, CMDAlloyEliteSetAPLED>
    {
        /// <summary>
        /// LED position of each key in the current layout, with X from 0 to 7 and Y from 0 to 17.
        /// SetLightings and FillRGB turn a position into the plane offset Y * 8 + X, so the highest
        /// entry, Pad_Dot at (5, 17), lands on byte 141 of 144. Keys with no entry here are looked
        /// up in _specialColors instead.
        /// </summary>
        Dictionary<KeyCode, KeyMatrix> _leds;
        /// <summary>
        /// Key-matrix cell of each key, with X from 0 to 9 and Y from 0 to 11. The cell is
        /// flattened as X + Y * 10 to index the 120-byte key tables and to number macro keys.
        /// OnKeyReceived and GetKeyCodeByMatrix search it to turn a reported (x, y) back into a
        /// KeyCode. It stays null until InitDevice or SetupSimulator runs, and the assignment and
        /// key-report paths return early while it is null.
        /// </summary>
        Dictionary<KeyCode, KeyMatrix> _keyMatrix;
        /// <summary>
        /// Keys lit through the special plane, each with three byte offsets into that plane.
        /// InitDevice and SetupSimulator fill it, and SetLightings and FillRGB read it without a
        /// null check for every key that has no LED position.
        /// </summary>
        List<SpecialKeyColor> _specialColors;

        /// <summary>
        /// Builds the 104-key LED table and returns a new dictionary on each call. Positions do not
        /// follow the visual order: F9 sits right after Escape at (0, 1), and the number pad is
        /// spread over the entries with X = 1, 4 and 5. Entries must therefore be looked up, never
        /// inferred from their neighbours. KeyCode.Void also holds a position, (0, 7).
        /// </summary>
        Dictionary<KeyCode, KeyMatrix> Init104LED()
        {
            return new Dictionary<KeyCode, KeyMatrix>
            {
                { KeyCode.Escape,       new KeyMatrix{ X = 0, Y = 0 } },
                { KeyCode.F9,           new KeyMatrix{ X = 0, Y = 1 } },
                { KeyCode.F1,           new KeyMatrix{ X = 0, Y = 2 } },
                { KeyCode.F10,          new KeyMatrix{ X = 0, Y = 3 } },
                { KeyCode.F2,           new KeyMatrix{ X = 0, Y = 4 } },
                { KeyCode.F11,          new KeyMatrix{ X = 0, Y = 5 } },
                { KeyCode.F3,           new KeyMatrix{ X = 0, Y = 6 } },
                { KeyCode.Void,         new KeyMatrix{ X = 0, Y = 7 } },
                { KeyCode.F4,           new KeyMatrix{ X = 0, Y = 8 } },
                { KeyCode.F5,           new KeyMatrix{ X = 0, Y = 10 } },
                { KeyCode.F6,           new KeyMatrix{ X = 0, Y = 12 } },
                { KeyCode.F7,           new KeyMatrix{ X = 0, Y = 14 } },
                { KeyCode.F8,           new KeyMatrix{ X = 0, Y = 16 } },

                { KeyCode.Tilde,        new KeyMatrix{ X = 1, Y = 0 } },
                { KeyCode.Digit_9,      new KeyMatrix{ X = 1, Y = 1 } },
                { KeyCode.Digit_1,      new KeyMatrix{ X = 1, Y = 2 } },
                { KeyCode.Digit_0,      new KeyMatrix{ X = 1, Y = 3 } },
                { KeyCode.Digit_2,      new KeyMatrix{ X = 1, Y = 4 } },
                { KeyCode.Minus,        new KeyMatrix{ X = 1, Y = 5 } },
                { KeyCode.Digit_3,      new KeyMatrix{ X = 1, Y = 6 } },
                { KeyCode.Pad_7,        new KeyMatrix{ X = 1, Y = 7 } },
                { KeyCode.Digit_4,      new KeyMatrix{ X = 1, Y = 8 } },
                { KeyCode.Pad_8,        new KeyMatrix{ X = 1, Y = 9 } },
                { KeyCode.Digit_5,      new KeyMatrix{ X = 1, Y = 10 } },
                { KeyCode.Pad_9,        new KeyMatrix{ X = 1, Y = 11 } },
                { KeyCode.Digit_6,      new KeyMatrix{ X = 1, Y = 12 } },
                { KeyCode.Digit_7,      new KeyMatrix{ X = 1, Y = 14 } },
                { KeyCode.Pad_4,        new KeyMatrix{ X = 1, Y = 15 } },
                { KeyCode.Digit_8,      new KeyMatrix{ X = 1, Y = 16 } },
                { KeyCode.Pad_5,        new KeyMatrix{ X = 1, Y = 17 } },

                { KeyCode.Tab,          new KeyMatrix{ X = 2, Y = 0 } },
                { KeyCode.O,            new KeyMatrix{ X = 2, Y = 1 } },
                { KeyCode.Q,            new KeyMatrix{ X = 2, Y = 2 } },
                { KeyCode.P,            new KeyMatrix{ X = 2, Y = 3 } },
                { KeyCode.W,            new KeyMatrix{ X = 2, Y = 4 } },
                { KeyCode.BracketOpen,  new KeyMatrix{ X = 2, Y = 5 } },
                { KeyCode.E,            new KeyMatrix{ X = 2, Y = 6 } },
                { KeyCode.R,            new KeyMatrix{ X = 2, Y = 8 } },
                { KeyCode.T,            new KeyMatrix{ X = 2, Y = 10 } },
                { KeyCode.Y,            new KeyMatrix{ X = 2, Y = 12 } },
                { KeyCode.U,            new KeyMatrix{ X = 2, Y = 14 } },
                { KeyCode.I,            new KeyMatrix{ X = 2, Y = 16 } },

                { KeyCode.Caps,         new KeyMatrix{ X = 3, Y = 0 } },
                { KeyCode.L,            new KeyMatrix{ X = 3, Y = 1 } },
                { KeyCode.A,            new KeyMatrix{ X = 3, Y = 2 } },
                { KeyCode.Semicolon,    new KeyMatrix{ X = 3, Y = 3 } },
                { KeyCode.S,            new KeyMatrix{ X = 3, Y = 4 } },
                { KeyCode.SingleQuote,  new KeyMatrix{ X = 3, Y = 5 } },
                { KeyCode.D,            new KeyMatrix{ X = 3, Y = 6 } },
                { KeyCode.F,            new KeyMatrix{ X = 3, Y = 8 } },
                { KeyCode.G,            new KeyMatrix{ X = 3, Y = 10 } },
                { KeyCode.H,            new KeyMatrix{ X = 3, Y = 12 } },
                { KeyCode.J,            new KeyMatrix{ X = 3, Y = 14 } },
                { KeyCode.K,            new KeyMatrix{ X = 3, Y = 16 } },

                { KeyCode.LShift,      new KeyMatrix{ X = 4, Y = 0 } },
                { KeyCode.Comma,        new KeyMatrix{ X = 4, Y = 1 } },
                { KeyCode.Dot,          new KeyMatrix{ X = 4, Y = 3 } },
                { KeyCode.Z,            new KeyMatrix{ X = 4, Y = 4 } },
                { KeyCode.Slash,        new KeyMatrix{ X = 4, Y = 5 } },
                { KeyCode.X,            new KeyMatrix{ X = 4, Y = 6 } },
                { KeyCode.NumLock,      new KeyMatrix{ X = 4, Y = 7 } },
                { KeyCode.C,            new KeyMatrix{ X = 4, Y = 8 } },
                { KeyCode.Pad_Divide,   new KeyMatrix{ X = 4, Y = 9 } },
                { KeyCode.V,            new KeyMatrix{ X = 4, Y = 10 } },
                { KeyCode.Pad_Multiply, new KeyMatrix{ X = 4, Y = 11 } },
                { KeyCode.B,            new KeyMatrix{ X = 4, Y = 12 } },
                { KeyCode.Pad_Minus,            new KeyMatrix{ X = 4, Y = 13 } },
                { KeyCode.N,            new KeyMatrix{ X = 4, Y = 14 } },
                { KeyCode.Pad_Plus,             new KeyMatrix{ X = 4, Y = 15 } },
                { KeyCode.M,            new KeyMatrix{ X = 4, Y = 16 } },
                { KeyCode.Pad_Enter,    new KeyMatrix{ X = 4, Y = 17 } },

                { KeyCode.LCtrl,        new KeyMatrix{ X = 5, Y = 0 } },
                { KeyCode.App,          new KeyMatrix{ X = 5, Y = 1 } },
                { KeyCode.LWin,         new KeyMatrix{ X = 5, Y = 2 } },
                { KeyCode.LAlt,         new KeyMatrix{ X = 5, Y = 4 } },
                { KeyCode.Pad_6,        new KeyMatrix{ X = 5, Y = 7 } },
                { KeyCode.Space,        new KeyMatrix{ X = 5, Y = 8 } },
                { KeyCode.Pad_1,        new KeyMatrix{ X = 5, Y = 9 } },
                { KeyCode.Pad_2,        new KeyMatrix{ X = 5, Y = 11 } },
                { KeyCode.Pad_3,        new KeyMatrix{ X = 5, Y = 13 } },
                { KeyCode.RAlt,         new KeyMatrix{ X = 5, Y = 14 } },
                { KeyCode.Pad_0,        new KeyMatrix{ X = 5, Y = 15 } },
                { KeyCode.RWin,         new KeyMatrix{ X = 5, Y = 16 } },
                { KeyCode.Pad_Dot,      new KeyMatrix{ X = 5, Y = 17 } },

                { KeyCode.F12,          new KeyMatrix{ X = 6, Y = 0 } },
                { KeyCode.Print,        new KeyMatrix{ X = 6, Y = 2 } },
                { KeyCode.Enter,        new KeyMatrix{ X = 6, Y = 3 } },
                { KeyCode.Scroll,       new KeyMatrix{ X = 6, Y = 4 } },
                { KeyCode.Pause,        new KeyMatrix{ X = 6, Y = 6 } },
                { KeyCode.Insert,       new KeyMatrix{ X = 6, Y = 8 } },
                { KeyCode.Home,         new KeyMatrix{ X = 6, Y = 10 } },
                { KeyCode.PageUp,       new KeyMatrix{ X = 6, Y = 12 } },
                { KeyCode.BracketClose, new KeyMatrix{ X = 6, Y = 14 } },
                { KeyCode.Backslash,    new KeyMatrix{ X = 6, Y = 16 } },

                { KeyCode.Plus,         new KeyMatrix{ X = 7, Y = 0 } },
                { KeyCode.Left,         new KeyMatrix{ X = 7, Y = 1 } },
                { KeyCode.Down,         new KeyMatrix{ X = 7, Y = 3 } },
                { KeyCode.Backspace,    new KeyMatrix{ X = 7, Y = 4 } },
                { KeyCode.Right,        new KeyMatrix{ X = 7, Y = 5 } },
                { KeyCode.Delete,       new KeyMatrix{ X = 7, Y = 6 } },
                { KeyCode.End,          new KeyMatrix{ X = 7, Y = 8 } },
                { KeyCode.PageDown,     new KeyMatrix{ X = 7, Y = 10 } },
                { KeyCode.RShift,       new KeyMatrix{ X = 7, Y = 12 } },
                { KeyCode.RCtrl,        new KeyMatrix{ X = 7, Y = 14 } },
                { KeyCode.Up,           new KeyMatrix{ X = 7, Y = 16 } }
            };
        }

        /// <summary>
        /// Builds the 104-key key matrix, ten columns by twelve rows, with some cells left empty,
        /// such as (4, 1) and (7, 1). Unlike the 105-key matrix it holds K42 at (6, 9), puts
        /// Backslash at (6, 8) and Enter at (6, 10), and has no K45. Every KeyCode named in an
        /// assignment or a macro item must appear here, because ApplyKeyAssignments reads this
        /// table with the dictionary indexer, which throws KeyNotFoundException for an absent key.
        /// </summary>
        Dictionary<KeyCode, KeyMatrix> Init104Matrix()
        {
            return new Dictionary<KeyCode, KeyMatrix>
            {
                { KeyCode.Escape,       new KeyMatrix{ X = 0, Y = 0 } },
                { KeyCode.F1,           new KeyMatrix{ X = 0, Y = 1 } },
                { KeyCode.F2,           new KeyMatrix{ X = 0, Y = 2 } },
                { KeyCode.F3,           new KeyMatrix{ X = 0, Y = 3 } },
                { KeyCode.F4,           new KeyMatrix{ X = 0, Y = 4 } },
                { KeyCode.F5,           new KeyMatrix{ X = 0, Y = 5 } },
                { KeyCode.F6,           new KeyMatrix{ X = 0, Y = 6 } },
                { KeyCode.F7,           new KeyMatrix{ X = 0, Y = 7 } },
                { KeyCode.F8,           new KeyMatrix{ X = 0, Y = 8 } },
                { KeyCode.F9,           new KeyMatrix{ X = 0, Y = 9 } },
                { KeyCode.F10,          new KeyMatrix{ X = 0, Y = 10 } },
                { KeyCode.F11,          new KeyMatrix{ X = 0, Y = 11 } },

                { KeyCode.Tilde,        new KeyMatrix{ X = 1, Y = 0 } },
                { KeyCode.Digit_1,      new KeyMatrix{ X = 1, Y = 1 } },
                { KeyCode.Digit_2,      new KeyMatrix{ X = 1, Y = 2 } },
                { KeyCode.Digit_3,      new KeyMatrix{ X = 1, Y = 3 } },
                { KeyCode.Digit_4,      new KeyMatrix{ X = 1, Y = 4 } },
                { KeyCode.Digit_5,      new KeyMatrix{ X = 1, Y = 5 } },
                { KeyCode.Digit_6,      new KeyMatrix{ X = 1, Y = 6 } },
                { KeyCode.Digit_7,      new KeyMatrix{ X = 1, Y = 7 } },
                { KeyCode.Digit_8,      new KeyMatrix{ X = 1, Y = 8 } },
                { KeyCode.Digit_9,      new KeyMatrix{ X = 1, Y = 9 } },
                { KeyCode.Digit_0,      new KeyMatrix{ X = 1, Y = 10 } },
                { KeyCode.Minus,        new KeyMatrix{ X = 1, Y = 11 } },

                { KeyCode.Tab,          new KeyMatrix{ X = 2, Y = 0 } },
                { KeyCode.Q,            new KeyMatrix{ X = 2, Y = 1 } },
                { KeyCode.W,            new KeyMatrix{ X = 2, Y = 2 } },
                { KeyCode.E,            new KeyMatrix{ X = 2, Y = 3 } },
                { KeyCode.R,            new KeyMatrix{ X = 2, Y = 4 } },
                { KeyCode.T,            new KeyMatrix{ X = 2, Y = 5 } },
                { KeyCode.Y,            new KeyMatrix{ X = 2, Y = 6 } },
                { KeyCode.U,            new KeyMatrix{ X = 2, Y = 7 } },
                { KeyCode.I,            new KeyMatrix{ X = 2, Y = 8 } },
                { KeyCode.O,            new KeyMatrix{ X = 2, Y = 9 } },
                { KeyCode.P,            new KeyMatrix{ X = 2, Y = 10 } },
                { KeyCode.BracketOpen,  new KeyMatrix{ X = 2, Y = 11 } },

                { KeyCode.Caps,         new KeyMatrix{ X = 3, Y = 0 } },
                { KeyCode.A,            new KeyMatrix{ X = 3, Y = 1 } },
                { KeyCode.S,            new KeyMatrix{ X = 3, Y = 2 } },
                { KeyCode.D,            new KeyMatrix{ X = 3, Y = 3 } },
                { KeyCode.F,            new KeyMatrix{ X = 3, Y = 4 } },
                { KeyCode.G,            new KeyMatrix{ X = 3, Y = 5 } },
                { KeyCode.H,            new KeyMatrix{ X = 3, Y = 6 } },
                { KeyCode.J,            new KeyMatrix{ X = 3, Y = 7 } },
                { KeyCode.K,            new KeyMatrix{ X = 3, Y = 8 } },
                { KeyCode.L,            new KeyMatrix{ X = 3, Y = 9 } },
                { KeyCode.Semicolon,    new KeyMatrix{ X = 3, Y = 10 } },
                { KeyCode.SingleQuote,  new KeyMatrix{ X = 3, Y = 11 } },

                { KeyCode.LShift,       new KeyMatrix{ X = 4, Y = 0 } },
                { KeyCode.Z,            new KeyMatrix{ X = 4, Y = 2 } },
                { KeyCode.X,            new KeyMatrix{ X = 4, Y = 3 } },
                { KeyCode.C,            new KeyMatrix{ X = 4, Y = 4 } },
                { KeyCode.V,            new KeyMatrix{ X = 4, Y = 5 } },
                { KeyCode.B,            new KeyMatrix{ X = 4, Y = 6 } },
                { KeyCode.N,            new KeyMatrix{ X = 4, Y = 7 } },
                { KeyCode.M,            new KeyMatrix{ X = 4, Y = 8 } },
                { KeyCode.Comma,        new KeyMatrix{ X = 4, Y = 9 } },
                { KeyCode.Dot,          new KeyMatrix{ X = 4, Y = 10 } },
                { KeyCode.Slash,        new KeyMatrix{ X = 4, Y = 11 } },

                { KeyCode.LCtrl,        new KeyMatrix{ X = 5, Y = 0 } },
                { KeyCode.LWin,         new KeyMatrix{ X = 5, Y = 1 } },
                { KeyCode.LAlt,         new KeyMatrix{ X = 5, Y = 2 } },
                { KeyCode.K131,         new KeyMatrix{ X = 5, Y = 3 } },
                { KeyCode.Space,         new KeyMatrix{ X = 5, Y = 4 } },
                { KeyCode.K132,         new KeyMatrix{ X = 5, Y = 5 } },
                { KeyCode.RAlt,         new KeyMatrix{ X = 5, Y = 7 } },
                { KeyCode.RWin,         new KeyMatrix{ X = 5, Y = 8 } },
                { KeyCode.App,         new KeyMatrix{ X = 5, Y = 9 } },
                { KeyCode.LightEffect,    new KeyMatrix{ X = 5, Y = 10 } },
                { KeyCode.Brightness,    new KeyMatrix{ X = 5, Y = 11 } },

                { KeyCode.F12,      new KeyMatrix{ X = 6, Y = 0 } },
                { KeyCode.Print,      new KeyMatrix{ X = 6, Y = 1 } },
                { KeyCode.Scroll,      new KeyMatrix{ X = 6, Y = 2 } },
                { KeyCode.Pause,      new KeyMatrix{ X = 6, Y = 3 } },
                { KeyCode.Insert,      new KeyMatrix{ X = 6, Y = 4 } },
                { KeyCode.Home,      new KeyMatrix{ X = 6, Y = 5 } },
                { KeyCode.PageUp,      new KeyMatrix{ X = 6, Y = 6 } },
                { KeyCode.BracketClose,      new KeyMatrix{ X = 6, Y = 7 } },
                { KeyCode.Backslash,      new KeyMatrix{ X = 6, Y = 8 } },
                { KeyCode.K42,      new KeyMatrix{ X = 6, Y = 9 } },
                { KeyCode.Enter,      new KeyMatrix{ X = 6, Y = 10 } },
                { KeyCode.K56,      new KeyMatrix{ X = 6, Y = 11 } },

                { KeyCode.Plus,      new KeyMatrix{ X = 7, Y = 0 } },
                { KeyCode.Backspace,      new KeyMatrix{ X = 7, Y = 2 } },
                { KeyCode.Delete,      new KeyMatrix{ X = 7, Y = 3 } },
                { KeyCode.End,      new KeyMatrix{ X = 7, Y = 4 } },
                { KeyCode.PageDown,      new KeyMatrix{ X = 7, Y = 5 } },
                { KeyCode.RShift,      new KeyMatrix{ X = 7, Y = 6 } },
                { KeyCode.RCtrl,      new KeyMatrix{ X = 7, Y = 7 } },
                { KeyCode.Up,      new KeyMatrix{ X = 7, Y = 8 } },
                { KeyCode.Left,      new KeyMatrix{ X = 7, Y = 9 } },
                { KeyCode.Down,      new KeyMatrix{ X = 7, Y = 10 } },
                { KeyCode.Right,      new KeyMatrix{ X = 7, Y = 11 } },

                { KeyCode.Game,      new KeyMatrix{ X = 8, Y = 0 } },
                { KeyCode.MM_Mute,      new KeyMatrix{ X = 8, Y = 1 } },
                { KeyCode.MM_PrevTrack,      new KeyMatrix{ X = 8, Y = 3 } },
                { KeyCode.MM_PlayOrPause,      new KeyMatrix{ X = 8, Y = 4 } },
                { KeyCode.MM_NextTrack,      new KeyMatrix{ X = 8, Y = 5 } },
                { KeyCode.NumLock,      new KeyMatrix{ X = 8, Y = 6 } },
                { KeyCode.Pad_Divide,      new KeyMatrix{ X = 8, Y = 7 } },
                { KeyCode.Pad_Multiply,      new KeyMatrix{ X = 8, Y = 8 } },
                { KeyCode.Pad_Minus,      new KeyMatrix{ X = 8, Y = 9 } },
                { KeyCode.Pad_Plus,      new KeyMatrix{ X = 8, Y = 10 } },
                { KeyCode.Pad_Enter,      new KeyMatrix{ X = 8, Y = 11 } },

                { KeyCode.Pad_7,      new KeyMatrix{ X = 9, Y = 0 } },
                { KeyCode.Pad_8,      new KeyMatrix{ X = 9, Y = 1 } },
                { KeyCode.Pad_9,      new KeyMatrix{ X = 9, Y = 2 } },
                { KeyCode.Pad_4,      new KeyMatrix{ X = 9, Y = 4 } },
                { KeyCode.Pad_5,      new KeyMatrix{ X = 9, Y = 5 } },
                { KeyCode.Pad_6,      new KeyMatrix{ X = 9, Y = 6 } },
                { KeyCode.Pad_1,      new KeyMatrix{ X = 9, Y = 7 } },
                { KeyCode.Pad_2,      new KeyMatrix{ X = 9, Y = 8 } },
                { KeyCode.Pad_3,      new KeyMatrix{ X = 9, Y = 9 } },
                { KeyCode.Pad_0,      new KeyMatrix{ X = 9, Y = 10 } },
                { KeyCode.Pad_Dot,      new KeyMatrix{ X = 9, Y = 11 } },
            };
        }

        /// <summary>
        /// Builds the 105-key key matrix. Compared with the 104-key matrix it adds K45 in the free
        /// cell (4, 1) next to LShift, drops K42, and among the X = 6 entries moves Enter to (6, 9)
        /// and Backslash to (6, 10), leaving (6, 8) empty. Each cell has to agree with the
        /// Normal105 byte table, because both are joined through the same X + Y * 10 index.
        /// </summary>
        Dictionary<KeyCode, KeyMatrix> Init105Matrix()
        {
            return new Dictionary<KeyCode, KeyMatrix>
            {
                { KeyCode.Escape,       new KeyMatrix{ X = 0, Y = 0 } },
                { KeyCode.F1,           new KeyMatrix{ X = 0, Y = 1 } },
                { KeyCode.F2,           new KeyMatrix{ X = 0, Y = 2 } },
                { KeyCode.F3,           new KeyMatrix{ X = 0, Y = 3 } },
                { KeyCode.F4,           new KeyMatrix{ X = 0, Y = 4 } },
                { KeyCode.F5,           new KeyMatrix{ X = 0, Y = 5 } },
                { KeyCode.F6,           new KeyMatrix{ X = 0, Y = 6 } },
                { KeyCode.F7,           new KeyMatrix{ X = 0, Y = 7 } },
                { KeyCode.F8,           new KeyMatrix{ X = 0, Y = 8 } },
                { KeyCode.F9,           new KeyMatrix{ X = 0, Y = 9 } },
                { KeyCode.F10,          new KeyMatrix{ X = 0, Y = 10 } },
                { KeyCode.F11,          new KeyMatrix{ X = 0, Y = 11 } },

                { KeyCode.Tilde,        new KeyMatrix{ X = 1, Y = 0 } },
                { KeyCode.Digit_1,      new KeyMatrix{ X = 1, Y = 1 } },
                { KeyCode.Digit_2,      new KeyMatrix{ X = 1, Y = 2 } },
                { KeyCode.Digit_3,      new KeyMatrix{ X = 1, Y = 3 } },
                { KeyCode.Digit_4,      new KeyMatrix{ X = 1, Y = 4 } },
                { KeyCode.Digit_5,      new KeyMatrix{ X = 1, Y = 5 } },
                { KeyCode.Digit_6,      new KeyMatrix{ X = 1, Y = 6 } },
                { KeyCode.Digit_7,      new KeyMatrix{ X = 1, Y = 7 } },
                { KeyCode.Digit_8,      new KeyMatrix{ X = 1, Y = 8 } },
                { KeyCode.Digit_9,      new KeyMatrix{ X = 1, Y = 9 } },
                { KeyCode.Digit_0,      new KeyMatrix{ X = 1, Y = 10 } },
                { KeyCode.Minus,        new KeyMatrix{ X = 1, Y = 11 } },

                { KeyCode.Tab,          new KeyMatrix{ X = 2, Y = 0 } },
                { KeyCode.Q,            new KeyMatrix{ X = 2, Y = 1 } },
                { KeyCode.W,            new KeyMatrix{ X = 2, Y = 2 } },
                { KeyCode.E,            new KeyMatrix{ X = 2, Y = 3 } },
                { KeyCode.R,            new KeyMatrix{ X = 2, Y = 4 } },
                { KeyCode.T,            new KeyMatrix{ X = 2, Y = 5 } },
                { KeyCode.Y,            new KeyMatrix{ X = 2, Y = 6 } },
                { KeyCode.U,            new KeyMatrix{ X = 2, Y = 7 } },
                { KeyCode.I,            new KeyMatrix{ X = 2, Y = 8 } },
                { KeyCode.O,            new KeyMatrix{ X = 2, Y = 9 } },
                { KeyCode.P,            new KeyMatrix{ X = 2, Y = 10 } },
                { KeyCode.BracketOpen,  new KeyMatrix{ X = 2, Y = 11 } },

                { KeyCode.Caps,         new KeyMatrix{ X = 3, Y = 0 } },
                { KeyCode.A,            new KeyMatrix{ X = 3, Y = 1 } },
                { KeyCode.S,            new KeyMatrix{ X = 3, Y = 2 } },
                { KeyCode.D,            new KeyMatrix{ X = 3, Y = 3 } },
                { KeyCode.F,            new KeyMatrix{ X = 3, Y = 4 } },
                { KeyCode.G,            new KeyMatrix{ X = 3, Y = 5 } },
                { KeyCode.H,            new KeyMatrix{ X = 3, Y = 6 } },
                { KeyCode.J,            new KeyMatrix{ X = 3, Y = 7 } },
                { KeyCode.K,            new KeyMatrix{ X = 3, Y = 8 } },
                { KeyCode.L,            new KeyMatrix{ X = 3, Y = 9 } },
                { KeyCode.Semicolon,    new KeyMatrix{ X = 3, Y = 10 } },
                { KeyCode.SingleQuote,  new KeyMatrix{ X = 3, Y = 11 } },

                { KeyCode.LShift,       new KeyMatrix{ X = 4, Y = 0 } },
                { KeyCode.K45,          new KeyMatrix{ X = 4, Y = 1 } },
                { KeyCode.Z,            new KeyMatrix{ X = 4, Y = 2 } },
                { KeyCode.X,            new KeyMatrix{ X = 4, Y = 3 } },
                { KeyCode.C,            new KeyMatrix{ X = 4, Y = 4 } },
                { KeyCode.V,            new KeyMatrix{ X = 4, Y = 5 } },
                { KeyCode.B,            new KeyMatrix{ X = 4, Y = 6 } },
                { KeyCode.N,            new KeyMatrix{ X = 4, Y = 7 } },
                { KeyCode.M,            new KeyMatrix{ X = 4, Y = 8 } },
                { KeyCode.Comma,        new KeyMatrix{ X = 4, Y = 9 } },
                { KeyCode.Dot,          new KeyMatrix{ X = 4, Y = 10 } },
                { KeyCode.Slash,        new KeyMatrix{ X = 4, Y = 11 } },

                { KeyCode.LCtrl,        new KeyMatrix{ X = 5, Y = 0 } },
                { KeyCode.LWin,        new KeyMatrix{ X = 5, Y = 1 } },
                { KeyCode.LAlt,        new KeyMatrix{ X = 5, Y = 2 } },
                { KeyCode.K131,        new KeyMatrix{ X = 5, Y = 3 } },
                { KeyCode.Space,        new KeyMatrix{ X = 5, Y = 4 } },
                { KeyCode.K132,        new KeyMatrix{ X = 5, Y = 5 } },
                { KeyCode.RAlt,        new KeyMatrix{ X = 5, Y = 7 } },
                { KeyCode.RWin,        new KeyMatrix{ X = 5, Y = 8 } },
                { KeyCode.App,        new KeyMatrix{ X = 5, Y = 9 } },
                { KeyCode.LightEffect,    new KeyMatrix{ X = 5, Y = 10 } },
                { KeyCode.Brightness,    new KeyMatrix{ X = 5, Y = 11 } },

                { KeyCode.F12,          new KeyMatrix{ X = 6, Y = 0 } },
                { KeyCode.Print,        new KeyMatrix{ X = 6, Y = 1 } },
                { KeyCode.Scroll,       new KeyMatrix{ X = 6, Y = 2 } },
                { KeyCode.Pause,        new KeyMatrix{ X = 6, Y = 3 } },
                { KeyCode.Insert,       new KeyMatrix{ X = 6, Y = 4 } },
                { KeyCode.Home,         new KeyMatrix{ X = 6, Y = 5 } },
                { KeyCode.PageUp,       new KeyMatrix{ X = 6, Y = 6 } },
                { KeyCode.BracketClose, new KeyMatrix{ X = 6, Y = 7 } },
                { KeyCode.Enter,        new KeyMatrix{ X = 6, Y = 9 } },
                { KeyCode.Backslash,    new KeyMatrix{ X = 6, Y = 10 } },
                { KeyCode.K56,    new KeyMatrix{ X = 6, Y = 11 } },

                { KeyCode.Plus,      new KeyMatrix{ X = 7, Y = 0 } },
                { KeyCode.Backspace,      new KeyMatrix{ X = 7, Y = 2 } },
                { KeyCode.Delete,      new KeyMatrix{ X = 7, Y = 3 } },
                { KeyCode.End,      new KeyMatrix{ X = 7, Y = 4 } },
                { KeyCode.PageDown,      new KeyMatrix{ X = 7, Y = 5 } },
                { KeyCode.RShift,      new KeyMatrix{ X = 7, Y = 6 } },
                { KeyCode.RCtrl,      new KeyMatrix{ X = 7, Y = 7 } },
                { KeyCode.Up,      new KeyMatrix{ X = 7, Y = 8 } },
                { KeyCode.Left,      new KeyMatrix{ X = 7, Y = 9 } },
                { KeyCode.Down,      new KeyMatrix{ X = 7, Y = 10 } },
                { KeyCode.Right,      new KeyMatrix{ X = 7, Y = 11 } },

                { KeyCode.Game,      new KeyMatrix{ X = 8, Y = 0 } },
                { KeyCode.MM_Mute,      new KeyMatrix{ X = 8, Y = 1 } },
                { KeyCode.MM_PrevTrack,      new KeyMatrix{ X = 8, Y = 3 } },
                { KeyCode.MM_PlayOrPause,      new KeyMatrix{ X = 8, Y = 4 } },
                { KeyCode.MM_NextTrack,      new KeyMatrix{ X = 8, Y = 5 } },
                { KeyCode.NumLock,      new KeyMatrix{ X = 8, Y = 6 } },
                { KeyCode.Pad_Divide,      new KeyMatrix{ X = 8, Y = 7 } },
                { KeyCode.Pad_Multiply,      new KeyMatrix{ X = 8, Y = 8 } },
                { KeyCode.Pad_Minus,      new KeyMatrix{ X = 8, Y = 9 } },
                { KeyCode.Pad_Plus,      new KeyMatrix{ X = 8, Y = 10 } },
                { KeyCode.Pad_Enter,      new KeyMatrix{ X = 8, Y = 11 } },

                { KeyCode.Pad_7,      new KeyMatrix{ X = 9, Y = 0 } },
                { KeyCode.Pad_8,      new KeyMatrix{ X = 9, Y = 1 } },
                { KeyCode.Pad_9,      new KeyMatrix{ X = 9, Y = 2 } },
                { KeyCode.Pad_4,      new KeyMatrix{ X = 9, Y = 4 } },
                { KeyCode.Pad_5,      new KeyMatrix{ X = 9, Y = 5 } },
                { KeyCode.Pad_6,      new KeyMatrix{ X = 9, Y = 6 } },
                { KeyCode.Pad_1,      new KeyMatrix{ X = 9, Y = 7 } },
                { KeyCode.Pad_2,      new KeyMatrix{ X = 9, Y = 8 } },
                { KeyCode.Pad_3,      new KeyMatrix{ X = 9, Y = 9 } },
                { KeyCode.Pad_0,      new KeyMatrix{ X = 9, Y = 10 } },
                { KeyCode.Pad_Dot,      new KeyMatrix{ X = 9, Y = 11 } }
            };
        }

        /// <summary>
        /// Reverse lookup from a key-matrix cell to its KeyCode, done by a linear search of
        /// _keyMatrix that returns the first key whose X and Y both match. It returns KeyCode.Void
        /// both when no layout table is loaded and when the cell is empty, for example (4, 1) on
        /// the 104-key layout, so callers cannot tell these two cases apart. On the 105-key table,
        /// (5, 4) gives Space.
        /// </summary>
        internal KeyCode GetKeyCodeByMatrix(int x, int y)
        {
            if (_keyMatrix == null)
            {
                return KeyCode.Void;
            }

            KeyMatrix m = null;
            // The lock is taken on the dictionary instance itself, so the search is serialised
            // only with other code that locks that same instance.
            lock (_keyMatrix)
            {
                foreach (KeyCode key in _keyMatrix.Keys)
                {
                    m = _keyMatrix[key];
                    if (m.X == x && m.Y == y)
                    {
                        return key;
                    }
                }
            }
            return KeyCode.Void;
        }

        /// <summary>
        /// Builds the 105-key LED table. Next to the 104-key table it adds K45 at (4, 2) and, among
        /// the X = 6 entries, moves Enter from (6, 3) to (6, 1) and Backslash from (6, 16) to (6,
        /// 3), which leaves (6, 16) empty. Every position stays inside the 8 by 18 grid that the
        /// 144-byte planes cover.
        /// </summary>
        Dictionary<KeyCode, KeyMatrix> Init105LED()
        {
            return new Dictionary<KeyCode, KeyMatrix>
                {
                    {KeyCode.Escape ,		new KeyMatrix { X = 0,	Y = 0 }},
                    {KeyCode.F9,			new KeyMatrix { X = 0,	Y = 1 }},
                    {KeyCode.F1,			new KeyMatrix { X = 0,	Y = 2 }},
                    {KeyCode.F10,			new KeyMatrix { X = 0,	Y = 3 }},
                    {KeyCode.F2,			new KeyMatrix { X = 0,	Y = 4 }},
                    {KeyCode.F11 ,			new KeyMatrix { X = 0,	Y = 5 }},
                    {KeyCode.F3 ,			new KeyMatrix { X = 0,	Y = 6 }},
                    {KeyCode.Void,			new KeyMatrix { X = 0,	Y = 7 }},
                    {KeyCode.F4,			new KeyMatrix { X = 0,	Y = 8 }},
                    {KeyCode.F5 ,			new KeyMatrix { X = 0,	Y = 10 }},
                    {KeyCode.F6,			new KeyMatrix { X = 0,	Y = 12 }},
                    {KeyCode.F7,			new KeyMatrix { X = 0,	Y = 14 }},
                    {KeyCode.F8,			new KeyMatrix { X = 0,	Y = 16 }},

                    {KeyCode.Tilde,			new KeyMatrix{ X = 1,	Y = 0 }},
                    {KeyCode.Digit_9 ,		new KeyMatrix{ X = 1,	Y = 1 }},
                    {KeyCode.Digit_1,		new KeyMatrix{ X = 1,	Y = 2 }},
                    {KeyCode.Digit_0 ,		new KeyMatrix{ X = 1,	Y = 3 }},
                    {KeyCode.Digit_2,		new KeyMatrix{ X = 1,	Y = 4 }},
                    {KeyCode.Minus ,		new KeyMatrix{ X = 1,	Y = 5 }},
                    {KeyCode.Digit_3 ,		new KeyMatrix{ X = 1,	Y = 6 }},
                    {KeyCode.Pad_7,		    new KeyMatrix{ X = 1,	Y = 7 }},
                    {KeyCode.Digit_4,		new KeyMatrix{ X = 1,	Y = 8 }},
                    {KeyCode.Pad_8,			new KeyMatrix{ X = 1,	Y = 9 }},
                    {KeyCode.Digit_5 ,		new KeyMatrix{ X = 1,	Y = 10 }},
                    {KeyCode.Pad_9,		    new KeyMatrix{ X = 1,	Y = 11 }},
                    {KeyCode.Digit_6 ,		new KeyMatrix{ X = 1,	Y = 12 }},
                    {KeyCode.Digit_7 ,		new KeyMatrix{ X = 1,	Y = 14 }},
                    {KeyCode.Pad_4,		    new KeyMatrix{ X = 1,	Y = 15 }},
                    {KeyCode.Digit_8,		new KeyMatrix{ X = 1,	Y = 16 }},
                    {KeyCode.Pad_5,		    new KeyMatrix{ X = 1,	Y = 17 }},

                    {KeyCode.Tab,			new KeyMatrix{ X = 2,	Y = 0 }},
                    {KeyCode.O,				new KeyMatrix{ X = 2,	Y = 1 }},
                    {KeyCode.Q,				new KeyMatrix{ X = 2,	Y = 2 }},
                    {KeyCode.P ,			new KeyMatrix{ X = 2,	Y = 3 }},
                    {KeyCode.W,				new KeyMatrix{ X = 2,	Y = 4 }},
                    {KeyCode.BracketOpen,	new KeyMatrix{ X = 2,	Y = 5 }},
                    {KeyCode.E,				new KeyMatrix{ X = 2,	Y = 6 }},
                    {KeyCode.R,				new KeyMatrix{ X = 2,	Y = 8 }},
                    {KeyCode.T,				new KeyMatrix{ X = 2,	Y = 10 }},
                    {KeyCode.Y,				new KeyMatrix{ X = 2,	Y = 12 }},
                    {KeyCode.U,				new KeyMatrix{ X = 2,	Y = 14 }},
                    {KeyCode.I,				new KeyMatrix{ X = 2,	Y = 16 }},

                    {KeyCode.Caps,			new KeyMatrix{ X = 3,	Y = 0 }},
                    {KeyCode.L,				new KeyMatrix{ X = 3,	Y = 1 }},
                    {KeyCode.A,				new KeyMatrix{ X = 3,	Y = 2 }},
                    {KeyCode.Semicolon,	    new KeyMatrix{ X = 3,	Y = 3 }},
                    {KeyCode.S,				new KeyMatrix{ X = 3,	Y = 4 }},
                    {KeyCode.SingleQuote,	new KeyMatrix{ X = 3,	Y = 5 }},
                    {KeyCode.D,				new KeyMatrix{ X = 3,	Y = 6 }},
                    {KeyCode.F,				new KeyMatrix{ X = 3,	Y = 8 }},
                    {KeyCode.G,				new KeyMatrix{ X = 3,	Y = 10 }},
                    {KeyCode.H,				new KeyMatrix{ X = 3,	Y = 12 }},
                    {KeyCode.J,				new KeyMatrix{ X = 3,	Y = 14 }},
                    {KeyCode.K,				new KeyMatrix{ X = 3,	Y = 16 }},

                    {KeyCode.LShift,			new KeyMatrix{ X = 4,	Y = 0 }},
                    {KeyCode.Comma,			new KeyMatrix{ X = 4,	Y = 1 }},
                    {KeyCode.K45,		new KeyMatrix{ X = 4,	Y = 2 }},
                    {KeyCode.Dot,			new KeyMatrix{ X = 4,	Y = 3 }},
                    {KeyCode.Z,				new KeyMatrix{ X = 4,	Y = 4 }},
                    {KeyCode.Slash,			new KeyMatrix{ X = 4,	Y = 5 }},
                    {KeyCode.X,				new KeyMatrix{ X = 4,	Y = 6 }},
                    {KeyCode.NumLock,		new KeyMatrix{ X = 4,	Y = 7 }},
                    {KeyCode.C,				new KeyMatrix{ X = 4,	Y = 8 }},
                    {KeyCode.Pad_Divide,	new KeyMatrix{ X = 4,	Y = 9 }},
                    {KeyCode.V,				new KeyMatrix{ X = 4,	Y = 10 }},
                    {KeyCode.Pad_Multiply,	new KeyMatrix{ X = 4,	Y = 11 }},
                    {KeyCode.B,				new KeyMatrix{ X = 4,	Y = 12 }},
                    {KeyCode.Pad_Minus,		new KeyMatrix{ X = 4,	Y = 13 }},
                    {KeyCode.N,				new KeyMatrix{ X = 4,	Y = 14 }},
                    {KeyCode.Pad_Plus,		new KeyMatrix{ X = 4,	Y = 15 }},
                    {KeyCode.M,				new KeyMatrix{ X = 4,	Y = 16 }},
                    {KeyCode.Pad_Enter,		new KeyMatrix{ X = 4,	Y = 17 }},

                    {KeyCode.LCtrl,			new KeyMatrix{ X = 5,	Y = 0 }},
                    {KeyCode.App,			new KeyMatrix{ X = 5,	Y = 1 }},
                    {KeyCode.LWin,			new KeyMatrix{ X = 5,	Y = 2 }},
                    {KeyCode.LAlt,			new KeyMatrix{ X = 5,	Y = 4 }},
                    {KeyCode.Pad_6,	        new KeyMatrix{ X = 5,	Y = 7 }},
                    {KeyCode.Space,			new KeyMatrix{ X = 5,	Y = 8 }},
                    {KeyCode.Pad_1,	        new KeyMatrix{ X = 5,	Y = 9 }},
                    {KeyCode.Pad_2,	        new KeyMatrix{ X = 5,	Y = 11 }},
                    {KeyCode.Pad_3,	        new KeyMatrix{ X = 5,	Y = 13 }},
                    {KeyCode.RAlt,			new KeyMatrix{ X = 5,	Y = 14 }},
                    {KeyCode.Pad_0,	        new KeyMatrix{ X = 5,	Y = 15 }},
                    {KeyCode.RWin,			new KeyMatrix{ X = 5,	Y = 16 }},
                    {KeyCode.Pad_Dot,	    new KeyMatrix{ X = 5,	Y = 17 }},

                    {KeyCode.F12,			new KeyMatrix{ X = 6,	Y = 0 }},
                    {KeyCode.Enter,			new KeyMatrix{ X = 6,	Y = 1 }},
                    {KeyCode.Print,			new KeyMatrix{ X = 6,	Y = 2 }},
                    {KeyCode.Backslash,			new KeyMatrix{ X = 6,	Y = 3 }},

                    {KeyCode.Scroll,		new KeyMatrix{ X = 6,	Y = 4 }},
                    {KeyCode.Pause,			new KeyMatrix{ X = 6,	Y = 6 }},
                    {KeyCode.Insert,		new KeyMatrix{ X = 6,	Y = 8 }},
                    {KeyCode.Home,			new KeyMatrix{ X = 6,	Y = 10 }},
                    {KeyCode.PageUp,		new KeyMatrix{ X = 6,	Y = 12 }},
                    {KeyCode.BracketClose,		new KeyMatrix{ X = 6,	Y = 14 }},

                    {KeyCode.Plus,		new KeyMatrix{ X = 7,	Y = 0 }},
                    {KeyCode.Left,			new KeyMatrix{ X = 7,	Y = 1 }},
                    {KeyCode.Down,			new KeyMatrix{ X = 7,	Y = 3 }},
                    {KeyCode.Backspace,			new KeyMatrix{ X = 7,	Y = 4 }},
                    {KeyCode.Right,			new KeyMatrix{ X = 7,	Y = 5 }},
                    {KeyCode.Delete,		new KeyMatrix{ X = 7,	Y = 6 }},
                    {KeyCode.End,			new KeyMatrix{ X = 7,	Y = 8 }},
                    {KeyCode.PageDown,		new KeyMatrix{ X = 7,	Y = 10 }},
                    {KeyCode.RShift,		new KeyMatrix{ X = 7,	Y = 12 }},
                    {KeyCode.RCtrl,			new KeyMatrix{ X = 7,	Y = 14 }},
                    {KeyCode.Up,			new KeyMatrix{ X = 7,	Y = 16 }}
                };
        }

        /// <summary>
        /// Lists the keys lit through the special plane rather than the LED grid. R, G and B here
        /// are offsets into that 144-byte plane, not colors: SetLightings writes a key's red byte
        /// to sc[R], its green to sc[G] and its blue to sc[B]. TopLed2, with R = 64, therefore puts
        /// its red at offset 64. The four multimedia keys are here because neither LED table has
        /// them, and the largest offset, 139, stays below the plane length.
        /// </summary>
        List<SpecialKeyColor> InitSpecialColors()
        {
            return new List<SpecialKeyColor>
            {
                new SpecialKeyColor { Code = KeyCode.TopLed1, R = 0, G = 33, B = 49 },
                new SpecialKeyColor { Code = KeyCode.TopLed2, R = 64, G = 32, B = 48 },
                new SpecialKeyColor { Code = KeyCode.TopLed3, R = 128, G = 112, B = 96 },
                new SpecialKeyColor { Code = KeyCode.TopLed4, R = 1, G = 17, B = 50 },
                new SpecialKeyColor { Code = KeyCode.TopLed5, R = 129, G = 113, B = 97 },
                new SpecialKeyColor { Code = KeyCode.TopLed6, R = 2, G = 18, B = 34 },
                new SpecialKeyColor { Code = KeyCode.TopLed7, R = 130, G = 114, B = 98 },
                new SpecialKeyColor { Code = KeyCode.TopLed8, R = 3, G = 19, B = 35 },
                new SpecialKeyColor { Code = KeyCode.TopLed9, R = 131, G = 115, B = 99 },
                new SpecialKeyColor { Code = KeyCode.TopLed10, R = 4, G = 20, B = 36 },
                new SpecialKeyColor { Code = KeyCode.TopLed11, R = 132, G = 116, B = 100 },
                new SpecialKeyColor { Code = KeyCode.TopLed12, R = 5, G = 21, B = 37 },
                new SpecialKeyColor { Code = KeyCode.TopLed13, R = 133, G = 117, B = 101 },
                new SpecialKeyColor { Code = KeyCode.TopLed14, R = 6, G = 22, B = 38 },
                new SpecialKeyColor { Code = KeyCode.TopLed15, R = 135, G = 102, B = 86 },
                new SpecialKeyColor { Code = KeyCode.TopLed16, R = 134, G = 118, B = 85 },
                new SpecialKeyColor { Code = KeyCode.TopLed17, R = 7, G = 23, B = 39 },
                new SpecialKeyColor { Code = KeyCode.TopLed18, R = 71, G = 103, B = 87 },
                new SpecialKeyColor { Code = KeyCode.TopLed19, R = 8, G = 41, B = 57 },
                new SpecialKeyColor { Code = KeyCode.TopLed20, R = 72, G = 40, B = 56 },
                new SpecialKeyColor { Code = KeyCode.TopLed21, R = 136, G = 120, B = 104 },
                new SpecialKeyColor { Code = KeyCode.TopLed22, R = 9, G = 25, B = 58 },
                new SpecialKeyColor { Code = KeyCode.MM_Mute, R = 10, G = 26, B = 42 },
                new SpecialKeyColor { Code = KeyCode.MM_PlayOrPause, R = 11, G = 27, B = 43 },
                new SpecialKeyColor { Code = KeyCode.MM_PrevTrack, R = 138, G = 122, B = 106 },
                new SpecialKeyColor { Code = KeyCode.MM_NextTrack, R = 139, G = 123, B = 107 }
            };
        }

        /// <summary>
        /// A simulated keyboard has no HID caps to size its reports from: it takes the device's
        /// 264-byte feature report (8 header bytes and a 256-byte page).
        /// </summary>
        public override byte[] CreateBuffer() => IsSimulator ? new byte[264] : base.CreateBuffer();

        /// <summary>
        /// Sets up a software-only keyboard without asking any hardware. It always uses the 104-key
        /// tables and key list, and sets CountryCode to 104 so that ApplyKeyAssignments picks the
        /// Normal104 byte table. The tables and Keys are in place before the base setup is called.
        /// </summary>
        public override void SetupSimulator()
        {
            CountryCode = 104;
            _leds = Init104LED();
            _keyMatrix = Init104Matrix();
            _specialColors = InitSpecialColors();
            Setup104Keyboard(Keys);
            base.SetupSimulator();
        }

        /// <summary>
        /// Brings a real keyboard into service in a fixed order. It selects the current profile at
        /// the stored brightness, queries the layout, loads the matching tables and KeyMap list,
        /// and starts the effect engine. It then queues an LED reset and the basic settings. The
        /// first two commands run directly through Execute, so the layout answer can be read on the
        /// next line; everything after them goes through AddCommand.
        /// </summary>
        protected override void InitDevice()
        {
            int layout;
            // EP3Enabled is true here and false in the command PreStop adds. Intensity is the
            // stored keyboard brightness cast to a byte.
            var cmd1 = new CMDAlloyEliteSetCurrentProfile
            {
                EP3Enabled = true,
                Delay = 100,
                Intensity = (byte)Settings.Instance.KeyboardBrightness,
            };
            cmd1.Execute(this);

            // Is105 is read as soon as Execute returns. Any result other than Is105 being true
            // falls back to the 104-key layout.
            var cmd3 = new CMDAlloyEliteGetKeyboardLayout();
            cmd3.Execute(this);
            if (cmd3.Is105)
            {
                layout = 105;
            }
            else
            {
                layout = 104;
            }

            // CountryCode records the layout number. ApplyKeyAssignments compares it with 105 to
            // choose between the Normal105 and Normal104 tables, so it has to match the tables
            // loaded just below.
            CountryCode = layout;

            // Both coordinate tables and the KeyMap list are replaced together so that LED
            // positions, matrix cells and drawn keys all describe one layout; mixing layouts would
            // send colors and key bytes to the wrong cells. Only the 105-key branch sets
            // HasBigEnter.
            if (layout == 105)
            {
                HasBigEnter = true;
                _leds = Init105LED();
                _keyMatrix = Init105Matrix();
                Setup105Keyboard(Keys);
            }
            else
            {
                _leds = Init104LED();
                _keyMatrix = Init104Matrix();
                Setup104Keyboard(Keys);
            }
            // The special colors are the same for both layouts. They must exist before lighting
            // starts, because SetLightings dereferences _specialColors for every key without an
            // LED position.
            _specialColors = InitSpecialColors();

            Engine.DeviceModel = Model;
            // The engine receives the model and starts only after the tables and Keys are ready.
            StartEffectEngine();

            // The reset is an LED-off command followed by an APLED command with no planes
            // assigned, with Delay values of 100 and 20. ApplyBasicSettings then queues the
            // profile info and the key tables.
            AddCommand(new CMDAlloyEliteSetLEDOff(true) { Delay = 100 });
            AddCommand(new CMDAlloyEliteSetAPLED { Delay = 20 });
            ApplyBasicSettings();
        }

        /// <summary>
        /// Fixes the model identity and the timing values: CurrentPresetID starts at 3,
        /// FramePerSecond at 20 and MaxSyncFrameCount at 104. The value added to UpdateDeviceList
        /// is kept exactly as given. No layout tables are built here; the table fields stay null
        /// until InitDevice or SetupSimulator.
        /// </summary>
        public KeyboardAlloyElite()
        {
            Model = SelviTecDeviceModel.KeyboardAlloyElite;
            UpdateDeviceList.Add(156309182);
            CurrentPresetID = 3;
            FramePerSecond = 20;
            MaxSyncFrameCount = 104;
            Engine.DeviceModel = Model;
        }

        /// <summary>
        /// Fill-in method handed to CMDAlloyEliteSetProfileInfo. It copies the preset's five
        /// keyboard switches into the profile record as 0 or 1 bytes and sets LEDIntensity from the
        /// stored brightness. When there is no preset, or in upgrade mode, it returns and leaves
        /// the record as the command created it.
        /// </summary>
        void InitProfile(ProfileAlloyElite profile)
        {
            Preset preset = null;

            // Preset is read under lock(this) and then used only through the local copy, so a
            // preset swapped in by another thread mid-method cannot mix two presets' values.
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null)
            {
                return;
            }

            if (UpgradeMode)
            {
                return;
            }

            // When the preset defers to the base preset's key assignments, all five switches below
            // also come from Preset.BasePreset, not only the assignments.
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }

            // Each bool becomes 1 or 0. For example, GameMode true and DisableAltF4 false give
            // GameMode = 1 and DisableAltF4 = 0.
            profile.GameMode = (byte)(preset.Keyboard.GameMode ? 1 : 0);
            profile.DisableAltTab = (byte)(preset.Keyboard.DisableAltTab ? 1 : 0);
            profile.DisableAltF4 = (byte)(preset.Keyboard.DisableAltF4 ? 1 : 0);
            profile.DisableShiftTab = (byte)(preset.Keyboard.DisableShiftTab ? 1 : 0);
            profile.DisableCtrlEsc = (byte)(preset.Keyboard.DisableCtrlEsc ? 1 : 0);
            profile.LEDIntensity = (byte)Settings.Instance.KeyboardBrightness;
        }

        /// <summary>
        /// Entry point for the current preset. After the base handling, it builds and queues the
        /// key tables for CurrentPresetID through the overloads below.
        /// </summary>
        public override void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments)
        {
            base.ApplyKeyAssignments(keyAssignments);
            ApplyKeyAssignments(keyAssignments, CurrentPresetID);
        }

        /// <summary>
        /// Passes a null collection, so the three-argument overload makes its own collection and
        /// queues it.
        /// </summary>
        public void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments, byte presetId)
        {
            ApplyKeyAssignments(keyAssignments, presetId, null);
        }

        /// <summary>
        /// Turns key assignments into two 120-byte key tables plus macro commands for profile
        /// presetId. It starts from the layout's default table and overwrites the byte at each
        /// assigned key's matrix cell. The result is sent as Normal, and a copy with both Windows
        /// keys cleared is sent as GameMode. With a supplied collection it only appends commands,
        /// so FlushSyncFramesToDevice can keep them inside its own ordered batch; with null it
        /// queues its own collection.
        /// </summary>
        public void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments, byte presetId, HXCommandCollection<CMDAlloyEliteBase> cmds)
        {
            // In upgrade mode, or before any layout table exists, this call sends nothing.
            if (UpgradeMode)
            {
                return;
            }
            if (_keyMatrix == null)
            {
                return;
            }

            base.ApplyKeyAssignments(keyAssignments);

            // The preset read here is used only for macro lookup. When UseBaseKeyAssignments is
            // set, macros come from Preset.BasePreset, while the assignments are whatever the
            // caller passed in.
            Preset preset = Preset;
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }

            byte[] data;
            // The layout loaded by InitDevice or SetupSimulator decides the default table. Both
            // tables hold 120 bytes, one printed line of ten per Y value. They differ in two
            // swapped bytes, at indexes 96 and 106. Enter's cell carries the same byte in both,
            // because Enter sits at (6, 9), index 96, on 105 keys and at (6, 10), index 106, on
            // 104 keys.
            if (CountryCode == 105)
            {
#region Normal105
                 // Default 105-key table, indexed through _keyMatrix as X + Y * 10: Tab at (2, 0)
                 // reads index 2, and Q at (2, 1) reads index 12. A fresh array is created on each
                 // call, so the edits below never carry over to the next call.
                 data = new byte[]
                {
                    0x29 ,0x35, 0x2b, 0x39, 0xE1, 0xE0,0x45,0x2E,0xB9,0x5F,
                    0x3A, 0x1E, 0x14, 0x04, 0x64, 0xE3,0x46,0x89,0xA9,0x60,
                    0x3B, 0x1F, 0x1A, 0x16, 0x1D, 0xE2,0x47,0x2A,0x00,0x61,
                    0x3C, 0x20, 0x08, 0x07, 0x1B, 0x8B,0x48,0x4C,0xA6,0x00,
                    0x3D, 0x21, 0x15, 0x09, 0x06, 0x2C,0x49,0x4D,0xA7,0x5C,
                    0x3E, 0x22, 0x17, 0x0A, 0x19, 0x8A,0x4A,0x4E,0xA8,0x5D,
                    0x3F, 0x23, 0x1C, 0x0B, 0x05, 0x88,0x4B,0xE5,0x53,0x5E,
                    0x40, 0x24, 0x18, 0x0D, 0x11, 0xE6,0x30,0xE4,0x54,0x59,
                    0x41, 0x25, 0x0C, 0x0E, 0x10, 0xE7,0x31,0x52,0x55,0x5A,
                    0x42, 0x26, 0x12, 0x0F, 0x36, 0x65,0x28,0x50,0x56,0x5B,
                    0x43, 0x27, 0x13, 0x33, 0x37, 0xD6,0x32,0x51,0x57,0x62,
                    0x44, 0x2D, 0x2F, 0x34, 0x38, 0xD7,0x87,0x4F,0x58,0x63
                };
#endregion
            }
            else
            {
#region Normal104
                // Default 104-key table, indexed the same way: K42 at (6, 9) reads index 96, and
                // Enter at (6, 10) reads index 106.
                data = new byte[]
                {
                    0x29 ,0x35, 0x2b, 0x39, 0xE1, 0xE0,0x45,0x2E,0xB9,0x5F,
                    0x3A, 0x1E, 0x14, 0x04, 0x64, 0xE3,0x46,0x89,0xA9,0x60,
                    0x3B, 0x1F, 0x1A, 0x16, 0x1D, 0xE2,0x47,0x2A,0x00,0x61,
                    0x3C, 0x20, 0x08, 0x07, 0x1B, 0x8B,0x48,0x4C,0xA6,0x00,
                    0x3D, 0x21, 0x15, 0x09, 0x06, 0x2C,0x49,0x4D,0xA7,0x5C,
                    0x3E, 0x22, 0x17, 0x0A, 0x19, 0x8A,0x4A,0x4E,0xA8,0x5D,
                    0x3F, 0x23, 0x1C, 0x0B, 0x05, 0x88,0x4B,0xE5,0x53,0x5E,
                    0x40, 0x24, 0x18, 0x0D, 0x11, 0xE6,0x30,0xE4,0x54,0x59,
                    0x41, 0x25, 0x0C, 0x0E, 0x10, 0xE7,0x31,0x52,0x55,0x5A,
                    0x42, 0x26, 0x12, 0x0F, 0x36, 0x65,0x32,0x50,0x56,0x5B,
                    0x43, 0x27, 0x13, 0x33, 0x37, 0xD6,0x28,0x51,0x57,0x62,
                    0x44, 0x2D, 0x2F, 0x34, 0x38, 0xD7,0x87,0x4F,0x58,0x63
                };

#endregion
            }

            var keyMatrix = _keyMatrix;
            // newdata starts as a copy of the defaults and collects the edits. data keeps the
            // unedited defaults throughout the loop, and the macro code below reads key bytes from
            // data.
            var newdata = new byte[data.Length];
            int index;
            // Every command goes into release: the caller's collection when one is given,
            // otherwise a new one that is queued at the end. The collection created on this line
            // is discarded when cmds is not null.
            HXCommandCollection<CMDAlloyEliteBase> release = new HXCommandCollection<CMDAlloyEliteBase>();
            if (cmds != null)
            {
                release = cmds;
            }
            Array.Copy(data, newdata, data.Length);

            KeyMatrix key = null;
            foreach (KeyAssignment ka in keyAssignments)
            {
                // The indexer throws KeyNotFoundException when an assigned key has no cell in the
                // current layout, for example K45 on the 104-key layout. That ends the call before
                // the key-table command is added.
                key = keyMatrix[ka.Key];
                // Flattens the cell in rows of ten: Pad_Dot at (9, 11) becomes 9 + 110 = 119, the
                // last byte of the table.
                index = key.X + key.Y * 10;
                switch (ka.AssignmentType)
                {
                    // KeyCode.Void means no replacement, so the key keeps its default byte. Any
                    // other KeyCode is written as its enum value cast to a byte.
                    case AssignmentType.KeyboardFunction:
                        if (ka.KeyboardFunction != KeyCode.Void)
                        {
                            newdata[index] = (byte)ka.KeyboardFunction;
                        }
                        break;

                    // Each listed mouse function writes its own fixed byte. A MouseFunction value
                    // that is not listed leaves the default byte in place.
                    case AssignmentType.MouseFunction:
                        switch (ka.MouseFunction)
                        {
                            case MouseFunctionType.Left:
                                newdata[index] = 0xCE;
                                break;
                            case MouseFunctionType.Right:
                                newdata[index] = 0xCF;
                                break;
                            case MouseFunctionType.Middle:
                                newdata[index] = 0xD0;
                                break;
                            case MouseFunctionType.Previous:
                                newdata[index] = 0xD3;
                                break;
                            case MouseFunctionType.Forward:
                                newdata[index] = 0xD4;
                                break;
                            case MouseFunctionType.DoubleClick:
                                newdata[index] = 0xD5;
                                break;
                            case MouseFunctionType.ScrollUp:
                                newdata[index] = 0xD2;
                                break;
                            case MouseFunctionType.ScrollDown:
                                newdata[index] = 0xD1;
                                break;
                        }
                        break;

                    // Volume, mute, play/pause and track functions write fixed bytes. The three
                    // microphone choices and MuteAll write 0, the same byte that Disabled writes.
                    case AssignmentType.Multimedia:
                        switch (ka.Multimedia)
                        {
                            case MultimediaType.VolumeUp:
                                newdata[index] = 0xAB;
                                break;
                            case MultimediaType.VolumeDown:
                                newdata[index] = 0xAA;
                                break;
                            case MultimediaType.MuteVolume:
                                newdata[index] = 0xA9;
                                break;
                            case MultimediaType.MicVolumeUp:
                            case MultimediaType.MicVolumeDown:
                            case MultimediaType.MuteMic:
                            case MultimediaType.MuteAll:
                                newdata[index] = 0x00;
                                break;
                            case MultimediaType.PlayPause:
                                newdata[index] = 0xA7;
                                break;
                            case MultimediaType.NextTrack:
                                newdata[index] = 0xA8;
                                break;
                            case MultimediaType.PreviousTrack:
                                newdata[index] = 0xA6;
                                break;
                        }
                        break;

                    // Looks the macro up by ID in the preset's list. A match writes the macro
                    // marker byte and queues a CMDAlloyEliteSetKeyMacro; with no match the key
                    // keeps its default byte. Each matching entry queues its own command, so
                    // duplicate IDs produce several commands for one key.
                    case AssignmentType.Macro:
                        for (int i = 0; i < preset.Keyboard.Macros.Count; i++)
                        {
                            var macro = preset.Keyboard.Macros[i];
                            if (macro.ID.Equals(ka.MacroID))
                            {
                                newdata[index] = 0xB4;
                                KeyMatrix m = null;
                                // Each keyboard item gets KeyData from the unedited default table
                                // at its key's cell. A macro that types A therefore sends A's
                                // default byte even if A is remapped in this same call. The items
                                // belong to the preset's macro, so the preset's data is written
                                // here, and an item key absent from the layout throws
                                // KeyNotFoundException.
                                foreach (var mi in macro.Items)
                                {
                                    if (mi.Type == MacroType.Keyboard)
                                    {
                                        m = _keyMatrix[mi.Key];
                                        mi.KeyData = data[m.Y * 10 + m.X];
                                    }
                                }


                                // The command names the key by the same flattened index as the
                                // table, so Digit_1 at (1, 1) gives 11. The macro is named by its
                                // position i in the preset's list.
                                m = _keyMatrix[ka.Key];
                                CMDAlloyEliteSetKeyMacro mc = new CMDAlloyEliteSetKeyMacro();
                                mc.ProfileID = presetId;
                                mc.PlayTimes = 1;
                                mc.Repeat = 1;
                                mc.Macro = macro;
                                // PlayTimes stays 1 for Once and for any unlisted mode, becomes 0
                                // for Repeat, and becomes 0xFFFF for HoldRepeat. The Repeat
                                // property stays 1 in every case.
                                switch (macro.PlayMode)
                                {
                                    case MacroPlayMode.Repeat:
                                        mc.PlayTimes = 0;
                                        break;
                                    case MacroPlayMode.HoldRepeat:
                                        mc.PlayTimes = 0xFFFF;
                                        break;
                                    case MacroPlayMode.Once:
                                    default:
                                        break;
                                }
                                mc.MacroNumber = i;
                                mc.KeyNumber = m.Y * 10 + m.X;
                                release.Commands.Add(mc);
                            }
                        }
                        break;

                    // Each shortcut writes a fixed byte, except OpenSystemUtilitySettingMenu,
                    // which becomes a generated macro.
                    case AssignmentType.WindowsShortcut:
                        switch (ka.WindowsShortcut)
                        {
                            case WindowsShortcutType.LaunchTaskManager:
                                newdata[index] = 0xC0;
                                break;
                            case WindowsShortcutType.OpenSystemUtilitySettingMenu:
                                // The key ends up with the macro marker byte, as in the Macro
                                // case. A four-item macro is built: LWin, X, X, LWin, each with
                                // Time 50 and the Action values given. It takes the macro number
                                // right after the preset's own macros, Macros.Count, so it does
                                // not share a number with any preset macro i. The macro is not
                                // added to the preset.
                                newdata[index] = 0xC1;

                                newdata[index] = 0xB4;
                                KeyMatrix m1 = _keyMatrix[ka.Key];
                                CMDAlloyEliteSetKeyMacro mc1 = new CMDAlloyEliteSetKeyMacro();
                                mc1.ProfileID = presetId;
                                mc1.PlayTimes = 1;
                                mc1.Macro = new Macro();
                                mc1.MacroNumber = preset.Keyboard.Macros.Count;
                                mc1.KeyNumber = m1.Y * 10 + m1.X;
                                mc1.Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 260, Key = KeyCode.LWin, Time = 50 });
                                mc1.Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 256, Key = KeyCode.X, Time = 50 });
                                mc1.Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 257, Key = KeyCode.X, Time = 50 });
                                mc1.Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = 261, Key = KeyCode.LWin, Time = 50 });

                                // Fills KeyData for these items the same way as for preset macros,
                                // from the unedited default table. m1 is reused for each item only
                                // after KeyNumber has already been taken from the assigned key.
                                foreach (var mi in mc1.Macro.Items)
                                {
                                    if (mi.Type == MacroType.Keyboard)
                                    {
                                        m1 = _keyMatrix[mi.Key];
                                        mi.KeyData = data[m1.Y * 10 + m1.X];
                                    }
                                }
                                release.Commands.Add(mc1);
                                break;
                            case WindowsShortcutType.ShowDesktop:
                                newdata[index] = 0xC2;
                                break;
                            case WindowsShortcutType.CycleApps:
                                newdata[index] = 0xC3;
                                break;
                            case WindowsShortcutType.SwitchApps:
                                newdata[index] = 0xC4;
                                break;
                            case WindowsShortcutType.CloseApps:
                                newdata[index] = 0xC5;
                                break;
                            case WindowsShortcutType.Cut:
                                newdata[index] = 0xC6;
                                break;
                            case WindowsShortcutType.Copy:
                                newdata[index] = 0xC7;
                                break;
                            case WindowsShortcutType.Paste:
                                newdata[index] = 0xC8;
                                break;
                        }
                        break;

                    // Open and Disabled both write 0.
                    case AssignmentType.Open:
                        newdata[index] = 0x00;
                        break;

                    case AssignmentType.Disabled:
                        newdata[index] = 0x00;
                        break;
                }
            }
            // Copies the edits back into data, so from here data, sent as Normal, and newdata,
            // sent as GameMode, hold the same bytes. Only the masking below makes them differ. The
            // copy must come before the masking, or the cleared Windows keys would reach the
            // Normal table too.
            Array.Copy(newdata, data, data.Length);
            
            // Both Windows keys get 0 in the GameMode table only, after all assignments, so an
            // assignment on LWin or RWin survives in Normal but not in GameMode. In both layouts
            // LWin at (5, 1) clears index 15 and RWin at (5, 8) clears index 85.
            if (preset != null)
            {
                //mask LW and RW
                key = keyMatrix[KeyCode.LWin];
                index = key.X + key.Y * 10;
                newdata[index] = 0x00;
                key = keyMatrix[KeyCode.RWin];
                index = key.X + key.Y * 10;
                newdata[index] = 0x00;
            }
            
            // The key-table command is appended after every macro command and carries both tables
            // for presetId.
            var cmd1 = new CMDAlloyEliteSetKeyMatrix();
            cmd1.ProfileID = presetId;
            cmd1.Normal = data;
            cmd1.GameMode = newdata;
            release.Commands.Add(cmd1);
            // The collection is queued here only when this call created it; a supplied collection
            // is left for the caller to queue.
            if (cmds == null)
            {
                AddCommand(release);
            }
        }

        /// <summary>
        /// Re-sends the settings of the current preset. It clears pending lighting commands, queues
        /// the profile info for CurrentPresetID to be filled by InitProfile, then queues the key
        /// tables. After the base call it returns without queuing anything when there is no preset
        /// or in upgrade mode.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();

            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null)
            {
                return;
            }

            if (UpgradeMode)
            {
                return;
            }

            ClearLightingCommands();

            // The command receives InitProfile as its fill-in method instead of a filled record.
            var cmd1 = new CMDAlloyEliteSetProfileInfo(InitProfile);
            cmd1.ProfileID = CurrentPresetID;
            AddCommand(cmd1);

            // The assignments come from the base preset when UseBaseKeyAssignments is set. The
            // override of ApplyKeyAssignments then targets CurrentPresetID.
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }
            ApplyKeyAssignments(preset.Keyboard.Assignments);
        }

        /// <summary>
        /// GameMode is copied from the preset before the base handles it. ApplyBasicSettings then
        /// re-sends the profile info and key tables for the newly applied preset.
        /// </summary>
        public override void ApplyPreset(Preset preset)
        {
            GameMode = preset.Keyboard.GameMode;
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }

        /// <summary>
        /// Rebuilds the shared Keys list in place for the 104-key layout. It clears the list and
        /// adds one KeyMap per drawn key, including four multimedia keys and eighteen top LEDs.
        /// SetLightings, FillRGB and OnKeyReceived all walk this list, and OnKeyReceived takes the
        /// first KeyMap with a matching KeyCode.
        /// </summary>
        void Setup104Keyboard(List<KeyMap> keys)
        {
            keys.Clear();

            // The multimedia keys have no LED-table position, so they are lit through
            // _specialColors.
            keys.Add(new KeyMap(KeyCode.MM_PrevTrack, 524, 13, 29, 23, 0, 15));
            keys.Add(new KeyMap(KeyCode.MM_PlayOrPause, 555, 13, 29, 23, 0, 16));
            keys.Add(new KeyMap(KeyCode.MM_NextTrack, 587, 13, 29, 23, 0, 17));
            keys.Add(new KeyMap(KeyCode.MM_Mute, 618, 13, 29, 23, 0, 18));

            // TopLed1 to TopLed18 also have no LED position and receive their colors through the
            // special plane.
            keys.Add(new KeyMap(KeyCode.TopLed1, 2, 44, 40, 7, 1, 0));
            keys.Add(new KeyMap(KeyCode.TopLed2, 42, 44, 40, 7, 1, 1));
            keys.Add(new KeyMap(KeyCode.TopLed3, 82, 44, 40, 7, 1, 2));
            keys.Add(new KeyMap(KeyCode.TopLed4, 123, 44, 40, 7, 1, 3));
            keys.Add(new KeyMap(KeyCode.TopLed5, 163, 44, 40, 7, 1, 4));
            keys.Add(new KeyMap(KeyCode.TopLed6, 204, 44, 40, 7, 1, 5));
            keys.Add(new KeyMap(KeyCode.TopLed7, 244, 44, 40, 7, 1, 6));
            keys.Add(new KeyMap(KeyCode.TopLed8, 284, 44, 40, 7, 1, 7));
            keys.Add(new KeyMap(KeyCode.TopLed9, 325, 44, 40, 7, 1, 8));
            keys.Add(new KeyMap(KeyCode.TopLed10, 365, 44, 40, 7, 1, 9));
            keys.Add(new KeyMap(KeyCode.TopLed11, 405, 44, 40, 7, 1, 10));
            keys.Add(new KeyMap(KeyCode.TopLed12, 446, 44, 40, 7, 1, 11));
            keys.Add(new KeyMap(KeyCode.TopLed13, 486, 44, 40, 7, 1, 12));
            keys.Add(new KeyMap(KeyCode.TopLed14, 527, 44, 40, 7, 1, 13));
            keys.Add(new KeyMap(KeyCode.TopLed15, 567, 44, 40, 7, 1, 14));
            keys.Add(new KeyMap(KeyCode.TopLed16, 607, 44, 40, 7, 1, 15));
            keys.Add(new KeyMap(KeyCode.TopLed17, 648, 44, 40, 7, 1, 16));
            keys.Add(new KeyMap(KeyCode.TopLed18, 688, 44, 40, 7, 1, 17));

            keys.Add(new KeyMap(KeyCode.Escape, 17, 65, 21, 25, 2, 0));
            keys.Add(new KeyMap(KeyCode.F1, 79, 65, 22, 25, 2, 2));
            keys.Add(new KeyMap(KeyCode.F2, 110, 65, 22, 25, 2, 3));
            keys.Add(new KeyMap(KeyCode.F3, 141, 65, 22, 25, 2, 4));
            keys.Add(new KeyMap(KeyCode.F4, 173, 65, 22, 25, 2, 5));

            keys.Add(new KeyMap(KeyCode.F5, 220, 65, 22, 25, 2, 6));
            keys.Add(new KeyMap(KeyCode.F6, 251, 65, 22, 25, 2, 7));
            keys.Add(new KeyMap(KeyCode.F7, 283, 65, 22, 25, 2, 8));
            keys.Add(new KeyMap(KeyCode.F8, 314, 65, 22, 25, 2, 9));

            keys.Add(new KeyMap(KeyCode.F9, 361, 65, 22, 25, 2, 10));
            keys.Add(new KeyMap(KeyCode.F10, 392, 65, 22, 25, 2, 11));
            keys.Add(new KeyMap(KeyCode.F11, 424, 65, 22, 25, 2, 12));
            keys.Add(new KeyMap(KeyCode.F12, 455, 65, 22, 25, 2, 13));

            keys.Add(new KeyMap(KeyCode.Print, 495, 65, 21, 25, 2, 14));
            keys.Add(new KeyMap(KeyCode.Scroll, 526, 65, 21, 25, 2, 15));
            keys.Add(new KeyMap(KeyCode.Pause, 557, 65, 21, 25, 2, 16));

            keys.Add(new KeyMap(KeyCode.Tilde, 17, 107, 21, 25, 3, 0));
            keys.Add(new KeyMap(KeyCode.Digit_1, 48, 107, 21, 25, 3, 1));
            keys.Add(new KeyMap(KeyCode.Digit_2, 79, 107, 21, 25, 3, 2));
            keys.Add(new KeyMap(KeyCode.Digit_3, 110, 107, 22, 25, 3, 3));
            keys.Add(new KeyMap(KeyCode.Digit_4, 141, 107, 22, 25, 3, 4));
            keys.Add(new KeyMap(KeyCode.Digit_5, 172, 107, 22, 25, 3, 5));
            keys.Add(new KeyMap(KeyCode.Digit_6, 203, 107, 22, 25, 3, 6));
            keys.Add(new KeyMap(KeyCode.Digit_7, 235, 107, 22, 25, 3, 7));
            keys.Add(new KeyMap(KeyCode.Digit_8, 267, 107, 22, 25, 3, 8));
            keys.Add(new KeyMap(KeyCode.Digit_9, 298, 107, 22, 25, 3, 9));
            keys.Add(new KeyMap(KeyCode.Digit_0, 329, 107, 22, 25, 3, 10));
            keys.Add(new KeyMap(KeyCode.Minus, 361, 107, 22, 25, 3, 11));
            keys.Add(new KeyMap(KeyCode.Plus, 392, 107, 22, 25, 3, 12));
            keys.Add(new KeyMap(KeyCode.Backspace, 424, 107, 52, 25, 3, 13));

            keys.Add(new KeyMap(KeyCode.Insert, 495, 107, 21, 25, 3, 14));
            keys.Add(new KeyMap(KeyCode.Home, 526, 107, 21, 25, 3, 15));
            keys.Add(new KeyMap(KeyCode.PageUp, 557, 107, 21, 25, 3, 16));

            keys.Add(new KeyMap(KeyCode.NumLock, 598, 107, 21, 25, 3, 17));
            keys.Add(new KeyMap(KeyCode.Pad_Divide, 629, 107, 21, 25, 3, 18));
            keys.Add(new KeyMap(KeyCode.Pad_Multiply, 660, 107, 21, 25, 3, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Minus, 692, 107, 21, 25, 3, 20));

            keys.Add(new KeyMap(KeyCode.Tab, 17, 140, 36, 25, 4, 0));
            keys.Add(new KeyMap(KeyCode.Q, 63, 140, 22, 25, 4, 1));
            keys.Add(new KeyMap(KeyCode.W, 94, 140, 22, 25, 4, 2));
            keys.Add(new KeyMap(KeyCode.E, 126, 140, 22, 25, 4, 3));
            keys.Add(new KeyMap(KeyCode.R, 157, 140, 22, 25, 4, 4));
            keys.Add(new KeyMap(KeyCode.T, 188, 140, 22, 25, 4, 5));
            keys.Add(new KeyMap(KeyCode.Y, 219, 140, 22, 25, 4, 6));
            keys.Add(new KeyMap(KeyCode.U, 251, 140, 22, 25, 4, 7));
            keys.Add(new KeyMap(KeyCode.I, 283, 140, 22, 25, 4, 8));
            keys.Add(new KeyMap(KeyCode.O, 314, 140, 22, 25, 4, 9));
            keys.Add(new KeyMap(KeyCode.P, 345, 140, 22, 25, 4, 10));
            keys.Add(new KeyMap(KeyCode.BracketOpen, 377, 140, 21, 25, 4, 11));
            keys.Add(new KeyMap(KeyCode.BracketClose, 408, 140, 21, 25, 4, 12));
            keys.Add(new KeyMap(KeyCode.Backslash, 440, 140, 36, 25, 4, 13));

            keys.Add(new KeyMap(KeyCode.Delete, 495, 140, 21, 25, 4, 14));
            keys.Add(new KeyMap(KeyCode.End, 526, 140, 21, 25, 4, 15));
            keys.Add(new KeyMap(KeyCode.PageDown, 557, 140, 21, 25, 4, 16));

            keys.Add(new KeyMap(KeyCode.Pad_7, 598, 140, 21, 25, 4, 17));
            keys.Add(new KeyMap(KeyCode.Pad_8, 629, 140, 21, 25, 4, 18));
            keys.Add(new KeyMap(KeyCode.Pad_9, 660, 140, 21, 25, 4, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Plus, 692, 140, 21, 59, 4, 20));

            keys.Add(new KeyMap(KeyCode.Caps, 17, 174, 44, 25, 5, 0));
            keys.Add(new KeyMap(KeyCode.A, 71, 174, 21, 25, 5, 1));
            keys.Add(new KeyMap(KeyCode.S, 102, 174, 21, 25, 5, 2));
            keys.Add(new KeyMap(KeyCode.D, 134, 174, 21, 25, 5, 3));
            keys.Add(new KeyMap(KeyCode.F, 165, 174, 21, 25, 5, 4));
            keys.Add(new KeyMap(KeyCode.G, 197, 174, 21, 25, 5, 5));
            keys.Add(new KeyMap(KeyCode.H, 228, 174, 21, 25, 5, 6));
            keys.Add(new KeyMap(KeyCode.J, 259, 174, 21, 25, 5, 7));
            keys.Add(new KeyMap(KeyCode.K, 291, 174, 21, 25, 5, 8));
            keys.Add(new KeyMap(KeyCode.L, 322, 174, 21, 25, 5, 9));
            keys.Add(new KeyMap(KeyCode.Semicolon, 353, 174, 21, 25, 5, 10));
            keys.Add(new KeyMap(KeyCode.SingleQuote, 385, 174, 21, 25, 5, 11));
            keys.Add(new KeyMap(KeyCode.Enter, 416, 174, 60, 25, 5, 12));

            keys.Add(new KeyMap(KeyCode.Pad_4, 598, 174, 21, 25, 5, 17));
            keys.Add(new KeyMap(KeyCode.Pad_5, 629, 174, 21, 25, 5, 18));
            keys.Add(new KeyMap(KeyCode.Pad_6, 660, 174, 21, 25, 5, 19));

            // The 105-key list gives LShift 29 instead of 59 as its fourth argument and adds K45
            // starting at 56.
            keys.Add(new KeyMap(KeyCode.LShift, 17, 207, 59, 25, 6, 0));
            keys.Add(new KeyMap(KeyCode.Z, 87, 207, 21, 25, 6, 2));
            keys.Add(new KeyMap(KeyCode.X, 118, 207, 21, 25, 6, 3));
            keys.Add(new KeyMap(KeyCode.C, 149, 207, 22, 25, 6, 4));
            keys.Add(new KeyMap(KeyCode.V, 181, 207, 21, 25, 6, 5));
            keys.Add(new KeyMap(KeyCode.B, 212, 207, 21, 25, 6, 6));
            keys.Add(new KeyMap(KeyCode.N, 244, 207, 21, 25, 6, 7));
            keys.Add(new KeyMap(KeyCode.M, 275, 207, 21, 25, 6, 8));
            keys.Add(new KeyMap(KeyCode.Comma, 306, 207, 22, 25, 6, 9));
            keys.Add(new KeyMap(KeyCode.Dot, 337, 207, 22, 25, 6, 10));
            keys.Add(new KeyMap(KeyCode.Slash, 368, 207, 22, 25, 6, 11));
            keys.Add(new KeyMap(KeyCode.RShift, 401, 207, 75, 25, 6, 13));

            keys.Add(new KeyMap(KeyCode.Up, 526, 207, 22, 25, 6, 15));

            keys.Add(new KeyMap(KeyCode.Pad_1, 598, 207, 21, 25, 6, 17));
            keys.Add(new KeyMap(KeyCode.Pad_2, 629, 207, 21, 25, 6, 18));
            keys.Add(new KeyMap(KeyCode.Pad_3, 660, 207, 21, 25, 6, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Enter, 692, 207, 21, 58, 6, 20));

            keys.Add(new KeyMap(KeyCode.LCtrl, 17, 241, 29, 25, 7, 0));
            keys.Add(new KeyMap(KeyCode.LWin, 56, 241, 29, 25, 7, 1));
            keys.Add(new KeyMap(KeyCode.LAlt, 95, 241, 29, 25, 7, 2));
            keys.Add(new KeyMap(KeyCode.Space, 134, 241, 185, 25, 7, 6));
            keys.Add(new KeyMap(KeyCode.RAlt, 330, 241, 29, 25, 7, 10));
            keys.Add(new KeyMap(KeyCode.RWin, 369, 241, 29, 25, 7, 11));
            keys.Add(new KeyMap(KeyCode.App, 408, 241, 29, 25, 7, 12));
            keys.Add(new KeyMap(KeyCode.RCtrl, 447, 241, 29, 25, 7, 13));

            keys.Add(new KeyMap(KeyCode.Left, 495, 241, 21, 25, 7, 14));
            keys.Add(new KeyMap(KeyCode.Down, 526, 241, 21, 25, 7, 15));
            keys.Add(new KeyMap(KeyCode.Right, 557, 241, 21, 25, 7, 16));

            keys.Add(new KeyMap(KeyCode.Pad_0, 598, 241, 52, 25, 7, 17));
            keys.Add(new KeyMap(KeyCode.Pad_Dot, 660, 241, 21, 25, 7, 19));
        }

        /// <summary>
        /// Same as Setup104Keyboard except around Enter, Backslash and LShift. Enter takes the
        /// Tab-row entry that Backslash has in the 104-key list. Backslash takes Enter's former
        /// Caps-row entry, with 21 instead of 60 as its width argument. K45 is added beside a
        /// narrower LShift.
        /// </summary>
        void Setup105Keyboard(List<KeyMap> keys)
        {
            keys.Clear();

            keys.Add(new KeyMap(KeyCode.MM_PrevTrack, 524, 13, 29, 23, 0, 15));
            keys.Add(new KeyMap(KeyCode.MM_PlayOrPause, 555, 13, 29, 23, 0, 16));
            keys.Add(new KeyMap(KeyCode.MM_NextTrack, 587, 13, 29, 23, 0, 17));
            keys.Add(new KeyMap(KeyCode.MM_Mute, 618, 13, 29, 23, 0, 18));

            keys.Add(new KeyMap(KeyCode.TopLed1, 2, 44, 40, 7, 1, 0));
            keys.Add(new KeyMap(KeyCode.TopLed2, 42, 44, 40, 7, 1, 1));
            keys.Add(new KeyMap(KeyCode.TopLed3, 82, 44, 40, 7, 1, 2));
            keys.Add(new KeyMap(KeyCode.TopLed4, 123, 44, 40, 7, 1, 3));
            keys.Add(new KeyMap(KeyCode.TopLed5, 163, 44, 40, 7, 1, 4));
            keys.Add(new KeyMap(KeyCode.TopLed6, 204, 44, 40, 7, 1, 5));
            keys.Add(new KeyMap(KeyCode.TopLed7, 244, 44, 40, 7, 1, 6));
            keys.Add(new KeyMap(KeyCode.TopLed8, 284, 44, 40, 7, 1, 7));
            keys.Add(new KeyMap(KeyCode.TopLed9, 325, 44, 40, 7, 1, 8));
            keys.Add(new KeyMap(KeyCode.TopLed10, 365, 44, 40, 7, 1, 9));
            keys.Add(new KeyMap(KeyCode.TopLed11, 405, 44, 40, 7, 1, 10));
            keys.Add(new KeyMap(KeyCode.TopLed12, 446, 44, 40, 7, 1, 11));
            keys.Add(new KeyMap(KeyCode.TopLed13, 486, 44, 40, 7, 1, 12));
            keys.Add(new KeyMap(KeyCode.TopLed14, 527, 44, 40, 7, 1, 13));
            keys.Add(new KeyMap(KeyCode.TopLed15, 567, 44, 40, 7, 1, 14));
            keys.Add(new KeyMap(KeyCode.TopLed16, 607, 44, 40, 7, 1, 15));
            keys.Add(new KeyMap(KeyCode.TopLed17, 648, 44, 40, 7, 1, 16));
            keys.Add(new KeyMap(KeyCode.TopLed18, 688, 44, 40, 7, 1, 17));

            keys.Add(new KeyMap(KeyCode.Escape, 17, 65, 21, 25, 2, 0));
            keys.Add(new KeyMap(KeyCode.F1, 79, 65, 22, 25, 2, 2));
            keys.Add(new KeyMap(KeyCode.F2, 110, 65, 22, 25, 2, 3));
            keys.Add(new KeyMap(KeyCode.F3, 141, 65, 22, 25, 2, 4));
            keys.Add(new KeyMap(KeyCode.F4, 173, 65, 22, 25, 2, 5));

            keys.Add(new KeyMap(KeyCode.F5, 220, 65, 22, 25, 2, 6));
            keys.Add(new KeyMap(KeyCode.F6, 251, 65, 22, 25, 2, 7));
            keys.Add(new KeyMap(KeyCode.F7, 283, 65, 22, 25, 2, 8));
            keys.Add(new KeyMap(KeyCode.F8, 314, 65, 22, 25, 2, 9));

            keys.Add(new KeyMap(KeyCode.F9, 361, 65, 22, 25, 2, 10));
            keys.Add(new KeyMap(KeyCode.F10, 392, 65, 22, 25, 2, 11));
            keys.Add(new KeyMap(KeyCode.F11, 424, 65, 22, 25, 2, 12));
            keys.Add(new KeyMap(KeyCode.F12, 455, 65, 22, 25, 2, 13));

            keys.Add(new KeyMap(KeyCode.Print, 495, 65, 21, 25, 2, 14));
            keys.Add(new KeyMap(KeyCode.Scroll, 526, 65, 21, 25, 2, 15));
            keys.Add(new KeyMap(KeyCode.Pause, 557, 65, 21, 25, 2, 16));

            keys.Add(new KeyMap(KeyCode.Tilde, 17, 107, 21, 25, 3, 0));
            keys.Add(new KeyMap(KeyCode.Digit_1, 48, 107, 21, 25, 3, 1));
            keys.Add(new KeyMap(KeyCode.Digit_2, 79, 107, 21, 25, 3, 2));
            keys.Add(new KeyMap(KeyCode.Digit_3, 110, 107, 22, 25, 3, 3));
            keys.Add(new KeyMap(KeyCode.Digit_4, 141, 107, 22, 25, 3, 4));
            keys.Add(new KeyMap(KeyCode.Digit_5, 172, 107, 22, 25, 3, 5));
            keys.Add(new KeyMap(KeyCode.Digit_6, 203, 107, 22, 25, 3, 6));
            keys.Add(new KeyMap(KeyCode.Digit_7, 235, 107, 22, 25, 3, 7));
            keys.Add(new KeyMap(KeyCode.Digit_8, 267, 107, 22, 25, 3, 8));
            keys.Add(new KeyMap(KeyCode.Digit_9, 298, 107, 22, 25, 3, 9));
            keys.Add(new KeyMap(KeyCode.Digit_0, 329, 107, 22, 25, 3, 10));
            keys.Add(new KeyMap(KeyCode.Minus, 361, 107, 22, 25, 3, 11));
            keys.Add(new KeyMap(KeyCode.Plus, 392, 107, 22, 25, 3, 12));
            keys.Add(new KeyMap(KeyCode.Backspace, 424, 107, 52, 25, 3, 13));

            keys.Add(new KeyMap(KeyCode.Insert, 495, 107, 21, 25, 3, 14));
            keys.Add(new KeyMap(KeyCode.Home, 526, 107, 21, 25, 3, 15));
            keys.Add(new KeyMap(KeyCode.PageUp, 557, 107, 21, 25, 3, 16));

            keys.Add(new KeyMap(KeyCode.NumLock, 598, 107, 21, 25, 3, 17));
            keys.Add(new KeyMap(KeyCode.Pad_Divide, 629, 107, 21, 25, 3, 18));
            keys.Add(new KeyMap(KeyCode.Pad_Multiply, 660, 107, 21, 25, 3, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Minus, 692, 107, 21, 25, 3, 20));

            keys.Add(new KeyMap(KeyCode.Tab, 17, 140, 36, 25, 4, 0));
            keys.Add(new KeyMap(KeyCode.Q, 63, 140, 22, 25, 4, 1));
            keys.Add(new KeyMap(KeyCode.W, 94, 140, 22, 25, 4, 2));
            keys.Add(new KeyMap(KeyCode.E, 126, 140, 22, 25, 4, 3));
            keys.Add(new KeyMap(KeyCode.R, 157, 140, 22, 25, 4, 4));
            keys.Add(new KeyMap(KeyCode.T, 188, 140, 22, 25, 4, 5));
            keys.Add(new KeyMap(KeyCode.Y, 219, 140, 22, 25, 4, 6));
            keys.Add(new KeyMap(KeyCode.U, 251, 140, 22, 25, 4, 7));
            keys.Add(new KeyMap(KeyCode.I, 283, 140, 22, 25, 4, 8));
            keys.Add(new KeyMap(KeyCode.O, 314, 140, 22, 25, 4, 9));
            keys.Add(new KeyMap(KeyCode.P, 345, 140, 22, 25, 4, 10));
            keys.Add(new KeyMap(KeyCode.BracketOpen, 377, 140, 21, 25, 4, 11));
            keys.Add(new KeyMap(KeyCode.BracketClose, 408, 140, 21, 25, 4, 12));
            keys.Add(new KeyMap(KeyCode.Enter, 440, 140, 36, 25, 4, 13));

            keys.Add(new KeyMap(KeyCode.Delete, 495, 140, 21, 25, 4, 14));
            keys.Add(new KeyMap(KeyCode.End, 526, 140, 21, 25, 4, 15));
            keys.Add(new KeyMap(KeyCode.PageDown, 557, 140, 21, 25, 4, 16));

            keys.Add(new KeyMap(KeyCode.Pad_7, 598, 140, 21, 25, 4, 17));
            keys.Add(new KeyMap(KeyCode.Pad_8, 629, 140, 21, 25, 4, 18));
            keys.Add(new KeyMap(KeyCode.Pad_9, 660, 140, 21, 25, 4, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Plus, 692, 140, 21, 59, 4, 20));

            keys.Add(new KeyMap(KeyCode.Caps, 17, 174, 44, 25, 5, 0));
            keys.Add(new KeyMap(KeyCode.A, 71, 174, 21, 25, 5, 1));
            keys.Add(new KeyMap(KeyCode.S, 102, 174, 21, 25, 5, 2));
            keys.Add(new KeyMap(KeyCode.D, 134, 174, 21, 25, 5, 3));
            keys.Add(new KeyMap(KeyCode.F, 165, 174, 21, 25, 5, 4));
            keys.Add(new KeyMap(KeyCode.G, 197, 174, 21, 25, 5, 5));
            keys.Add(new KeyMap(KeyCode.H, 228, 174, 21, 25, 5, 6));
            keys.Add(new KeyMap(KeyCode.J, 259, 174, 21, 25, 5, 7));
            keys.Add(new KeyMap(KeyCode.K, 291, 174, 21, 25, 5, 8));
            keys.Add(new KeyMap(KeyCode.L, 322, 174, 21, 25, 5, 9));
            keys.Add(new KeyMap(KeyCode.Semicolon, 353, 174, 21, 25, 5, 10));
            keys.Add(new KeyMap(KeyCode.SingleQuote, 385, 174, 21, 25, 5, 11));
            keys.Add(new KeyMap(KeyCode.Backslash, 416, 174, 21, 25, 5, 12));

            keys.Add(new KeyMap(KeyCode.Pad_4, 598, 174, 21, 25, 5, 17));
            keys.Add(new KeyMap(KeyCode.Pad_5, 629, 174, 21, 25, 5, 18));
            keys.Add(new KeyMap(KeyCode.Pad_6, 660, 174, 21, 25, 5, 19));

            // K45 exists only in the 105-key tables, so it is added only in this list.
            keys.Add(new KeyMap(KeyCode.LShift, 17, 207, 29, 25, 6, 0));
            keys.Add(new KeyMap(KeyCode.K45, 56, 207, 21, 25, 6, 1));
            keys.Add(new KeyMap(KeyCode.Z, 87, 207, 21, 25, 6, 2));
            keys.Add(new KeyMap(KeyCode.X, 118, 207, 21, 25, 6, 3));
            keys.Add(new KeyMap(KeyCode.C, 149, 207, 22, 25, 6, 4));
            keys.Add(new KeyMap(KeyCode.V, 181, 207, 21, 25, 6, 5));
            keys.Add(new KeyMap(KeyCode.B, 212, 207, 21, 25, 6, 6));
            keys.Add(new KeyMap(KeyCode.N, 244, 207, 21, 25, 6, 7));
            keys.Add(new KeyMap(KeyCode.M, 275, 207, 21, 25, 6, 8));
            keys.Add(new KeyMap(KeyCode.Comma, 306, 207, 22, 25, 6, 9));
            keys.Add(new KeyMap(KeyCode.Dot, 337, 207, 22, 25, 6, 10));
            keys.Add(new KeyMap(KeyCode.Slash, 368, 207, 22, 25, 6, 11));
            keys.Add(new KeyMap(KeyCode.RShift, 401, 207, 75, 25, 6, 13));

            keys.Add(new KeyMap(KeyCode.Up, 526, 207, 22, 25, 6, 15));

            keys.Add(new KeyMap(KeyCode.Pad_1, 598, 207, 21, 25, 6, 17));
            keys.Add(new KeyMap(KeyCode.Pad_2, 629, 207, 21, 25, 6, 18));
            keys.Add(new KeyMap(KeyCode.Pad_3, 660, 207, 21, 25, 6, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Enter, 692, 207, 21, 58, 6, 20));

            keys.Add(new KeyMap(KeyCode.LCtrl, 17, 241, 29, 25, 7, 0));
            keys.Add(new KeyMap(KeyCode.LWin, 56, 241, 29, 25, 7, 1));
            keys.Add(new KeyMap(KeyCode.LAlt, 95, 241, 29, 25, 7, 2));
            keys.Add(new KeyMap(KeyCode.Space, 134, 241, 185, 25, 7, 6));
            keys.Add(new KeyMap(KeyCode.RAlt, 330, 241, 29, 25, 7, 10));
            keys.Add(new KeyMap(KeyCode.RWin, 369, 241, 29, 25, 7, 11));
            keys.Add(new KeyMap(KeyCode.App, 408, 241, 29, 25, 7, 12));
            keys.Add(new KeyMap(KeyCode.RCtrl, 447, 241, 29, 25, 7, 13));

            keys.Add(new KeyMap(KeyCode.Left, 495, 241, 21, 25, 7, 14));
            keys.Add(new KeyMap(KeyCode.Down, 526, 241, 21, 25, 7, 15));
            keys.Add(new KeyMap(KeyCode.Right, 557, 241, 21, 25, 7, 16));

            keys.Add(new KeyMap(KeyCode.Pad_0, 598, 241, 52, 25, 7, 17));
            keys.Add(new KeyMap(KeyCode.Pad_Dot, 660, 241, 21, 25, 7, 19));
        }

        /// <summary>
        /// Sends the current color of every KeyMap as one full-frame update. Red, green and blue
        /// planes are addressed by LED position, and a special plane covers the keys listed in
        /// _specialColors. Keys found in neither table, and grid bytes that no key uses, stay 0, so
        /// each call rewrites the whole keyboard rather than patching it.
        /// </summary>
        public override void SetLightings(IList<KeyMap> keys)
        {
            // Each plane has 144 bytes, the 8 by 18 LED grid. The special plane has the same size
            // and holds the offsets from _specialColors, the largest of which is 139.
            byte[] r = new byte[144];
            byte[] g = new byte[144];
            byte[] b = new byte[144];
            byte[] sc = new byte[144];

            int index = 0;

            SpecialKeyColor skc;
            var kmatrix = _leds;
            // Upgrade mode returns before any lock or command, so no lighting is queued during a
            // firmware update.
            if (UpgradeMode)
            {
                return;
            }
            // The list is locked during the walk, the same lock that FillRGB and SetAllLEDOff take
            // on Keys.
            lock (keys)
            {
                foreach (KeyMap key in keys)
                {
                    KeyMatrix km = null;
                    if (kmatrix.ContainsKey(key.Key))
                    {
                        km = kmatrix[key.Key];
                    }
                    // A key with an LED position writes its color at Y * 8 + X: Up at (7, 16)
                    // lands on 16 * 8 + 7 = 135. The LED table is used even though the key also
                    // has a matrix cell, because the two grids are numbered differently.
                    if (km != null)
                    {
                        index = km.Y;
                        index *= 8;
                        index += km.X;
                        r[index] = key.Color.R;
                        g[index] = key.Color.G;
                        b[index] = key.Color.B;
                    }
                    else
                    {
                        // Keys without an LED position are searched linearly in _specialColors.
                        // For TopLed1, whose offsets are 0, 33 and 49, red goes to sc[0], green to
                        // sc[33] and blue to sc[49].
                        skc = _specialColors.FirstOrDefault(o => o.Code == key.Key);
                        if (skc != null)
                        {
                            sc[skc.R] = key.Color.R;
                            sc[skc.G] = key.Color.G;
                            sc[skc.B] = key.Color.B;
                        }
                    }
                }
            }

            // A single APLED command carries all four planes.
            var cmd2 = new CMDAlloyEliteSetAPLED();
            cmd2.ColorR = r;
            cmd2.ColorG = g;
            cmd2.ColorB = b;
            cmd2.ColorSpecial = sc;
            AddCommand(cmd2);
        }

        /// <summary>
        /// After the base call, it clears pending lighting commands and queues one current-profile
        /// command. EP3Enabled is true and Intensity comes from
        /// Settings.Instance.KeyboardBrightness rather than from the brightness argument. ProfileID
        /// keeps the command's default.
        /// </summary>
        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);

            ClearLightingCommands();
            var llevel = (byte)Settings.Instance.KeyboardBrightness;

            CMDAlloyEliteSetCurrentProfile cmdb = new CMDAlloyEliteSetCurrentProfile();
            cmdb.EP3Enabled = true;
            cmdb.Intensity = llevel;
            AddCommand(cmdb);
        }

        /// <summary>
        /// Fills one frame's four planes, passed in as rgb[0] to rgb[3], from a list of lighting
        /// items. It uses the same LED and special-plane addressing as SetLightings but takes each
        /// color from the item whose X and Y equal the key's Column and Row. A key with no such
        /// item leaves its bytes at 0. Finding the item scans the whole frame once per key.
        /// </summary>
        void FillRGB(List<LightingItem> frames, byte[][] rgb)
        {
            var keyMatrix = _leds;
            lock (Keys)
            {
                int id;
                SpecialKeyColor sC;
                foreach (KeyMap key in Keys)
                {
                    KeyMatrix km = null;
                    if (keyMatrix.ContainsKey(key.Key))
                    {
                        km = keyMatrix[key.Key];
                    }
                    // Column is matched against X and Row against Y. If a frame has two items for
                    // one cell, the first one wins.
                    LightingItem lItem = frames.FirstOrDefault(o => o.X == key.Column && o.Y == key.Row);
                    if (km != null)
                    {
                        id = km.Y;
                        id *= 8;
                        id += km.X;
                        if (lItem != null)
                        {
                            rgb[0][id] = lItem.Color.R;
                            rgb[1][id] = lItem.Color.G;
                            rgb[2][id] = lItem.Color.B;
                        }
                    }
                    else
                    {
                        // A special-plane key needs both an entry in _specialColors and a matching
                        // frame item before anything is written.
                        sC = _specialColors.FirstOrDefault(o => o.Code == key.Key);
                        if (sC != null && lItem != null)
                        {
                            rgb[3][sC.R] = lItem.Color.R;
                            rgb[3][sC.G] = lItem.Color.G;
                            rgb[3][sC.B] = lItem.Color.B;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as InitProfile, then sets LEDMode to 10 in the profile being synced.
        /// </summary>
        void InitSyncProfile(ProfileAlloyElite profile)
        {
            InitProfile(profile);
            profile.LEDMode = 10;
        }

        /// <summary>
        /// Stores lighting and key tables into device profile presetId as one ordered batch. The
        /// batch switches to presetId, writes profile info, writes all LEDs, writes key tables and
        /// macros, then switches back to CurrentPresetID at the stored brightness. OnPresetSynced
        /// is the handler of the batch, and OnUpdateSyncProgress is the handler of the profile-info
        /// command.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);
            // FillRGB gives every frame four 144-byte planes; the SetAllLED command below carries
            // the planes of frames[0].
            var rgb = new byte[frames.Count][][];
            for (int i = 0; i < frames.Count; i++)
            {
                rgb[i] = new byte[4][];
                rgb[i][0] = new byte[144];
                rgb[i][1] = new byte[144];
                rgb[i][2] = new byte[144];
                rgb[i][3] = new byte[144];
                FillRGB(frames[i], rgb[i]);
            }

            // GetSafePreset is read here for the profile-info settings and read again further down
            // for the assignments.
            Preset preset = GetSafePreset();
            HXCommandCollection<CMDAlloyEliteBase> cmds = new HXCommandCollection<CMDAlloyEliteBase>();
            CMDAlloyEliteSetCurrentProfile cmd;

            // The first command selects presetId so the writes that follow land in that profile;
            // only ProfileID is set on it.
            cmd = new CMDAlloyEliteSetCurrentProfile();
            cmd.ProfileID = (byte)presetId;
            cmds.AddCommand(cmd);

            // Through InitSyncProfile the stored profile gets LEDMode 10 on top of the usual
            // switches, and the command carries preset.Keyboard as Settings.
            var cmd1 = new CMDAlloyEliteSetProfileInfo(InitSyncProfile);
            cmd1.ProfileID = (byte)presetId;
            cmd1.Settings = preset.Keyboard;
            cmd1.Handler = OnUpdateSyncProgress;
            cmds.AddCommand(cmd1);

            // SetAllLED is added even when there are no frames, so the batch keeps the same order
            // in every case.
            var cmdsac = new CMDAlloyEliteSetAllLED();
            cmdsac.ProfileID = (byte)presetId;
            // Without frames (no visible effect) the planes stay dark.
            if (frames.Count > 0)
            {
                cmdsac.ColorR = rgb[0][0];
                cmdsac.ColorG = rgb[0][1];
                cmdsac.ColorB = rgb[0][2];
                cmdsac.ColorSpecial = rgb[0][3];
            }
            cmds.AddCommand(cmdsac);

            preset = GetSafePreset();
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }
            // Passing cmds makes ApplyKeyAssignments append its macro and key-table commands to
            // this batch rather than queue them separately. They sit between the LED write and the
            // final profile switch. In upgrade mode, or before a layout exists, it appends nothing
            // and the batch goes out without key tables.
            ApplyKeyAssignments(preset.Keyboard.Assignments, (byte)presetId, cmds);

            // The last command returns the keyboard to the profile the app is using, at the stored
            // brightness.
            cmd = new CMDAlloyEliteSetCurrentProfile();
            cmd.ProfileID = CurrentPresetID;
            cmd.Intensity = (byte)Settings.Instance.KeyboardBrightness;
            cmds.AddCommand(cmd);

            // The whole batch is queued with a single AddCommand.
            cmds.Handler = OnPresetSynced;
            AddCommand(cmds);
        }

        /// <summary>
        /// Each rendered frame is sent by re-sending the colors stored in Keys through
        /// SetLightings; the items list is passed only to the base.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            SetLightings(Keys);
        }

        /// <summary>
        /// Handles a key event reported as a key-matrix cell. It finds the KeyCode whose cell is
        /// (x, y), then that key's KeyMap, and raises the KeyCode overload of OnKeyReceived with
        /// the state. For state 1 it also triggers the effect engine at the key's Column and Row.
        /// </summary>
        public async override void OnKeyReceived(int x, int y, int state)
        {
            base.OnKeyReceived(x, y, state);
            var keyMatrix = _keyMatrix;

            if (_keyMatrix == null)
            {
                return;
            }

            // The first cell with matching X and Y decides, and the loop breaks after it whatever
            // follows. An empty cell, such as (4, 1) on 104 keys, does nothing.
            foreach (var km in keyMatrix)
            {
                if (km.Value.X == x)
                {
                    if (km.Value.Y == y)
                    {
                        // A matrix key that neither Setup list adds, such as Game or K131, is
                        // dropped here without raising any event.
                        KeyMap keyObj = Keys.FirstOrDefault(o => o.Key == km.Key);
                        if (keyObj == null)
                        {
                            break;
                        }
                        OnKeyReceived(keyObj.Key, state);

                        // The KeyCode event is raised for every state, but only state 1 reaches
                        // Engine.TriggerKey.
                        if (state != 1)
                        {
                            break;
                        }

                        Engine.TriggerKey(keyObj.Column, keyObj.Row);
                        break;
                    }
                }
            }
        }

        public override void PreStop()
        {
            base.PreStop();

            if (!UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                // Unless the device is updating firmware or SelviTecCenter reports newer built-in
                // firmware, a final current-profile command is added before stopping: profile 3,
                // Intensity 0x64, EP3Enabled false, Delay 100. It goes straight into Commands
                // instead of through AddCommand, and the lock on Commands covers only that one Add
                // statement.
                lock(Commands)
                Commands.Add(new CMDAlloyEliteSetCurrentProfile() { ProfileID = 0x03, Intensity = 0x64, EP3Enabled = false, Delay = 100 });
            }
        }

        /// <summary>
        /// Adds nothing to the base stop behaviour.
        /// </summary>
        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
        }

        /// <summary>
        /// Resets every KeyMap under the lock on Keys, so later SetLightings calls start from the
        /// reset state rather than the old colors. It then queues an APLED command with none of its
        /// planes assigned and a Delay of 20.
        /// </summary>
        public override void SetAllLEDOff()
        {
            lock (Keys)
            {
                foreach (var km in Keys)
                {
                    km.Reset();
                }
            }

            var cmd = new CMDAlloyEliteSetAPLED();
            cmd.Delay = 20;
            AddCommand(cmd);
        }

        /// <summary>
        /// Setup needs both handles, the main device and the notification device. OpenDevice and
        /// OpenNotification call SetupDevice only when this is true.
        /// </summary>
        protected override bool DeviceIsReady
        {
            get { return Device != null && NotificationDevice != null; }
        }

        /// <summary>
        /// A stored NotificationDeviceID alone counts as opened. That lets OpenNotification record
        /// the id before the main device exists, and lets OpenDevice open it later.
        /// </summary>
        public override bool IsOpened
        {
            get { return base.IsOpened || !string.IsNullOrEmpty(NotificationDeviceID); }
        }

        /// <summary>
        /// Dispatches input reports by their leading bytes. Every pattern starts with 0x09, and
        /// each differs from the others in byte 1 or byte 4, so at most one branch acts on a
        /// report. Once the earlier bytes of a longer pattern match, bytes up to index 7 are read,
        /// so such a report shorter than eight bytes throws IndexOutOfRangeException.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // The key report carries y in byte 3, x in byte 4 and the state in byte 5. The call
            // order is (x, y, state), so byte 4 is passed first.
            if (buffer[0] == 0x09 && buffer[1] == 0xF6 && buffer[2] == 0x01)
            {
                //from device
                OnKeyReceived(buffer[4], buffer[3], buffer[5]);
            }

            if (buffer[0] == 0x09 && buffer[1] == 0x00 && buffer[2] == 0x00)
            {
                //echo ack
                EchoAck();
            }

            // Bytes 1 and 2 both 0x04, byte 4 equal to 0x0A and byte 7 equal to 0 mark this
            // report; the new level is taken from byte 5.
            if (buffer[0] == 0x09 && buffer[1] == 0x04 && buffer[2] == 0x04 && buffer[4] == 0x0A && buffer[7] == 0x00)
            {
                //light level changed
                OnLightLevelChanged(buffer[5]);
            }

            if (buffer[0] == 0x09 && buffer[1] == 0x03 && buffer[2] == 0x03 && buffer[3] == 0x09 && buffer[4] == 0x51)
            {
                var playStatus = buffer[7];
            }

            // Same header but with 0x01 in byte 4. Byte 5 equal to 0x01 means on, and any other
            // value means off.
            if (buffer[0] == 0x09 && buffer[1] == 0x04 && buffer[2] == 0x04 && buffer[4] == 0x01 && buffer[7] == 0x00)
            {
                //game mode
                OnGameModeChanged(buffer[5] == 0x01);
            }
        }

        /// <summary>
        /// Opens or records the notification handle. If the main device is already open, the base
        /// opens the handle now; otherwise only the id is stored and OpenDevice opens it later.
        /// Setup starts here only when both handles are ready, outside upgrade mode, and when
        /// SelviTecCenter reports no newer built-in firmware. In the id-only case DeviceIsReady is
        /// false, so setup waits for OpenDevice.
        /// </summary>
        public override void OpenNotification(string deviceId)
        {
            if (Device != null)
            {
                base.OpenNotification(deviceId);
            }
            else
            {
                NotificationDeviceID = deviceId;
            }

            if (IsOpened)
            {
                if (!UpgradeMode)
                {
                    if (!SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                    {
                        if (DeviceIsReady)
                        {
                            SetupDevice();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the main handle and, outside upgrade mode, the notification handle that
        /// OpenNotification recorded earlier. It then starts setup once both are ready and no newer
        /// built-in firmware is reported. For a device version below 3 it enters upgrade mode,
        /// keeps the id in DFUDeviceID, and neither opens the notification handle nor starts setup.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            UpdateID();
            if (!IsOpened || Device == null)
            {
                return;
            }

            // UpgradeMode is recomputed on every open from Device.Version. While it is set,
            // SetLightings, ApplyKeyAssignments and ApplyBasicSettings return early without
            // sending anything.
            UpgradeMode = Device.Version < 3;

            if (UpgradeMode)
            {
                DFUDeviceID = deviceId;
            }

            // The notification id stored earlier is opened here through the base, because
            // OpenNotification could only store it while the main device was absent.
            if (!UpgradeMode)
            {
                if (NotificationDevice == null)
                {
                    if (!string.IsNullOrEmpty(NotificationDeviceID))
                    {
                        base.OpenNotification(NotificationDeviceID);
                    }
                }
            }

            // Same guard as in OpenNotification, so whichever of the two handles opens second is
            // the one that runs SetupDevice.
            if (IsOpened)
            {
                if (!UpgradeMode)
                {
                    if (!SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
                    {
                        if (DeviceIsReady)
                        {
                            SetupDevice();
                        }
                    }
                }
            }
        }
    }
}
