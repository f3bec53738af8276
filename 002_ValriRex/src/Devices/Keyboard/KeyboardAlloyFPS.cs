/*
 * Drives one keyboard model: it chooses a 104- or 105-key layout from the device's profile reply
 * and loads two coordinate tables for that layout. It then turns lighting, key assignments, macros
 * and profile flags into queued device commands. The LED table maps each key to index Y*8 + X in
 * 144-byte red, green and blue arrays, used by SetLightings and FillRGB. The matrix table maps
 * each key to offset X + Y*10 in a 120-entry key table, and it also decodes key reports coming
 * back from the device. SetupDevice is called here only once both the main and notification
 * channels are open and upgrade mode is off, and InitDevice fills _leds, _keyMatrix and Keys
 * before any lighting or assignments are sent. Live settings go to profile 4. A stored preset is
 * written as one batch that ends by switching back to CurrentPresetID, and PreStop moves the
 * keyboard to profile 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Effects.Keyboard;
using ValriRex.Model;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// The second type argument is the same LED command class this type queues in InitDevice,
    /// SetLightings and SetAllLEDOff.
    /// </summary>
    public sealed class KeyboardAlloyFPS : SelviTecKeyboardDevice<HXAlloyFPSCommandBase, CMDAlloyFPSSetAPLED>
    {
        /// <summary>
        /// LED-slot table for the detected layout, null until SetupSimulator or InitDevice assigns
        /// it. FillRGB and SetLightings copy it into a local before looping, so one pass always
        /// uses a single table even if the field is reassigned meanwhile.
        /// </summary>
        Dictionary<KeyCode, KeyMatrix> _leds;
        /// <summary>
        /// Switch-matrix table for the detected layout, null until SetupSimulator or InitDevice
        /// runs. It serves two roles: decoding key reports back into key codes, and giving each key
        /// its X + Y*10 slot in the tables built by ApplyKeyAssignments. Any key that is assigned,
        /// or used inside a keyboard macro step, therefore needs an entry here.
        /// </summary>
        Dictionary<KeyCode, KeyMatrix> _keyMatrix;
        /* SelviTec Alloy FPS */
        private Dictionary<KeyCode, KeyMatrix> Init104LED()
        {
            // Maps each key of the 104 layout to its LED slot, with X from 0 to 7 and Y from 0 to
            // 17. Colour arrays are indexed by Y*8 + X, so Escape at (0,0) uses index 0 and
            // Pad_Dot at (5,17) uses 17*8 + 5 = 141, inside the 144 entries each array holds.
            // Slots not listed, such as (0,9), stay zero in those arrays.
            var m = new Dictionary<KeyCode, KeyMatrix>()
            {
                {KeyCode.Escape, new KeyMatrix{X = 0, Y = 0}},
                {KeyCode.F9, new KeyMatrix{X = 0, Y = 1}},
                {KeyCode.F1, new KeyMatrix{X = 0, Y = 2}},
                {KeyCode.F10, new KeyMatrix{X = 0, Y = 3}},
                {KeyCode.F2, new KeyMatrix{X = 0, Y = 4}},
                {KeyCode.F11, new KeyMatrix{X = 0, Y = 5}},
                {KeyCode.F3, new KeyMatrix{X = 0, Y = 6}},
                {KeyCode.Void, new KeyMatrix{X = 0, Y = 7}},
                {KeyCode.F4, new KeyMatrix{X = 0, Y = 8}},
                {KeyCode.F5, new KeyMatrix{X = 0, Y = 10}},
                {KeyCode.F6, new KeyMatrix{X = 0, Y = 12}},
                {KeyCode.F7, new KeyMatrix{X = 0, Y = 14}},
                {KeyCode.F8, new KeyMatrix{X = 0, Y = 16}},
                {KeyCode.Tilde, new KeyMatrix{X = 1, Y = 0}},
                {KeyCode.Digit_9, new KeyMatrix{X = 1, Y = 1}},
                {KeyCode.Digit_1, new KeyMatrix{X = 1, Y = 2}},
                {KeyCode.Digit_0, new KeyMatrix{X = 1, Y = 3}},
                {KeyCode.Digit_2, new KeyMatrix{X = 1, Y = 4}},
                {KeyCode.Minus, new KeyMatrix{X = 1, Y = 5}},
                {KeyCode.Digit_3, new KeyMatrix{X = 1, Y = 6}},
                {KeyCode.Pad_7, new KeyMatrix{X = 1, Y = 7}},
                {KeyCode.Digit_4, new KeyMatrix{X = 1, Y = 8}},
                {KeyCode.Pad_8, new KeyMatrix{X = 1, Y = 9}},
                {KeyCode.Digit_5, new KeyMatrix{X = 1, Y = 10}},
                {KeyCode.Pad_9, new KeyMatrix{X = 1, Y = 11}},
                {KeyCode.Digit_6, new KeyMatrix{X = 1, Y = 12}},
                {KeyCode.Digit_7, new KeyMatrix{X = 1, Y = 14}},
                {KeyCode.Pad_4, new KeyMatrix{X = 1, Y = 15}},
                {KeyCode.Digit_8, new KeyMatrix{X = 1, Y = 16}},
                {KeyCode.Pad_5, new KeyMatrix{X = 1, Y = 17}},
                {KeyCode.Tab, new KeyMatrix{X = 2, Y = 0}},
                {KeyCode.O, new KeyMatrix{X = 2, Y = 1}},
                {KeyCode.Q, new KeyMatrix{X = 2, Y = 2}},
                {KeyCode.P, new KeyMatrix{X = 2, Y = 3}},
                {KeyCode.W, new KeyMatrix{X = 2, Y = 4}},
                {KeyCode.BracketOpen, new KeyMatrix{X = 2, Y = 5}},
                {KeyCode.E, new KeyMatrix{X = 2, Y = 6}},
                {KeyCode.R, new KeyMatrix{X = 2, Y = 8}},
                {KeyCode.T, new KeyMatrix{X = 2, Y = 10}},
                {KeyCode.Y, new KeyMatrix{X = 2, Y = 12}},
                {KeyCode.U, new KeyMatrix{X = 2, Y = 14}},
                {KeyCode.I, new KeyMatrix{X = 2, Y = 16}},
                {KeyCode.Caps, new KeyMatrix{X = 3, Y = 0}},
                {KeyCode.L, new KeyMatrix{X = 3, Y = 1}},
                {KeyCode.A, new KeyMatrix{X = 3, Y = 2}},
                {KeyCode.Semicolon, new KeyMatrix{X = 3, Y = 3}},
                {KeyCode.S, new KeyMatrix{X = 3, Y = 4}},
                {KeyCode.SingleQuote, new KeyMatrix{X = 3, Y = 5}},
                {KeyCode.D, new KeyMatrix{X = 3, Y = 6}},
                {KeyCode.F, new KeyMatrix{X = 3, Y = 8}},
                {KeyCode.G, new KeyMatrix{X = 3, Y = 10}},
                {KeyCode.H, new KeyMatrix{X = 3, Y = 12}},
                {KeyCode.J, new KeyMatrix{X = 3, Y = 14}},
                {KeyCode.K, new KeyMatrix{X = 3, Y = 16}},
                {KeyCode.LShift, new KeyMatrix{X = 4, Y = 0}},
                {KeyCode.Comma, new KeyMatrix{X = 4, Y = 1}},
                {KeyCode.Dot, new KeyMatrix{X = 4, Y = 3}},
                {KeyCode.Z, new KeyMatrix{X = 4, Y = 4}},
                {KeyCode.Slash, new KeyMatrix{X = 4, Y = 5}},
                {KeyCode.X, new KeyMatrix{X = 4, Y = 6}},
                {KeyCode.NumLock, new KeyMatrix{X = 4, Y = 7}},
                {KeyCode.C, new KeyMatrix{X = 4, Y = 8}},
                {KeyCode.Pad_Divide, new KeyMatrix{X = 4, Y = 9}},
                {KeyCode.V, new KeyMatrix{X = 4, Y = 10}},
                {KeyCode.Pad_Multiply, new KeyMatrix{X = 4, Y = 11}},
                {KeyCode.B, new KeyMatrix{X = 4, Y = 12}},
                {KeyCode.Pad_Minus, new KeyMatrix{X = 4, Y = 13}},
                {KeyCode.N, new KeyMatrix{X = 4, Y = 14}},
                {KeyCode.Pad_Plus, new KeyMatrix{X = 4, Y = 15}},
                {KeyCode.M, new KeyMatrix{X = 4, Y = 16}},
                {KeyCode.Pad_Enter, new KeyMatrix{X = 4, Y = 17}},
                {KeyCode.LCtrl, new KeyMatrix{X = 5, Y = 0}},
                {KeyCode.App, new KeyMatrix{X = 5, Y = 1}},
                {KeyCode.LWin, new KeyMatrix{X = 5, Y = 2}},
                {KeyCode.LAlt, new KeyMatrix{X = 5, Y = 4}},
                {KeyCode.Pad_6, new KeyMatrix{X = 5, Y = 7}},
                {KeyCode.Space, new KeyMatrix{X = 5, Y = 8}},
                {KeyCode.Pad_1, new KeyMatrix{X = 5, Y = 9}},
                {KeyCode.Pad_2, new KeyMatrix{X = 5, Y = 11}},
                {KeyCode.Pad_3, new KeyMatrix{X = 5, Y = 13}},
                {KeyCode.RAlt, new KeyMatrix{X = 5, Y = 14}},
                {KeyCode.Pad_0, new KeyMatrix{X = 5, Y = 15}},
                {KeyCode.Fn, new KeyMatrix{X = 5, Y = 16}},
                {KeyCode.Pad_Dot, new KeyMatrix{X = 5, Y = 17}},
                {KeyCode.F12, new KeyMatrix{X = 6, Y = 0}},
                {KeyCode.Print, new KeyMatrix{X = 6, Y = 2}},
                {KeyCode.Enter, new KeyMatrix{X = 6, Y = 3}},
                {KeyCode.Scroll, new KeyMatrix{X = 6, Y = 4}},
                {KeyCode.Pause, new KeyMatrix{X = 6, Y = 6}},
                {KeyCode.Insert, new KeyMatrix{X = 6, Y = 8}},
                {KeyCode.Home, new KeyMatrix{X = 6, Y = 10}},
                {KeyCode.PageUp, new KeyMatrix{X = 6, Y = 12}},
                {KeyCode.BracketClose, new KeyMatrix{X = 6, Y = 14}},
                {KeyCode.Backslash, new KeyMatrix{X = 6, Y = 16}},
                {KeyCode.Plus, new KeyMatrix{X = 7, Y = 0}},
                {KeyCode.Left, new KeyMatrix{X = 7, Y = 1}},
                {KeyCode.Down, new KeyMatrix{X = 7, Y = 3}},
                {KeyCode.Backspace, new KeyMatrix{X = 7, Y = 4}},
                {KeyCode.Right, new KeyMatrix{X = 7, Y = 5}},
                {KeyCode.Delete, new KeyMatrix{X = 7, Y = 6}},
                {KeyCode.End, new KeyMatrix{X = 7, Y = 8}},
                {KeyCode.PageDown, new KeyMatrix{X = 7, Y = 10}},
                {KeyCode.RShift, new KeyMatrix{X = 7, Y = 12}},
                {KeyCode.RCtrl, new KeyMatrix{X = 7, Y = 14}},
                {KeyCode.Up, new KeyMatrix{X = 7, Y = 16}}
            };
            return m;
        }

        private Dictionary<KeyCode, KeyMatrix> Init104Matrix()
        {
            // Maps each key of the 104 layout to its switch-matrix position, with X from 0 to 9
            // and Y from 0 to 11. The same pair decodes key reports in OnKeyReceived and
            // GetKeyCodeByMatrix. As X + Y*10 it also indexes the 120-entry key table, so Q at
            // (2,1) gives 12 and Pad_Dot at (9,11) gives 119, the last slot. The table also lists
            // codes such as Game, the MM_ keys, LightEffect, Brightness, K42 and K56, which
            // Setup104Keyboard does not place in Keys.
            var m = new Dictionary<KeyCode, KeyMatrix>()
            {
                {KeyCode.Escape, new KeyMatrix{X = 0, Y = 0}},
                {KeyCode.F1, new KeyMatrix{X = 0, Y = 1}},
                {KeyCode.F2, new KeyMatrix{X = 0, Y = 2}},
                {KeyCode.F3, new KeyMatrix{X = 0, Y = 3}},
                {KeyCode.F4, new KeyMatrix{X = 0, Y = 4}},
                {KeyCode.F5, new KeyMatrix{X = 0, Y = 5}},
                {KeyCode.F6, new KeyMatrix{X = 0, Y = 6}},
                {KeyCode.F7, new KeyMatrix{X = 0, Y = 7}},
                {KeyCode.F8, new KeyMatrix{X = 0, Y = 8}},
                {KeyCode.F9, new KeyMatrix{X = 0, Y = 9}},
                {KeyCode.F10, new KeyMatrix{X = 0, Y = 10}},
                {KeyCode.F11, new KeyMatrix{X = 0, Y = 11}},
                {KeyCode.Tilde, new KeyMatrix{X = 1, Y = 0}},
                {KeyCode.Digit_1, new KeyMatrix{X = 1, Y = 1}},
                {KeyCode.Digit_2, new KeyMatrix{X = 1, Y = 2}},
                {KeyCode.Digit_3, new KeyMatrix{X = 1, Y = 3}},
                {KeyCode.Digit_4, new KeyMatrix{X = 1, Y = 4}},
                {KeyCode.Digit_5, new KeyMatrix{X = 1, Y = 5}},
                {KeyCode.Digit_6, new KeyMatrix{X = 1, Y = 6}},
                {KeyCode.Digit_7, new KeyMatrix{X = 1, Y = 7}},
                {KeyCode.Digit_8, new KeyMatrix{X = 1, Y = 8}},
                {KeyCode.Digit_9, new KeyMatrix{X = 1, Y = 9}},
                {KeyCode.Digit_0, new KeyMatrix{X = 1, Y = 10}},
                {KeyCode.Minus, new KeyMatrix{X = 1, Y = 11}},
                {KeyCode.Tab, new KeyMatrix{X = 2, Y = 0}},
                {KeyCode.Q, new KeyMatrix{X = 2, Y = 1}},
                {KeyCode.W, new KeyMatrix{X = 2, Y = 2}},
                {KeyCode.E, new KeyMatrix{X = 2, Y = 3}},
                {KeyCode.R, new KeyMatrix{X = 2, Y = 4}},
                {KeyCode.T, new KeyMatrix{X = 2, Y = 5}},
                {KeyCode.Y, new KeyMatrix{X = 2, Y = 6}},
                {KeyCode.U, new KeyMatrix{X = 2, Y = 7}},
                {KeyCode.I, new KeyMatrix{X = 2, Y = 8}},
                {KeyCode.O, new KeyMatrix{X = 2, Y = 9}},
                {KeyCode.P, new KeyMatrix{X = 2, Y = 10}},
                {KeyCode.BracketOpen, new KeyMatrix{X = 2, Y = 11}},
                {KeyCode.Caps, new KeyMatrix{X = 3, Y = 0}},
                {KeyCode.A, new KeyMatrix{X = 3, Y = 1}},
                {KeyCode.S, new KeyMatrix{X = 3, Y = 2}},
                {KeyCode.D, new KeyMatrix{X = 3, Y = 3}},
                {KeyCode.F, new KeyMatrix{X = 3, Y = 4}},
                {KeyCode.G, new KeyMatrix{X = 3, Y = 5}},
                {KeyCode.H, new KeyMatrix{X = 3, Y = 6}},
                {KeyCode.J, new KeyMatrix{X = 3, Y = 7}},
                {KeyCode.K, new KeyMatrix{X = 3, Y = 8}},
                {KeyCode.L, new KeyMatrix{X = 3, Y = 9}},
                {KeyCode.Semicolon, new KeyMatrix{X = 3, Y = 10}},
                {KeyCode.SingleQuote, new KeyMatrix{X = 3, Y = 11}},
                {KeyCode.LShift, new KeyMatrix{X = 4, Y = 0}},
                {KeyCode.Z, new KeyMatrix{X = 4, Y = 2}},
                {KeyCode.X, new KeyMatrix{X = 4, Y = 3}},
                {KeyCode.C, new KeyMatrix{X = 4, Y = 4}},
                {KeyCode.V, new KeyMatrix{X = 4, Y = 5}},
                {KeyCode.B, new KeyMatrix{X = 4, Y = 6}},
                {KeyCode.N, new KeyMatrix{X = 4, Y = 7}},
                {KeyCode.M, new KeyMatrix{X = 4, Y = 8}},
                {KeyCode.Comma, new KeyMatrix{X = 4, Y = 9}},
                {KeyCode.Dot, new KeyMatrix{X = 4, Y = 10}},
                {KeyCode.Slash, new KeyMatrix{X = 4, Y = 11}},
                {KeyCode.LCtrl, new KeyMatrix{X = 5, Y = 0}},
                {KeyCode.LWin, new KeyMatrix{X = 5, Y = 1}},
                {KeyCode.LAlt, new KeyMatrix{X = 5, Y = 2}},
                {KeyCode.Space, new KeyMatrix{X = 5, Y = 4}},
                {KeyCode.RAlt, new KeyMatrix{X = 5, Y = 7}},
                {KeyCode.Fn, new KeyMatrix{X = 5, Y = 8}},
                {KeyCode.App, new KeyMatrix{X = 5, Y = 9}},
                {KeyCode.LightEffect, new KeyMatrix{X = 5, Y = 10}},
                {KeyCode.Brightness, new KeyMatrix{X = 5, Y = 11}},
                {KeyCode.F12, new KeyMatrix{X = 6, Y = 0}},
                {KeyCode.Print, new KeyMatrix{X = 6, Y = 1}},
                {KeyCode.Scroll, new KeyMatrix{X = 6, Y = 2}},
                {KeyCode.Pause, new KeyMatrix{X = 6, Y = 3}},
                {KeyCode.Insert, new KeyMatrix{X = 6, Y = 4}},
                {KeyCode.Home, new KeyMatrix{X = 6, Y = 5}},
                {KeyCode.PageUp, new KeyMatrix{X = 6, Y = 6}},
                {KeyCode.BracketClose, new KeyMatrix{X = 6, Y = 7}},
                {KeyCode.Backslash, new KeyMatrix{X = 6, Y = 8}},
                {KeyCode.K42, new KeyMatrix{X = 6, Y = 9}},
                {KeyCode.Enter, new KeyMatrix{X = 6, Y = 10}},
                {KeyCode.K56, new KeyMatrix{X = 6, Y = 11}},
                {KeyCode.Plus, new KeyMatrix{X = 7, Y = 0}},
                {KeyCode.Backspace, new KeyMatrix{X = 7, Y = 2}},
                {KeyCode.Delete, new KeyMatrix{X = 7, Y = 3}},
                {KeyCode.End, new KeyMatrix{X = 7, Y = 4}},
                {KeyCode.PageDown, new KeyMatrix{X = 7, Y = 5}},
                {KeyCode.RShift, new KeyMatrix{X = 7, Y = 6}},
                {KeyCode.RCtrl, new KeyMatrix{X = 7, Y = 7}},
                {KeyCode.Up, new KeyMatrix{X = 7, Y = 8}},
                {KeyCode.Left, new KeyMatrix{X = 7, Y = 9}},
                {KeyCode.Down, new KeyMatrix{X = 7, Y = 10}},
                {KeyCode.Right, new KeyMatrix{X = 7, Y = 11}},
                {KeyCode.Game, new KeyMatrix{X = 8, Y = 0}},
                {KeyCode.MM_Mute, new KeyMatrix{X = 8, Y = 1}},
                {KeyCode.MM_PrevTrack, new KeyMatrix{X = 8, Y = 3}},
                {KeyCode.MM_PlayOrPause, new KeyMatrix{X = 8, Y = 4}},
                {KeyCode.MM_NextTrack, new KeyMatrix{X = 8, Y = 5}},
                {KeyCode.NumLock, new KeyMatrix{X = 8, Y = 6}},
                {KeyCode.Pad_Divide, new KeyMatrix{X = 8, Y = 7}},
                {KeyCode.Pad_Multiply, new KeyMatrix{X = 8, Y = 8}},
                {KeyCode.Pad_Minus, new KeyMatrix{X = 8, Y = 9}},
                {KeyCode.Pad_Plus, new KeyMatrix{X = 8, Y = 10}},
                {KeyCode.Pad_Enter, new KeyMatrix{X = 8, Y = 11}},
                {KeyCode.Pad_7, new KeyMatrix{X = 9, Y = 0}},
                {KeyCode.Pad_8, new KeyMatrix{X = 9, Y = 1}},
                {KeyCode.Pad_9, new KeyMatrix{X = 9, Y = 2}},
                {KeyCode.Pad_4, new KeyMatrix{X = 9, Y = 4}},
                {KeyCode.Pad_5, new KeyMatrix{X = 9, Y = 5}},
                {KeyCode.Pad_6, new KeyMatrix{X = 9, Y = 6}},
                {KeyCode.Pad_1, new KeyMatrix{X = 9, Y = 7}},
                {KeyCode.Pad_2, new KeyMatrix{X = 9, Y = 8}},
                {KeyCode.Pad_3, new KeyMatrix{X = 9, Y = 9}},
                {KeyCode.Pad_0, new KeyMatrix{X = 9, Y = 10}},
                {KeyCode.Pad_Dot, new KeyMatrix{X = 9, Y = 11}}
            };
            return m;
        }

        private Dictionary<KeyCode, KeyMatrix> Init105Matrix()
        {
            // 105-layout variant of the switch matrix. It adds K45 at (4,1), drops K42, and moves
            // Backslash from (6,8) to (6,9); the remaining positions match Init104Matrix. Because
            // slots are X + Y*10, Backslash's key-table slot moves from 86 to 96, and K45 takes
            // slot 4 + 10 = 14.
            var m = new Dictionary<KeyCode, KeyMatrix>()
            {
                {KeyCode.Escape, new KeyMatrix{X = 0, Y = 0}},
                {KeyCode.F1, new KeyMatrix{X = 0, Y = 1}},
                {KeyCode.F2, new KeyMatrix{X = 0, Y = 2}},
                {KeyCode.F3, new KeyMatrix{X = 0, Y = 3}},
                {KeyCode.F4, new KeyMatrix{X = 0, Y = 4}},
                {KeyCode.F5, new KeyMatrix{X = 0, Y = 5}},
                {KeyCode.F6, new KeyMatrix{X = 0, Y = 6}},
                {KeyCode.F7, new KeyMatrix{X = 0, Y = 7}},
                {KeyCode.F8, new KeyMatrix{X = 0, Y = 8}},
                {KeyCode.F9, new KeyMatrix{X = 0, Y = 9}},
                {KeyCode.F10, new KeyMatrix{X = 0, Y = 10}},
                {KeyCode.F11, new KeyMatrix{X = 0, Y = 11}},
                {KeyCode.Tilde, new KeyMatrix{X = 1, Y = 0}},
                {KeyCode.Digit_1, new KeyMatrix{X = 1, Y = 1}},
                {KeyCode.Digit_2, new KeyMatrix{X = 1, Y = 2}},
                {KeyCode.Digit_3, new KeyMatrix{X = 1, Y = 3}},
                {KeyCode.Digit_4, new KeyMatrix{X = 1, Y = 4}},
                {KeyCode.Digit_5, new KeyMatrix{X = 1, Y = 5}},
                {KeyCode.Digit_6, new KeyMatrix{X = 1, Y = 6}},
                {KeyCode.Digit_7, new KeyMatrix{X = 1, Y = 7}},
                {KeyCode.Digit_8, new KeyMatrix{X = 1, Y = 8}},
                {KeyCode.Digit_9, new KeyMatrix{X = 1, Y = 9}},
                {KeyCode.Digit_0, new KeyMatrix{X = 1, Y = 10}},
                {KeyCode.Minus, new KeyMatrix{X = 1, Y = 11}},
                {KeyCode.Tab, new KeyMatrix{X = 2, Y = 0}},
                {KeyCode.Q, new KeyMatrix{X = 2, Y = 1}},
                {KeyCode.W, new KeyMatrix{X = 2, Y = 2}},
                {KeyCode.E, new KeyMatrix{X = 2, Y = 3}},
                {KeyCode.R, new KeyMatrix{X = 2, Y = 4}},
                {KeyCode.T, new KeyMatrix{X = 2, Y = 5}},
                {KeyCode.Y, new KeyMatrix{X = 2, Y = 6}},
                {KeyCode.U, new KeyMatrix{X = 2, Y = 7}},
                {KeyCode.I, new KeyMatrix{X = 2, Y = 8}},
                {KeyCode.O, new KeyMatrix{X = 2, Y = 9}},
                {KeyCode.P, new KeyMatrix{X = 2, Y = 10}},
                {KeyCode.BracketOpen, new KeyMatrix{X = 2, Y = 11}},
                {KeyCode.Caps, new KeyMatrix{X = 3, Y = 0}},
                {KeyCode.A, new KeyMatrix{X = 3, Y = 1}},
                {KeyCode.S, new KeyMatrix{X = 3, Y = 2}},
                {KeyCode.D, new KeyMatrix{X = 3, Y = 3}},
                {KeyCode.F, new KeyMatrix{X = 3, Y = 4}},
                {KeyCode.G, new KeyMatrix{X = 3, Y = 5}},
                {KeyCode.H, new KeyMatrix{X = 3, Y = 6}},
                {KeyCode.J, new KeyMatrix{X = 3, Y = 7}},
                {KeyCode.K, new KeyMatrix{X = 3, Y = 8}},
                {KeyCode.L, new KeyMatrix{X = 3, Y = 9}},
                {KeyCode.Semicolon, new KeyMatrix{X = 3, Y = 10}},
                {KeyCode.SingleQuote, new KeyMatrix{X = 3, Y = 11}},
                {KeyCode.LShift, new KeyMatrix{X = 4, Y = 0}},
                {KeyCode.K45, new KeyMatrix{X = 4, Y = 1}},
                {KeyCode.Z, new KeyMatrix{X = 4, Y = 2}},
                {KeyCode.X, new KeyMatrix{X = 4, Y = 3}},
                {KeyCode.C, new KeyMatrix{X = 4, Y = 4}},
                {KeyCode.V, new KeyMatrix{X = 4, Y = 5}},
                {KeyCode.B, new KeyMatrix{X = 4, Y = 6}},
                {KeyCode.N, new KeyMatrix{X = 4, Y = 7}},
                {KeyCode.M, new KeyMatrix{X = 4, Y = 8}},
                {KeyCode.Comma, new KeyMatrix{X = 4, Y = 9}},
                {KeyCode.Dot, new KeyMatrix{X = 4, Y = 10}},
                {KeyCode.Slash, new KeyMatrix{X = 4, Y = 11}},
                {KeyCode.LCtrl, new KeyMatrix{X = 5, Y = 0}},
                {KeyCode.LWin, new KeyMatrix{X = 5, Y = 1}},
                {KeyCode.LAlt, new KeyMatrix{X = 5, Y = 2}},
                {KeyCode.Space, new KeyMatrix{X = 5, Y = 4}},
                {KeyCode.RAlt, new KeyMatrix{X = 5, Y = 7}},
                {KeyCode.Fn, new KeyMatrix{X = 5, Y = 8}},
                {KeyCode.App, new KeyMatrix{X = 5, Y = 9}},
                {KeyCode.LightEffect, new KeyMatrix{X = 5, Y = 10}},
                {KeyCode.Brightness, new KeyMatrix{X = 5, Y = 11}},
                {KeyCode.F12, new KeyMatrix{X = 6, Y = 0}},
                {KeyCode.Print, new KeyMatrix{X = 6, Y = 1}},
                {KeyCode.Scroll, new KeyMatrix{X = 6, Y = 2}},
                {KeyCode.Pause, new KeyMatrix{X = 6, Y = 3}},
                {KeyCode.Insert, new KeyMatrix{X = 6, Y = 4}},
                {KeyCode.Home, new KeyMatrix{X = 6, Y = 5}},
                {KeyCode.PageUp, new KeyMatrix{X = 6, Y = 6}},
                {KeyCode.BracketClose, new KeyMatrix{X = 6, Y = 7}},
                {KeyCode.Backslash, new KeyMatrix{X = 6, Y = 9}},
                {KeyCode.Enter, new KeyMatrix{X = 6, Y = 10}},
                {KeyCode.K56, new KeyMatrix{X = 6, Y = 11}},
                {KeyCode.Plus, new KeyMatrix{X = 7, Y = 0}},
                {KeyCode.Backspace, new KeyMatrix{X = 7, Y = 2}},
                {KeyCode.Delete, new KeyMatrix{X = 7, Y = 3}},
                {KeyCode.End, new KeyMatrix{X = 7, Y = 4}},
                {KeyCode.PageDown, new KeyMatrix{X = 7, Y = 5}},
                {KeyCode.RShift, new KeyMatrix{X = 7, Y = 6}},
                {KeyCode.RCtrl, new KeyMatrix{X = 7, Y = 7}},
                {KeyCode.Up, new KeyMatrix{X = 7, Y = 8}},
                {KeyCode.Left, new KeyMatrix{X = 7, Y = 9}},
                {KeyCode.Down, new KeyMatrix{X = 7, Y = 10}},
                {KeyCode.Right, new KeyMatrix{X = 7, Y = 11}},
                {KeyCode.Game, new KeyMatrix{X = 8, Y = 0}},
                {KeyCode.MM_Mute, new KeyMatrix{X = 8, Y = 1}},
                {KeyCode.MM_PrevTrack, new KeyMatrix{X = 8, Y = 3}},
                {KeyCode.MM_PlayOrPause, new KeyMatrix{X = 8, Y = 4}},
                {KeyCode.MM_NextTrack, new KeyMatrix{X = 8, Y = 5}},
                {KeyCode.NumLock, new KeyMatrix{X = 8, Y = 6}},
                {KeyCode.Pad_Divide, new KeyMatrix{X = 8, Y = 7}},
                {KeyCode.Pad_Multiply, new KeyMatrix{X = 8, Y = 8}},
                {KeyCode.Pad_Minus, new KeyMatrix{X = 8, Y = 9}},
                {KeyCode.Pad_Plus, new KeyMatrix{X = 8, Y = 10}},
                {KeyCode.Pad_Enter, new KeyMatrix{X = 8, Y = 11}},
                {KeyCode.Pad_7, new KeyMatrix{X = 9, Y = 0}},
                {KeyCode.Pad_8, new KeyMatrix{X = 9, Y = 1}},
                {KeyCode.Pad_9, new KeyMatrix{X = 9, Y = 2}},
                {KeyCode.Pad_4, new KeyMatrix{X = 9, Y = 4}},
                {KeyCode.Pad_5, new KeyMatrix{X = 9, Y = 5}},
                {KeyCode.Pad_6, new KeyMatrix{X = 9, Y = 6}},
                {KeyCode.Pad_1, new KeyMatrix{X = 9, Y = 7}},
                {KeyCode.Pad_2, new KeyMatrix{X = 9, Y = 8}},
                {KeyCode.Pad_3, new KeyMatrix{X = 9, Y = 9}},
                {KeyCode.Pad_0, new KeyMatrix{X = 9, Y = 10}},
                {KeyCode.Pad_Dot, new KeyMatrix{X = 9, Y = 11}}
            };
            return m;
        }

        /// <summary>
        /// Reverse lookup from a matrix position to its key code. It is a linear scan because the
        /// table is keyed by code; with the 104 table, (3,1) returns A. KeyCode.Void is returned
        /// both before any layout is loaded and when nothing sits at that position, so a caller
        /// cannot tell those two cases apart.
        /// </summary>
        internal KeyCode GetKeyCodeByMatrix(int x, int y)
        {
            if (_keyMatrix == null)
            {
                return KeyCode.Void;
            }
            KeyMatrix m = null;
            // The lock is taken on the table object itself. It only excludes code that locks the
            // same dictionary, and the return inside the loop releases it like any other exit.
            lock (_keyMatrix)
            {
                // The first entry found at the requested position wins, in the dictionary's
                // enumeration order.
                foreach (var key in _keyMatrix.Keys)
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

        private Dictionary<KeyCode, KeyMatrix> Init105LED()
        {
            // 105-layout variant of the LED table. It adds K45 at (4,2) and moves Backslash from
            // (6,16) to (6,1). In the colour arrays, Backslash therefore moves from index 16*8 + 6
            // = 134 to 1*8 + 6 = 14, and K45 takes index 2*8 + 4 = 20.
            var m = new Dictionary<KeyCode, KeyMatrix>()
            {
                {KeyCode.Escape, new KeyMatrix{X = 0, Y = 0}},
                {KeyCode.F9, new KeyMatrix{X = 0, Y = 1}},
                {KeyCode.F1, new KeyMatrix{X = 0, Y = 2}},
                {KeyCode.F10, new KeyMatrix{X = 0, Y = 3}},
                {KeyCode.F2, new KeyMatrix{X = 0, Y = 4}},
                {KeyCode.F11, new KeyMatrix{X = 0, Y = 5}},
                {KeyCode.F3, new KeyMatrix{X = 0, Y = 6}},
                {KeyCode.Void, new KeyMatrix{X = 0, Y = 7}},
                {KeyCode.F4, new KeyMatrix{X = 0, Y = 8}},
                {KeyCode.F5, new KeyMatrix{X = 0, Y = 10}},
                {KeyCode.F6, new KeyMatrix{X = 0, Y = 12}},
                {KeyCode.F7, new KeyMatrix{X = 0, Y = 14}},
                {KeyCode.F8, new KeyMatrix{X = 0, Y = 16}},
                {KeyCode.Tilde, new KeyMatrix{X = 1, Y = 0}},
                {KeyCode.Digit_9, new KeyMatrix{X = 1, Y = 1}},
                {KeyCode.Digit_1, new KeyMatrix{X = 1, Y = 2}},
                {KeyCode.Digit_0, new KeyMatrix{X = 1, Y = 3}},
                {KeyCode.Digit_2, new KeyMatrix{X = 1, Y = 4}},
                {KeyCode.Minus, new KeyMatrix{X = 1, Y = 5}},
                {KeyCode.Digit_3, new KeyMatrix{X = 1, Y = 6}},
                {KeyCode.Pad_7, new KeyMatrix{X = 1, Y = 7}},
                {KeyCode.Digit_4, new KeyMatrix{X = 1, Y = 8}},
                {KeyCode.Pad_8, new KeyMatrix{X = 1, Y = 9}},
                {KeyCode.Digit_5, new KeyMatrix{X = 1, Y = 10}},
                {KeyCode.Pad_9, new KeyMatrix{X = 1, Y = 11}},
                {KeyCode.Digit_6, new KeyMatrix{X = 1, Y = 12}},
                {KeyCode.Digit_7, new KeyMatrix{X = 1, Y = 14}},
                {KeyCode.Pad_4, new KeyMatrix{X = 1, Y = 15}},
                {KeyCode.Digit_8, new KeyMatrix{X = 1, Y = 16}},
                {KeyCode.Pad_5, new KeyMatrix{X = 1, Y = 17}},
                {KeyCode.Tab, new KeyMatrix{X = 2, Y = 0}},
                {KeyCode.O, new KeyMatrix{X = 2, Y = 1}},
                {KeyCode.Q, new KeyMatrix{X = 2, Y = 2}},
                {KeyCode.P, new KeyMatrix{X = 2, Y = 3}},
                {KeyCode.W, new KeyMatrix{X = 2, Y = 4}},
                {KeyCode.BracketOpen, new KeyMatrix{X = 2, Y = 5}},
                {KeyCode.E, new KeyMatrix{X = 2, Y = 6}},
                {KeyCode.R, new KeyMatrix{X = 2, Y = 8}},
                {KeyCode.T, new KeyMatrix{X = 2, Y = 10}},
                {KeyCode.Y, new KeyMatrix{X = 2, Y = 12}},
                {KeyCode.U, new KeyMatrix{X = 2, Y = 14}},
                {KeyCode.I, new KeyMatrix{X = 2, Y = 16}},
                {KeyCode.Caps, new KeyMatrix{X = 3, Y = 0}},
                {KeyCode.L, new KeyMatrix{X = 3, Y = 1}},
                {KeyCode.A, new KeyMatrix{X = 3, Y = 2}},
                {KeyCode.Semicolon, new KeyMatrix{X = 3, Y = 3}},
                {KeyCode.S, new KeyMatrix{X = 3, Y = 4}},
                {KeyCode.SingleQuote, new KeyMatrix{X = 3, Y = 5}},
                {KeyCode.D, new KeyMatrix{X = 3, Y = 6}},
                {KeyCode.F, new KeyMatrix{X = 3, Y = 8}},
                {KeyCode.G, new KeyMatrix{X = 3, Y = 10}},
                {KeyCode.H, new KeyMatrix{X = 3, Y = 12}},
                {KeyCode.J, new KeyMatrix{X = 3, Y = 14}},
                {KeyCode.K, new KeyMatrix{X = 3, Y = 16}},
                {KeyCode.LShift, new KeyMatrix{X = 4, Y = 0}},
                {KeyCode.Comma, new KeyMatrix{X = 4, Y = 1}},
                {KeyCode.K45, new KeyMatrix{X = 4, Y = 2}},
                {KeyCode.Dot, new KeyMatrix{X = 4, Y = 3}},
                {KeyCode.Z, new KeyMatrix{X = 4, Y = 4}},
                {KeyCode.Slash, new KeyMatrix{X = 4, Y = 5}},
                {KeyCode.X, new KeyMatrix{X = 4, Y = 6}},
                {KeyCode.NumLock, new KeyMatrix{X = 4, Y = 7}},
                {KeyCode.C, new KeyMatrix{X = 4, Y = 8}},
                {KeyCode.Pad_Divide, new KeyMatrix{X = 4, Y = 9}},
                {KeyCode.V, new KeyMatrix{X = 4, Y = 10}},
                {KeyCode.Pad_Multiply, new KeyMatrix{X = 4, Y = 11}},
                {KeyCode.B, new KeyMatrix{X = 4, Y = 12}},
                {KeyCode.Pad_Minus, new KeyMatrix{X = 4, Y = 13}},
                {KeyCode.N, new KeyMatrix{X = 4, Y = 14}},
                {KeyCode.Pad_Plus, new KeyMatrix{X = 4, Y = 15}},
                {KeyCode.M, new KeyMatrix{X = 4, Y = 16}},
                {KeyCode.Pad_Enter, new KeyMatrix{X = 4, Y = 17}},
                {KeyCode.LCtrl, new KeyMatrix{X = 5, Y = 0}},
                {KeyCode.App, new KeyMatrix{X = 5, Y = 1}},
                {KeyCode.LWin, new KeyMatrix{X = 5, Y = 2}},
                {KeyCode.LAlt, new KeyMatrix{X = 5, Y = 4}},
                {KeyCode.Pad_6, new KeyMatrix{X = 5, Y = 7}},
                {KeyCode.Space, new KeyMatrix{X = 5, Y = 8}},
                {KeyCode.Pad_1, new KeyMatrix{X = 5, Y = 9}},
                {KeyCode.Pad_2, new KeyMatrix{X = 5, Y = 11}},
                {KeyCode.Pad_3, new KeyMatrix{X = 5, Y = 13}},
                {KeyCode.RAlt, new KeyMatrix{X = 5, Y = 14}},
                {KeyCode.Pad_0, new KeyMatrix{X = 5, Y = 15}},
                {KeyCode.Fn, new KeyMatrix{X = 5, Y = 16}},
                {KeyCode.Pad_Dot, new KeyMatrix{X = 5, Y = 17}},
                {KeyCode.F12, new KeyMatrix{X = 6, Y = 0}},
                {KeyCode.Backslash, new KeyMatrix{X = 6, Y = 1}},
                {KeyCode.Print, new KeyMatrix{X = 6, Y = 2}},
                {KeyCode.Enter, new KeyMatrix{X = 6, Y = 3}},
                {KeyCode.Scroll, new KeyMatrix{X = 6, Y = 4}},
                {KeyCode.Pause, new KeyMatrix{X = 6, Y = 6}},
                {KeyCode.Insert, new KeyMatrix{X = 6, Y = 8}},
                {KeyCode.Home, new KeyMatrix{X = 6, Y = 10}},
                {KeyCode.PageUp, new KeyMatrix{X = 6, Y = 12}},
                {KeyCode.BracketClose, new KeyMatrix{X = 6, Y = 14}},
                {KeyCode.Plus, new KeyMatrix{X = 7, Y = 0}},
                {KeyCode.Left, new KeyMatrix{X = 7, Y = 1}},
                {KeyCode.Down, new KeyMatrix{X = 7, Y = 3}},
                {KeyCode.Backspace, new KeyMatrix{X = 7, Y = 4}},
                {KeyCode.Right, new KeyMatrix{X = 7, Y = 5}},
                {KeyCode.Delete, new KeyMatrix{X = 7, Y = 6}},
                {KeyCode.End, new KeyMatrix{X = 7, Y = 8}},
                {KeyCode.PageDown, new KeyMatrix{X = 7, Y = 10}},
                {KeyCode.RShift, new KeyMatrix{X = 7, Y = 12}},
                {KeyCode.RCtrl, new KeyMatrix{X = 7, Y = 14}},
                {KeyCode.Up, new KeyMatrix{X = 7, Y = 16}}
            };
            return m;
        }

        /// <summary>
        /// Sets only fixed model parameters. No layout tables or key map exist yet, so lighting and
        /// assignment work has to wait for SetupSimulator or InitDevice.
        /// </summary>
        public KeyboardAlloyFPS()
        {
            Model = SelviTecDeviceModel.KeyboardAlloyFPS;
            UpdateDeviceList.Add(156309212);
            // FlushSyncFramesToDevice derives its frame interval from this value: 1000 / 25 = 40
            // ms.
            FramePerSecond = 25;
            MaxSyncFrameCount = 134;
            Engine.DeviceModel = Model;
            // Profile 3 is also the profile PreStop switches back to, and FlushSyncFramesToDevice
            // returns the keyboard to CurrentPresetID after writing any preset.
            CurrentPresetID = 3;
        }

        protected override bool DeviceIsReady
        {
            // Setup needs both the main device and the notification channel. OpenDevice and
            // OpenNotification each test this, so whichever of the two opens second is the one
            // that reaches SetupDevice.
            get { return this.Device != null && this.NotificationDevice != null; }
        }

        public override bool IsOpened
        {
            get
            {
                // Reports opened as soon as a notification ID is stored, even before the main
                // device exists. DeviceIsReady still holds setup back until both handles are
                // present.
                return base.IsOpened || !string.IsNullOrEmpty(NotificationDeviceID);
            }
        }
        /// <summary>
        /// Decodes reports from the keyboard by their leading bytes, after the base class has
        /// handled them. Bytes 0 to 2 are read for every report, and the later checks read up to
        /// buffer[7] once their earlier bytes match, so the matching reports are expected to be at
        /// least that long.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            // Only the length of this array is used: it limits the early return below to 9-byte
            // reports.
            byte[] checkBuffer = new byte[] { 0x09, 0x00, 0x00, 0x16, 0x00, 0x00, 0x00, 0x00, 0x00 };
            bool isSame = true;
            // A report starting 09 00 00 is acknowledged at once with EchoAck and flagged, so a
            // 9-byte one is dropped right after.
            if (buffer[0] == 0x09 && buffer[1] == 0x00 && buffer[2] == 0x00)
            {
                this.EchoAck();
                isSame = false;
            }
            // A longer report with the same start is acknowledged but not returned early. It still
            // reaches the checks below, but each of them needs buffer[1] to be F6 or 04, so none
            // of them can match it.
            if (!isSame && checkBuffer.Length == buffer.Length)
            {
                return;
            }

            // Key event, with prefix 09 F6 01. buffer[4] is passed as x, buffer[3] as y and
            // buffer[5] as the state. For example, 09 F6 01 01 03 01 calls OnKeyReceived(3, 1, 1),
            // which with the 104 matrix resolves to A with state 1.
            if (buffer[0] == 0x09 && buffer[1] == 0xF6 && buffer[2] == 0x01)
            {
                OnKeyReceived(buffer[4], buffer[3], buffer[5]);
            }
            // Light-level report: 09 04 04 04 04, with the level in buffer[5] passed on unchanged.
            if (buffer[0] == 0x09 && buffer[1] == 0x04 && buffer[2] == 0x04 && buffer[3] == 0x04 && buffer[4] == 0x04)
            {
                OnLightLevelChanged(buffer[5]);
            }
            if (buffer[0] == 0x09 && buffer[1] == 0x04 && buffer[2] == 0x04 && buffer[4] == 0x01)
            {
                var action = buffer[7];
                // 00 or 01: defualt; 02: increase 10%; 03: decrease 10%
            }
            // Game-mode report: 09 04 04 04 02, with buffer[6] = 06 and buffer[7] = 00. A
            // buffer[5] of 01 means on and any other value means off. It differs from the
            // light-level case in buffer[4], so the two branches cannot both fire for one report.
            if (buffer[0] == 0x09 && buffer[1] == 0x04 && buffer[2] == 0x04 && buffer[3] == 0x04 && buffer[4] == 0x02 && buffer[6] == 0x06 && buffer[7] == 0x00)
            {
                this.OnGameModeChanged(buffer[5] == 0x01);
            }
        }

        public override void OpenNotification(string deviceId)
        {
            // With the main device already open, the base class opens the notification channel
            // right away.
            if (this.Device != null)
            {
                base.OpenNotification(deviceId);
            }
            else
            {
                // Otherwise only the ID is stored. OpenDevice later opens it through the base
                // class, once the device exists and upgrade mode is off.
                NotificationDeviceID = deviceId;
            }
            // Setup runs only for a ready device outside upgrade mode and only when
            // HasNewerBuiltinFirmware is false. OpenDevice makes the same test, so setup is
            // reached from whichever call completes the pair of channels.
            if (this.IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
            {
                this.SetupDevice();
            }
        }

        public override void OpenDevice(string deviceId)
        {
            // The base class opens the device first, and UpdateID runs before any check below,
            // even when opening did not succeed.
            base.OpenDevice(deviceId);
            UpdateID();
            if (!this.IsOpened || this.Device == null)
            {
                return;
            }
            // A main-device version below 3 turns on upgrade mode. In that mode SetLightings,
            // ApplyKeyAssignments, ApplyBasicSettings and PreStop send nothing, and setup is
            // skipped here.
            UpgradeMode = Device.Version < 3;
            if (UpgradeMode)
            {
                DFUDeviceID = deviceId;
            }
            // Opens the notification channel whose ID OpenNotification stored before the device
            // existed; the base call is used because the override would only store the ID again.
            if (!UpgradeMode && this.NotificationDevice == null && !string.IsNullOrEmpty(NotificationDeviceID))
            {
                base.OpenNotification(NotificationDeviceID);
            }
            if (this.IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this) && DeviceIsReady)
            {
                this.SetupDevice();
            }
        }

        /// <summary>
        /// Fills one frame's red, green and blue arrays. For every key in Keys that has an LED
        /// slot, it finds the frame item at the key's column and row and writes that item's colour
        /// at index Y*8 + X. Keys without a slot, or without a matching item, leave the arrays as
        /// they were, which for the fresh arrays from FlushSyncFramesToDevice means zero.
        /// </summary>
        private void FillRGB(List<LightingItem> frames, byte[][] rgb)
        {
            var leds = _leds;
            // Keys is locked while it is iterated, so other code locking the same list, such as
            // SetAllLEDOff, waits until this frame is filled.
            lock (Keys)
            {
                foreach (var key in Keys)
                {
                    KeyMatrix mat = null;
                    if (leds.ContainsKey(key.Key))
                    {
                        mat = leds[key.Key];
                    }
                    if (mat != null)
                    {
                        // For example, Space at LED (5,8) gives 8*8 + 5 = 69, so its colour goes
                        // to rgb[0][69], rgb[1][69] and rgb[2][69].
                        int addr = mat.Y;
                        addr *= 8;
                        addr += mat.X;

                        // This is a linear search per key, so filling a frame costs keys times
                        // items; if several items share a position, the first one wins.
                        var item = frames.FirstOrDefault(o => o.X == key.Column && o.Y == key.Row);
                        if (item != null)
                        {
                            rgb[0][addr] = item.Color.R;
                            rgb[1][addr] = item.Color.G;
                            rgb[2][addr] = item.Color.B;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Profile-info callback used when writing a preset. It fills the same fields as
        /// InitProfile and then forces LEDMode to 9. If InitProfile returns early because Preset is
        /// null, only LEDMode is set.
        /// </summary>
        private void InitSyncProfile(HXAlloyFPSProfileInfo profile)
        {
            InitProfile(profile);
            profile.LEDMode = 9;
        }

        /// <summary>
        /// Writes a preset to the keyboard as one command collection. The steps are: select the
        /// target profile, set its profile info and reactive effect, set its key tables and macros,
        /// send the pre-rendered frames, then select CurrentPresetID again. Every command is added
        /// to cmdList, and cmdList is queued as a single unit at the end.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            // Each frame gets its own three 144-byte arrays, starting at zero, in the same Y*8 + X
            // layout that SetLightings uses.
            byte[][][] buffers = new byte[frames.Count][][];
            for (int i = 0; i < frames.Count; i++)
            {
                buffers[i] = new byte[3][];
                buffers[i][0] = new byte[144];
                buffers[i][1] = new byte[144];
                buffers[i][2] = new byte[144];
                // Frames are converted in order, so buffers[i] always holds frames[i].
                FillRGB(frames[i], buffers[i]);
            }

            // The effect settings come from the base preset when the preset says to use base
            // effects. Key assignments make their own choice below from a second GetSafePreset
            // call, so a preset can pair its own effects with base assignments, or the reverse.
            var preset = GetSafePreset();
            if (preset.Keyboard.UseBaseEffects)
            {
                preset = Preset.BasePreset;
            }
            // Collects every command for this preset so they are queued together.
            HXCommandCollection<HXAlloyFPSCommandBase> cmdList = new HXCommandCollection<HXAlloyFPSCommandBase>();

            var cmdSetProfile = new CMDAlloyFPSSetCurrentProfile();
            cmdSetProfile.ProfileID = (byte)presetId;
            cmdList.AddCommand(cmdSetProfile);

            // The profile's fields are filled by the InitSyncProfile callback rather than being
            // set here.
            var cmdSetProfileInfo = new HXAlloyFPSSetProfileInfo(InitSyncProfile);
            cmdSetProfileInfo.ProfileID = (byte)presetId;
            // Reactive Effect
            var effect = preset.Keyboard.Effects.FirstOrDefault(o => o.Type == KeyboardEffectType.TriggeredExplosion || o.Type == KeyboardEffectType.TriggeredFade || o.Type == KeyboardEffectType.TriggeredBlaze);
            // Only the first triggered effect in the preset's list is used. With none, the trigger
            // fields keep whatever defaults the command has.
            if (effect != null)
            {
                switch (effect.Type)
                {
                    case KeyboardEffectType.TriggeredExplosion:
                        cmdSetProfileInfo.TriggerEffect = OnboardTriggerEffect.Explosion;
                        break;
                    case KeyboardEffectType.TriggeredFade:
                        cmdSetProfileInfo.TriggerEffect = OnboardTriggerEffect.Fade;
                        break;
                    case KeyboardEffectType.TriggeredBlaze:
                        cmdSetProfileInfo.TriggerEffect = OnboardTriggerEffect.SelviTecFlame;
                        break;
                }
                // Maps Speed onto 0 to 255 across the MinInterval to MaxInterval range. For
                // example, Min 10, Max 110 and Speed 60 give 50 / 100 * 255 = 127.5, which the
                // byte cast below truncates to 127. A Speed below Min is raised to 0 first, and
                // one above Max yields more than 255 and is clamped.
                float x = effect.Speed - effect.MinInterval;
                float y = effect.MaxInterval - effect.MinInterval;
                if (x < 0)
                {
                    x = 0;
                }
                // The division is done in float. When MaxInterval equals MinInterval, a positive
                // numerator gives infinity, and the clamp below turns that into 255.
                x = x / y;
                x = x * 255;
                if (x > 0xFF)
                {
                    x = 0xFF;
                }
                cmdSetProfileInfo.TriggerSpeed = (byte)x;
                cmdSetProfileInfo.TriggerColor = effect.Color;
            }
            cmdList.AddCommand(cmdSetProfileInfo);

            // A second GetSafePreset call picks the preset for assignments; it switches to the
            // base preset when key assignments, not effects, are set to base.
            preset = GetSafePreset();
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }
            // Passing cmdList makes ApplyKeyAssignments append its macro and key-table commands to
            // this batch instead of queueing its own. It adds nothing in upgrade mode or when
            // HasNewerBuiltinFirmware is true.
            ApplyKeyAssignments(preset.Keyboard.Assignments, (byte)presetId, cmdList);

            // The frame buffers are handed to the sync command, which reports progress through
            // OnUpdateSyncProgress.
            HXAlloyFPSSyncProfile sync = new HXAlloyFPSSyncProfile(buffers);
            sync.Handler = OnUpdateSyncProgress;
            sync.ProfileID = (byte)presetId;
            sync.ID = Preset.ID;
            // The frame interval in milliseconds is 1000 / FramePerSecond, which is 40 at the
            // constructor's 25 fps. Rates of 4 or more keep the quotient within a byte.
            sync.FrameInterval = (byte)(1000 / FramePerSecond);
            cmdList.AddCommand(sync);

            // Selects the keyboard's current profile again, so writing a preset other than the
            // current one does not leave the keyboard on that preset.
            cmdSetProfile = new CMDAlloyFPSSetCurrentProfile();
            cmdSetProfile.ProfileID = CurrentPresetID;
            cmdList.AddCommand(cmdSetProfile);

            // OnPresetSynced is attached to the whole collection, not to any single command in it.
            cmdList.Handler = OnPresetSynced;
            base.AddCommand(cmdList);
        }

        /// <summary>
        /// A simulated keyboard has no HID caps to size its reports from: it takes the device's
        /// 264-byte feature report (8 header bytes and a 256-byte page).
        /// </summary>
        public override byte[] CreateBuffer() => IsSimulator ? new byte[264] : base.CreateBuffer();

        /// <summary>
        /// A simulator has no profile reply to read, so it always loads the 104-layout tables and
        /// key map before the base setup runs.
        /// </summary>
        public override void SetupSimulator()
        {
            CountryCode = 104;
            _leds = Init104LED();
            _keyMatrix = Init104Matrix();
            // Keys is cleared and refilled in place here, before base.SetupSimulator is called.
            Setup104Keyboard(Keys);
            base.SetupSimulator();
        }

        /// <summary>
        /// Detects the layout, loads the matching tables and key map, then queues the start-up
        /// commands in order: LEDs off, profile 4 with the stored brightness, a bare LED command,
        /// and finally basic settings with the key assignments. The tables must be set before
        /// ApplyBasicSettings runs, because ApplyKeyAssignments indexes _keyMatrix for every
        /// assigned key.
        /// </summary>
        protected override void InitDevice()
        {
            int countryId = 104;
            // The current-profile reply carries the layout flag, and Execute is called directly
            // here rather than through the command queue.
            var cmd = new HXAlloyFPSGetCurrentProfile();
            cmd.Execute(this);
            // Any reply without Layout105 is treated as the 104 layout.
            if (cmd.Layout105)
            {
                countryId = 105;
            }
            else
            {
                countryId = 104;
            }
            // ApplyKeyAssignments reads CountryCode again to choose its default key table.
            CountryCode = countryId;
            if (countryId == 105)
            {
                // HasBigEnter is set only on the 105 path and is not cleared on the 104 path here.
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

            // The effect engine starts only after Keys holds the layout's key map.
            StartEffectEngine();

            CMDAlloyFPSSetLEDOff led = new CMDAlloyFPSSetLEDOff(true);
            led.Delay = 100;
            AddCommand(led);

            // Profile 4 is the profile this class uses for live settings; ApplyBasicSettings and
            // ChangeBrightness target it as well.
            CMDAlloyFPSSetCurrentProfile profile = new CMDAlloyFPSSetCurrentProfile();
            profile.ProfileID = 4;
            // The intensity comes from the settings singleton, cast to a byte.
            profile.Intensity = (byte)Settings.Instance.KeyboardBrightness;
            profile.EP3Enabled = true;
            profile.Delay = 100;
            AddCommand(profile);

            // This LED command is queued with no colours assigned here and a shorter delay than
            // the two commands before it.
            CMDAlloyFPSSetAPLED alloyFPSSetAPLED = new CMDAlloyFPSSetAPLED();
            alloyFPSSetAPLED.Delay = 20;
            AddCommand(alloyFPSSetAPLED);

            ApplyBasicSettings();
        }

        /// <summary>
        /// Builds the key tables for one profile. It copies a 120-entry default table and
        /// overwrites slot X + Y*10 for each assignment. The result is sent as the Normal table,
        /// plus a GameMode copy in which LWin's slot is 0. Macro assignments and the Win+X shortcut
        /// also create CMDAlloyFPSSetKeyMacro commands. With cmdList given, everything is appended
        /// to it; with null, the commands go into a new collection that is queued at the end,
        /// macros ahead of the key-table command.
        /// </summary>
        private void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments, byte profileId, HXCommandCollection<HXAlloyFPSCommandBase> cmdList)
        {
            // Nothing is built in upgrade mode or when HasNewerBuiltinFirmware is true, so a
            // caller's cmdList is left unchanged.
            if (UpgradeMode)
            {
                return;
            }
            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                return;
            }
            // Macros are looked up in this preset, which is chosen separately from the
            // keyAssignments argument: the current Preset, or the base preset when it uses base
            // key assignments.
            var preset = Preset;
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }
            byte[] defaultFunctionKeyValues = null;
            Dictionary<KeyCode, KeyMatrix> matrix = null;
            // Each branch produces a 120-entry table indexed by X + Y*10 from the key matrix, so
            // slot 119 belongs to Pad_Dot at (9,11) in either layout.
            if (CountryCode == 105)
            {
                defaultFunctionKeyValues = new byte[] {
                    0x29, 0x35, 0x2b, 0x39, 0xE1, 0xE0, 0x45, 0x2E, 0x00,
                    0x5F, 0x3A, 0x1E, 0x14, 0x04, 0x64, 0xE3, 0x46, 0x89, 0xA9,
                    0x60, 0x3B, 0x1F, 0x1A, 0x16, 0x1D, 0xE2, 0x47, 0x2a, 0x00,
                    0x61, 0x3C, 0x20, 0x08, 0x07, 0x1B, 0x8B, 0x48, 0x4C, 0xA6,
                    0x00, 0x3D, 0x21, 0x15, 0x09, 0x06, 0x2c, 0x49, 0x4D, 0xA7, 0x5C,
                    0x3E, 0x22, 0x17, 0x0A, 0x19, 0x8A, 0x4A, 0x4E, 0xA8, 0x5D,
                    0x3F, 0x23, 0x1C, 0x0B, 0x05, 0x88, 0x4B, 0xE5, 0x53, 0x5E,
                    0x40, 0x24, 0x18, 0x0D, 0x11, 0xE6, 0x30, 0xE4, 0x54, 0x59,
                    0x41, 0x25, 0x0C, 0x0E, 0x10, 0xAC, 0x31, 0x52, 0x55, 0x5A,
                    0x42, 0x26, 0x12, 0x0F, 0x36, 0x65, 0x32, 0x50, 0x56, 0x5B,
                    0x43, 0x27, 0x13, 0x33, 0x37, 0xD6, 0x28, 0x51, 0x57, 0x62,
                    0x44, 0x2D, 0x2F, 0x34, 0x38, 0xD7, 0x87, 0x4F, 0x58, 0x63
                };
            }
            else
            {
                defaultFunctionKeyValues = new byte[] {
                    0x29, 0x35, 0x2b, 0x39, 0xE1, 0xE0, 0x45, 0x2E, 0x00,
                    0x5F, 0x3A, 0x1E, 0x14, 0x04, 0x64, 0xE3, 0x46, 0x89, 0xA9,
                    0x60, 0x3B, 0x1F, 0x1A, 0x16, 0x1D, 0xE2, 0x47, 0x2a, 0x00,
                    0x61, 0x3C, 0x20, 0x08, 0x07, 0x1B, 0x8B, 0x48, 0x4C, 0xA6,
                    0x00, 0x3D, 0x21, 0x15, 0x09, 0x06, 0x2c, 0x49, 0x4D, 0xA7, 0x5C,
                    0x3E, 0x22, 0x17, 0x0A, 0x19, 0x8A, 0x4A, 0x4E, 0xA8, 0x5D,
                    0x3F, 0x23, 0x1C, 0x0B, 0x05, 0x88, 0x4B, 0xE5, 0x53, 0x5E,
                    0x40, 0x24, 0x18, 0x0D, 0x11, 0xE6, 0x30, 0xE4, 0x54, 0x59,
                    0x41, 0x25, 0x0C, 0x0E, 0x10, 0xAC, 0x31, 0x52, 0x55, 0x5A,
                    0x42, 0x26, 0x12, 0x0F, 0x36, 0x65, 0x32, 0x50, 0x56, 0x5B,
                    0x43, 0x27, 0x13, 0x33, 0x37, 0xD6, 0x28, 0x51, 0x57, 0x62,
                    0x44, 0x2D, 0x2F, 0x34, 0x38, 0xD7, 0x87, 0x4F, 0x58, 0x63
                };

            }
            matrix = _keyMatrix;
            // data starts as a copy of the default table and takes the assignments.
            // defaultFunctionKeyValues stays untouched until the loop ends, which the macro code
            // below depends on.
            byte[] data = new byte[defaultFunctionKeyValues.Length];
            Array.Copy(defaultFunctionKeyValues, data, defaultFunctionKeyValues.Length);
            KeyMatrix m = null;
            int offset;
            // Used only when no caller batch is given.
            HXCommandCollection<HXAlloyFPSCommandBase> cmdNewColl = new HXCommandCollection<HXAlloyFPSCommandBase>();
            foreach (var key in keyAssignments)
            {
                // Every assigned key needs an entry in the current matrix. A missing one makes the
                // indexer throw, which stops the call before the key-table command is added.
                m = matrix[key.Key];
                // For example, with the 104 matrix, W at (2,2) gives 2 + 20 = 22 and RCtrl at
                // (7,7) gives 7 + 70 = 77.
                offset = m.X + m.Y * 10;
                switch (key.AssignmentType)
                {
                    case AssignmentType.KeyboardFunction:
                        {
                            // alloy fps does not support function key 2 - showinglaptop for no reason
                            if (key.KeyboardFunction != KeyboardFunctionType.ShowingLaptop)
                            {
                                // A function assignment stores the enum's numeric value directly
                                // as the key byte.
                                data[offset] = (byte)key.KeyboardFunction;
                            }
                            break;
                        }
                    case AssignmentType.MouseFunction:
                        {
                            // Each listed mouse function writes its own byte; an unlisted value
                            // keeps the key's default entry.
                            switch (key.MouseFunction)
                            {
                                case MouseFunctionType.Left:
                                    data[offset] = 0xCE;
                                    break;
                                case MouseFunctionType.Right:
                                    data[offset] = 0xCF;
                                    break;
                                case MouseFunctionType.Middle:
                                    data[offset] = 0xD0;
                                    break;
                                case MouseFunctionType.Previous:
                                    data[offset] = 0xD3;
                                    break;
                                case MouseFunctionType.Forward:
                                    data[offset] = 0xD4;
                                    break;
                                case MouseFunctionType.DoubleClick:
                                    data[offset] = 0xD5;
                                    break;
                                case MouseFunctionType.ScrollUp:
                                    data[offset] = 0xD2;
                                    break;
                                case MouseFunctionType.ScrollDown:
                                    data[offset] = 0xD1;
                                    break;
                            }
                            break;
                        }
                    case AssignmentType.Multimedia:
                        {
                            // Volume and track entries get their own bytes. The microphone and
                            // MuteAll entries get 0, the same value Open and Disabled write, and
                            // an unlisted value keeps the default.
                            switch (key.Multimedia)
                            {
                                case MultimediaType.VolumeUp:
                                    data[offset] = 0xAB;
                                    break;
                                case MultimediaType.VolumeDown:
                                    data[offset] = 0xAA;
                                    break;
                                case MultimediaType.MuteVolume:
                                    data[offset] = 0xA9;
                                    break;
                                case MultimediaType.MicVolumeUp:
                                case MultimediaType.MicVolumeDown:
                                case MultimediaType.MuteMic:
                                case MultimediaType.MuteAll:
                                    data[offset] = 0;
                                    break;
                                case MultimediaType.PlayPause:
                                    data[offset] = 0xA7;
                                    break;
                                case MultimediaType.NextTrack:
                                    data[offset] = 0xA8;
                                    break;
                                case MultimediaType.PreviousTrack:
                                    data[offset] = 0xA6;
                                    break;
                            }
                        }
                        break;
                    case AssignmentType.Macro:
                        {
                            // Searches the preset's macros by ID, and the list index i becomes
                            // MacroNumber, so the numbers sent follow the macros' order in the
                            // list. An ID with no match leaves the key's default byte in place and
                            // queues nothing.
                            for (int i = 0; i < preset.Keyboard.Macros.Count; i++)
                            {
                                var macro = preset.Keyboard.Macros[i];
                                if (macro.ID.Equals(key.MacroID))
                                {
                                    // The macro case and the Win+X shortcut both write 0xB4 at the
                                    // key's slot.
                                    data[offset] = 0xB4;

                                    KeyMatrix m2 = null;
                                    foreach (var mi in macro.Items)
                                    {
                                        if (mi.Type == MacroType.Keyboard)
                                        {
                                            m2 = _keyMatrix[mi.Key];
                                            // Each keyboard step's KeyData is read from the
                                            // default table at that key's own X + Y*10 slot,
                                            // before the assignments are copied in. A macro
                                            // therefore sends keys' default values even when those
                                            // keys are reassigned. This writes into the preset's
                                            // own MacroItem objects.
                                            mi.KeyData = defaultFunctionKeyValues[m2.Y * 10 + m2.X];
                                        }
                                    }

                                    m = _keyMatrix[key.Key];

                                    var cmd = new CMDAlloyFPSSetKeyMacro();
                                    cmd.ProfileID = profileId;
                                    // PlayTimes stays 1 for Once; Repeat sets it to 0 and
                                    // HoldRepeat to 65535.
                                    cmd.PlayTimes = 1;
                                    cmd.Macro = macro;
                                    cmd.MacroNumber = i;
                                    // KeyNumber is the same X + Y*10 slot that indexes the key
                                    // table.
                                    cmd.KeyNumber = m.Y * 10 + m.X;
                                    cmd.Repeat = 1;
                                    switch (macro.PlayMode)
                                    {
                                        case MacroPlayMode.Repeat:
                                            cmd.PlayTimes = 0;
                                            break;
                                        case MacroPlayMode.HoldRepeat:
                                            cmd.PlayTimes = 65535;
                                            break;
                                        case MacroPlayMode.Once:
                                            break;
                                    }
                                    // Macro commands go to the caller's batch when there is one,
                                    // otherwise to the local collection queued at the end.
                                    if (cmdList != null)
                                    {
                                        cmdList.AddCommand(cmd);
                                    }
                                    else
                                    {
                                        cmdNewColl.AddCommand(cmd);
                                    }
                                }
                            }
                        }
                        break;
                    case AssignmentType.WindowsShortcut:
                        {
                            switch (key.WindowsShortcut)
                            {
                                case WindowsShortcutType.LaunchTaskManager:
                                    data[offset] = 0xC0;
                                    break;
                                case WindowsShortcutType.OpenSystemUtilitySettingMenu:
                                    // The 0xC1 write is replaced at once by 0xB4, so this shortcut
                                    // is stored on the keyboard as a macro key.
                                    data[offset] = 0xC1;
                                    // Replace driver behavior that driver send WIN+X to key as shortcut key.
                                    // It works best on French Office and Chinese MS Office system...
                                    data[offset] = 0xB4;
                                    m = _keyMatrix[key.Key];
                                    var cmdNew = new CMDAlloyFPSSetKeyMacro();
                                    cmdNew.ProfileID = profileId;
                                    cmdNew.PlayTimes = 1;
                                    cmdNew.Macro = new Macro();
                                    // The built-in Win+X macro takes the number just after the
                                    // preset's last macro index; with three preset macros it is 3.
                                    cmdNew.MacroNumber = preset.Keyboard.Macros.Count;
                                    cmdNew.KeyNumber = m.Y * 10 + m.X;
                                    // Four steps, each with a time of 50: LWin down, X down, X up,
                                    // LWin up.
                                    cmdNew.Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = DataActionType.SysKeyDown, Key = KeyCode.LWin, Time = 50 });
                                    cmdNew.Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = DataActionType.KeyDown, Key = KeyCode.X, Time = 50 });
                                    cmdNew.Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = DataActionType.KeyUp, Key = KeyCode.X, Time = 50 });
                                    cmdNew.Macro.Items.Add(new MacroItem() { Type = MacroType.Keyboard, Action = DataActionType.SysKeyUp, Key = KeyCode.LWin, Time = 50 });
                                    // KeyData is filled from the default table the same way as for
                                    // preset macros. With the 104 matrix, LWin reads slot 15 and X
                                    // reads slot 3 + 40 = 43.
                                    foreach (var mi in cmdNew.Macro.Items)
                                    {
                                        if (mi.Type == MacroType.Keyboard)
                                        {
                                            m = _keyMatrix[mi.Key];
                                            mi.KeyData = defaultFunctionKeyValues[m.Y * 10 + m.X];
                                        }
                                    }
                                    if (cmdList != null)
                                    {
                                        cmdList.AddCommand(cmdNew);
                                    }
                                    else
                                    {
                                        cmdNewColl.AddCommand(cmdNew);
                                    }
                                    break;
                                case WindowsShortcutType.ShowDesktop:
                                    data[offset] = 0xC2;
                                    break;
                                case WindowsShortcutType.CycleApps:
                                    data[offset] = 0xC3;
                                    break;
                                case WindowsShortcutType.SwitchApps:
                                    data[offset] = 0xC4;
                                    break;
                                case WindowsShortcutType.CloseApps:
                                    data[offset] = 0xC5;
                                    break;
                                case WindowsShortcutType.Cut:
                                    data[offset] = 0xC6;
                                    break;
                                case WindowsShortcutType.Copy:
                                    data[offset] = 0xC7;
                                    break;
                                case WindowsShortcutType.Paste:
                                    data[offset] = 0xC8;
                                    break;
                            }

                        }
                        break;
                    // Open and Disabled both write 0 at the key's slot.
                    case AssignmentType.Open:
                        data[offset] = 0;
                        break;
                    case AssignmentType.Disabled:
                        data[offset] = 0;
                        break;
                    default:
                        break;
                }
            }

            // Copies the assigned table back over the local default array, which becomes the
            // Normal table. data is then changed once more and becomes the GameMode table, so the
            // two differ only at the slot written next.
            Array.Copy(data, defaultFunctionKeyValues, defaultFunctionKeyValues.Length);


            if (preset != null)
            {
                // Zeroes LWin in the GameMode table only; LWin sits at (5,1) in both matrices, so
                // this is slot 5 + 1*10 = 15.
                m = matrix[KeyCode.LWin];
                offset = m.X + m.Y * 10;
                data[offset] = 0;
            }
            // One command carries both tables for the profile.
            var cmdNormal = new CMDAlloyFPSSetKeyMatrix();
            cmdNormal.ProfileID = profileId;
            cmdNormal.Normal = defaultFunctionKeyValues;
            cmdNormal.GameMode = data;
            if (cmdList != null)
            {
                cmdList.AddCommand(cmdNormal);
            }
            else
            {
                // Without a caller batch, the key-table command follows any macro commands in the
                // new collection, which is then queued as one unit.
                cmdNewColl.AddCommand(cmdNormal);
                base.AddCommand(cmdNewColl);
            }
        }

        /// <summary>
        /// Standalone form: passing null sends the commands out as their own queued collection.
        /// </summary>
        private void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments, byte profileId)
        {
            ApplyKeyAssignments(keyAssignments, profileId, null);
        }

        /// <summary>
        /// Public entry point. The base class handles the assignments first, then this class writes
        /// them to the current preset's profile ID.
        /// </summary>
        public override void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments)
        {
            base.ApplyKeyAssignments(keyAssignments);
            ApplyKeyAssignments(keyAssignments, CurrentPresetID);
        }

        /// <summary>
        /// Profile-info callback. It copies the game-mode and shortcut-blocking flags from the
        /// preset as 1 or 0, and the LED intensity from settings. When Preset is null it returns
        /// without touching the profile.
        /// </summary>
        private void InitProfile(HXAlloyFPSProfileInfo profile)
        {
            Preset preset = null;
            // Preset is read once under a lock on this instance, and the local copy is used from
            // then on.
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null)
            {
                return;
            }
            // These flags follow the key-assignment choice: a preset that uses base key
            // assignments also takes its game mode and blocked shortcuts from the base preset.
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }
            profile.GameMode = (byte)(preset.Keyboard.GameMode ? 1 : 0);
            profile.DisableAltTab = (byte)(preset.Keyboard.DisableAltTab ? 1 : 0);
            profile.DisableAltF4 = (byte)(preset.Keyboard.DisableAltF4 ? 1 : 0);
            profile.DisableShiftTab = (byte)(preset.Keyboard.DisableShiftTab ? 1 : 0);
            profile.DisableCtrlEsc = (byte)(preset.Keyboard.DisableCtrlEsc ? 1 : 0);
            // The intensity comes from settings, not the preset, so every profile filled through
            // this callback gets the same brightness.
            profile.LEDIntensity = (byte)Settings.Instance.KeyboardBrightness;
        }

        /// <summary>
        /// Re-sends profile 4's info and the key assignments after the base class has applied its
        /// part. It stops early when there is no preset, in upgrade mode, or when
        /// HasNewerBuiltinFirmware is true. Otherwise it clears queued lighting commands first and
        /// then queues the profile info and the assignment commands.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            // Core base setting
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
            if (SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                return;
            }
            ClearLightingCommands();
            // Profile 4's info is filled by the InitProfile callback.
            var cmdSetProfileInfo = new HXAlloyFPSSetProfileInfo(InitProfile);
            cmdSetProfileInfo.ProfileID = 4;
            AddCommand(cmdSetProfileInfo);
            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                preset = Preset.BasePreset;
            }
            // The assignments go through the public overload. The base class sees them too, and
            // the key tables are written to CurrentPresetID, not to profile 4.
            ApplyKeyAssignments(preset.Keyboard.Assignments);
        }

        /// <summary>
        /// GameMode is taken from the preset before the base class applies it. Basic settings are
        /// re-sent afterwards so the keyboard receives the new profile flags and key tables.
        /// </summary>
        public override void ApplyPreset(Preset preset)
        {
            GameMode = preset.Keyboard.GameMode;
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }

        /// <summary>
        /// Queues only a profile-4 command carrying the new intensity, after dropping queued
        /// lighting commands. The intensity is read back from Settings.Instance.KeyboardBrightness
        /// after the base call, not from the brightness argument.
        /// </summary>
        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            ClearLightingCommands();
            var led = (byte)Settings.Instance.KeyboardBrightness;
            CMDAlloyFPSSetCurrentProfile profile = new CMDAlloyFPSSetCurrentProfile();
            profile.ProfileID = 4;
            profile.EP3Enabled = true;
            profile.Intensity = led;
            // Skip is set only on this brightness command; InitDevice and PreStop send the same
            // command class without it.
            profile.Skip = true;
            AddCommand(profile);
        }

        /// <summary>
        /// Builds the key list for the 104 layout. Keys is cleared first, so repeated calls replace
        /// the list rather than add to it. Each entry is a key code followed by six numbers; within
        /// each block the fifth number stays fixed while the sixth rises. Only keys placed here are
        /// lit and forwarded: codes present only in the matrix, such as Game or the MM_ keys, get
        /// no colour and no key event.
        /// </summary>
        private void Setup104Keyboard(List<KeyMap> keys)
        {
            keys.Clear();
            keys.Add(new KeyMap(KeyCode.Escape, 14, 11, 24, 27, 0, 0));
            keys.Add(new KeyMap(KeyCode.F1, 84, 11, 25, 27, 0, 2));
            keys.Add(new KeyMap(KeyCode.F2, 119, 11, 25, 27, 0, 3));
            keys.Add(new KeyMap(KeyCode.F3, 154, 11, 25, 27, 0, 4));
            keys.Add(new KeyMap(KeyCode.F4, 189, 11, 25, 27, 0, 5));
            keys.Add(new KeyMap(KeyCode.F5, 243, 11, 24, 27, 0, 6));
            keys.Add(new KeyMap(KeyCode.F6, 278, 11, 24, 27, 0, 7));
            keys.Add(new KeyMap(KeyCode.F7, 313, 11, 24, 27, 0, 8));
            keys.Add(new KeyMap(KeyCode.F8, 347, 11, 25, 27, 0, 9));
            keys.Add(new KeyMap(KeyCode.F9, 400, 11, 25, 27, 0, 10));
            keys.Add(new KeyMap(KeyCode.F10, 435, 11, 25, 27, 0, 11));
            keys.Add(new KeyMap(KeyCode.F11, 470, 11, 25, 27, 0, 12));
            keys.Add(new KeyMap(KeyCode.F12, 505, 11, 25, 27, 0, 13));
            keys.Add(new KeyMap(KeyCode.Print, 553, 11, 24, 27, 0, 14));
            keys.Add(new KeyMap(KeyCode.Scroll, 588, 11, 24, 27, 0, 15));
            keys.Add(new KeyMap(KeyCode.Pause, 623, 11, 24, 27, 0, 16));

            keys.Add(new KeyMap(KeyCode.Tilde, 14, 58, 24, 27, 1, 0));
            keys.Add(new KeyMap(KeyCode.Digit_1, 49, 58, 24, 27, 1, 1));
            keys.Add(new KeyMap(KeyCode.Digit_2, 84, 58, 24, 27, 1, 2));
            keys.Add(new KeyMap(KeyCode.Digit_3, 119, 58, 25, 27, 1, 3));
            keys.Add(new KeyMap(KeyCode.Digit_4, 154, 58, 25, 27, 1, 4));
            keys.Add(new KeyMap(KeyCode.Digit_5, 189, 58, 25, 27, 1, 5));
            keys.Add(new KeyMap(KeyCode.Digit_6, 225, 58, 25, 27, 1, 6));
            keys.Add(new KeyMap(KeyCode.Digit_7, 260, 58, 24, 27, 1, 7));
            keys.Add(new KeyMap(KeyCode.Digit_8, 295, 58, 24, 27, 1, 8));
            keys.Add(new KeyMap(KeyCode.Digit_9, 330, 58, 24, 27, 1, 9));
            keys.Add(new KeyMap(KeyCode.Digit_0, 365, 58, 24, 27, 1, 10));
            keys.Add(new KeyMap(KeyCode.Minus, 400, 58, 24, 27, 1, 11));
            keys.Add(new KeyMap(KeyCode.Plus, 435, 58, 24, 27, 1, 12));
            keys.Add(new KeyMap(KeyCode.Backspace, 471, 58, 56, 27, 1, 13));
            keys.Add(new KeyMap(KeyCode.Insert, 553, 58, 24, 27, 1, 14));
            keys.Add(new KeyMap(KeyCode.Home, 588, 58, 24, 27, 1, 15));
            keys.Add(new KeyMap(KeyCode.PageUp, 623, 58, 24, 27, 1, 16));
            keys.Add(new KeyMap(KeyCode.NumLock, 671, 58, 24, 27, 1, 17));
            keys.Add(new KeyMap(KeyCode.Pad_Divide, 706, 58, 24, 27, 1, 18));
            keys.Add(new KeyMap(KeyCode.Pad_Multiply, 741, 58, 24, 27, 1, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Minus, 777, 58, 23, 27, 1, 20));

            keys.Add(new KeyMap(KeyCode.Tab, 14, 93, 41, 25, 2, 0));
            keys.Add(new KeyMap(KeyCode.Q, 66, 93, 25, 27, 2, 1));
            keys.Add(new KeyMap(KeyCode.W, 101, 93, 25, 27, 2, 2));
            keys.Add(new KeyMap(KeyCode.E, 137, 93, 25, 27, 2, 3));
            keys.Add(new KeyMap(KeyCode.R, 172, 93, 25, 27, 2, 4));
            keys.Add(new KeyMap(KeyCode.T, 208, 93, 24, 27, 2, 5));
            keys.Add(new KeyMap(KeyCode.Y, 243, 93, 24, 27, 2, 6));
            keys.Add(new KeyMap(KeyCode.U, 278, 93, 24, 27, 2, 7));
            keys.Add(new KeyMap(KeyCode.I, 313, 93, 24, 27, 2, 8));
            keys.Add(new KeyMap(KeyCode.O, 348, 93, 24, 27, 2, 9));
            keys.Add(new KeyMap(KeyCode.P, 383, 93, 24, 27, 2, 10));
            keys.Add(new KeyMap(KeyCode.BracketOpen, 418, 93, 24, 27, 2, 11));
            keys.Add(new KeyMap(KeyCode.BracketClose, 453, 93, 24, 27, 2, 12));
            keys.Add(new KeyMap(KeyCode.Backslash, 489, 93, 40, 27, 2, 13));
            keys.Add(new KeyMap(KeyCode.Delete, 553, 93, 24, 27, 2, 14));
            keys.Add(new KeyMap(KeyCode.End, 588, 93, 24, 27, 2, 15));
            keys.Add(new KeyMap(KeyCode.PageDown, 623, 93, 24, 27, 2, 16));
            keys.Add(new KeyMap(KeyCode.Pad_7, 671, 93, 24, 27, 2, 17));
            keys.Add(new KeyMap(KeyCode.Pad_8, 706, 93, 24, 27, 2, 18));
            keys.Add(new KeyMap(KeyCode.Pad_9, 741, 93, 24, 27, 2, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Plus, 777, 93, 23, 62, 2, 20));

            keys.Add(new KeyMap(KeyCode.Caps, 14, 128, 50, 26, 3, 0));
            keys.Add(new KeyMap(KeyCode.A, 75, 128, 24, 26, 3, 1));
            keys.Add(new KeyMap(KeyCode.S, 110, 128, 24, 26, 3, 2));
            keys.Add(new KeyMap(KeyCode.D, 146, 128, 24, 26, 3, 3));
            keys.Add(new KeyMap(KeyCode.F, 181, 128, 24, 26, 3, 4));
            keys.Add(new KeyMap(KeyCode.G, 216, 128, 24, 26, 3, 5));
            keys.Add(new KeyMap(KeyCode.H, 252, 128, 24, 26, 3, 6));
            keys.Add(new KeyMap(KeyCode.J, 287, 128, 24, 26, 3, 7));
            keys.Add(new KeyMap(KeyCode.K, 322, 128, 24, 26, 3, 8));
            keys.Add(new KeyMap(KeyCode.L, 356, 128, 24, 26, 3, 9));
            keys.Add(new KeyMap(KeyCode.Semicolon, 391, 128, 24, 26, 3, 10));
            keys.Add(new KeyMap(KeyCode.SingleQuote, 427, 128, 24, 26, 3, 11));
            // In the 104 layout, Enter sits in the fourth block with width 67, while Backslash
            // stays in the third block at width 40.
            keys.Add(new KeyMap(KeyCode.Enter, 462, 128, 67, 26, 3, 12));
            keys.Add(new KeyMap(KeyCode.Pad_4, 671, 128, 24, 27, 3, 17));
            keys.Add(new KeyMap(KeyCode.Pad_5, 707, 128, 24, 27, 3, 18));
            keys.Add(new KeyMap(KeyCode.Pad_6, 741, 128, 24, 27, 3, 19));

            // LShift is 67 wide here, and the 104 list has no K45 beside it.
            keys.Add(new KeyMap(KeyCode.LShift, 14, 163, 67, 26, 4, 0));
            keys.Add(new KeyMap(KeyCode.Z, 93, 163, 24, 26, 4, 2));
            keys.Add(new KeyMap(KeyCode.X, 128, 163, 24, 26, 4, 3));
            keys.Add(new KeyMap(KeyCode.C, 163, 163, 25, 26, 4, 4));
            keys.Add(new KeyMap(KeyCode.V, 199, 163, 24, 26, 4, 5));
            keys.Add(new KeyMap(KeyCode.B, 234, 163, 24, 26, 4, 6));
            keys.Add(new KeyMap(KeyCode.N, 269, 163, 24, 26, 4, 7));
            keys.Add(new KeyMap(KeyCode.M, 304, 163, 24, 26, 4, 8));
            keys.Add(new KeyMap(KeyCode.Comma, 339, 163, 25, 26, 4, 9));
            keys.Add(new KeyMap(KeyCode.Dot, 374, 163, 25, 27, 4, 10));
            keys.Add(new KeyMap(KeyCode.Slash, 409, 163, 25, 27, 4, 11));
            keys.Add(new KeyMap(KeyCode.RShift, 445, 163, 84, 27, 4, 13));
            keys.Add(new KeyMap(KeyCode.Up, 588, 163, 24, 27, 4, 15));
            keys.Add(new KeyMap(KeyCode.Pad_1, 671, 163, 24, 27, 4, 17));
            keys.Add(new KeyMap(KeyCode.Pad_2, 707, 163, 24, 27, 4, 18));
            keys.Add(new KeyMap(KeyCode.Pad_3, 741, 163, 24, 27, 4, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Enter, 777, 163, 23, 61, 4, 20));

            keys.Add(new KeyMap(KeyCode.LCtrl, 14, 198, 33, 25, 5, 0));
            keys.Add(new KeyMap(KeyCode.LWin, 58, 198, 33, 25, 5, 1));
            keys.Add(new KeyMap(KeyCode.LAlt, 102, 198, 33, 25, 5, 2));
            // Space is 206 wide and is the only bottom-row key between LAlt and RAlt, so the last
            // number jumps from 2 to 6 and then to 10.
            keys.Add(new KeyMap(KeyCode.Space, 147, 198, 206, 25, 5, 6));
            keys.Add(new KeyMap(KeyCode.RAlt, 365, 198, 33, 25, 5, 10));
            keys.Add(new KeyMap(KeyCode.Fn, 409, 198, 33, 25, 5, 11));
            keys.Add(new KeyMap(KeyCode.App, 454, 198, 31, 25, 5, 12));
            keys.Add(new KeyMap(KeyCode.RCtrl, 497, 198, 32, 25, 5, 13));
            keys.Add(new KeyMap(KeyCode.Left, 553, 198, 24, 27, 5, 14));
            keys.Add(new KeyMap(KeyCode.Down, 588, 198, 24, 27, 5, 15));
            keys.Add(new KeyMap(KeyCode.Right, 623, 198, 24, 27, 5, 16));
            keys.Add(new KeyMap(KeyCode.Pad_0, 672, 198, 58, 27, 5, 17));
            keys.Add(new KeyMap(KeyCode.Pad_Dot, 742, 198, 24, 27, 5, 19));


        }

        /// <summary>
        /// 105-layout key list. It matches Setup104Keyboard apart from the Enter and Backslash
        /// swap, the narrower LShift, and the added K45. Keys is cleared first here as well.
        /// </summary>
        private void Setup105Keyboard(List<KeyMap> keys)
        {
            keys.Clear();
            keys.Add(new KeyMap(KeyCode.Escape, 14, 11, 24, 27, 0, 0));
            keys.Add(new KeyMap(KeyCode.F1, 84, 11, 25, 27, 0, 2));
            keys.Add(new KeyMap(KeyCode.F2, 119, 11, 25, 27, 0, 3));
            keys.Add(new KeyMap(KeyCode.F3, 154, 11, 25, 27, 0, 4));
            keys.Add(new KeyMap(KeyCode.F4, 189, 11, 25, 27, 0, 5));
            keys.Add(new KeyMap(KeyCode.F5, 243, 11, 24, 27, 0, 6));
            keys.Add(new KeyMap(KeyCode.F6, 278, 11, 24, 27, 0, 7));
            keys.Add(new KeyMap(KeyCode.F7, 313, 11, 24, 27, 0, 8));
            keys.Add(new KeyMap(KeyCode.F8, 347, 11, 25, 27, 0, 9));
            keys.Add(new KeyMap(KeyCode.F9, 400, 11, 25, 27, 0, 10));
            keys.Add(new KeyMap(KeyCode.F10, 435, 11, 25, 27, 0, 11));
            keys.Add(new KeyMap(KeyCode.F11, 470, 11, 25, 27, 0, 12));
            keys.Add(new KeyMap(KeyCode.F12, 505, 11, 25, 27, 0, 13));
            keys.Add(new KeyMap(KeyCode.Print, 553, 11, 24, 27, 0, 14));
            keys.Add(new KeyMap(KeyCode.Scroll, 588, 11, 24, 27, 0, 15));
            keys.Add(new KeyMap(KeyCode.Pause, 623, 11, 24, 27, 0, 16));

            keys.Add(new KeyMap(KeyCode.Tilde, 14, 58, 24, 27, 1, 0));
            keys.Add(new KeyMap(KeyCode.Digit_1, 49, 58, 24, 27, 1, 1));
            keys.Add(new KeyMap(KeyCode.Digit_2, 84, 58, 24, 27, 1, 2));
            keys.Add(new KeyMap(KeyCode.Digit_3, 119, 58, 25, 27, 1, 3));
            keys.Add(new KeyMap(KeyCode.Digit_4, 154, 58, 25, 27, 1, 4));
            keys.Add(new KeyMap(KeyCode.Digit_5, 189, 58, 25, 27, 1, 5));
            keys.Add(new KeyMap(KeyCode.Digit_6, 225, 58, 25, 27, 1, 6));
            keys.Add(new KeyMap(KeyCode.Digit_7, 260, 58, 24, 27, 1, 7));
            keys.Add(new KeyMap(KeyCode.Digit_8, 295, 58, 24, 27, 1, 8));
            keys.Add(new KeyMap(KeyCode.Digit_9, 330, 58, 24, 27, 1, 9));
            keys.Add(new KeyMap(KeyCode.Digit_0, 365, 58, 24, 27, 1, 10));
            keys.Add(new KeyMap(KeyCode.Minus, 400, 58, 24, 27, 1, 11));
            keys.Add(new KeyMap(KeyCode.Plus, 435, 58, 24, 27, 1, 12));
            keys.Add(new KeyMap(KeyCode.Backspace, 471, 58, 56, 27, 1, 13));
            keys.Add(new KeyMap(KeyCode.Insert, 553, 58, 24, 27, 1, 14));
            keys.Add(new KeyMap(KeyCode.Home, 588, 58, 24, 27, 1, 15));
            keys.Add(new KeyMap(KeyCode.PageUp, 623, 58, 24, 27, 1, 16));
            keys.Add(new KeyMap(KeyCode.NumLock, 671, 58, 24, 27, 1, 17));
            keys.Add(new KeyMap(KeyCode.Pad_Divide, 706, 58, 24, 27, 1, 18));
            keys.Add(new KeyMap(KeyCode.Pad_Multiply, 741, 58, 24, 27, 1, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Minus, 777, 58, 23, 27, 1, 20));

            keys.Add(new KeyMap(KeyCode.Tab, 14, 93, 41, 25, 2, 0));
            keys.Add(new KeyMap(KeyCode.Q, 66, 93, 25, 27, 2, 1));
            keys.Add(new KeyMap(KeyCode.W, 101, 93, 25, 27, 2, 2));
            keys.Add(new KeyMap(KeyCode.E, 137, 93, 25, 27, 2, 3));
            keys.Add(new KeyMap(KeyCode.R, 172, 93, 25, 27, 2, 4));
            keys.Add(new KeyMap(KeyCode.T, 208, 93, 24, 27, 2, 5));
            keys.Add(new KeyMap(KeyCode.Y, 243, 93, 24, 27, 2, 6));
            keys.Add(new KeyMap(KeyCode.U, 278, 93, 24, 27, 2, 7));
            keys.Add(new KeyMap(KeyCode.I, 313, 93, 24, 27, 2, 8));
            keys.Add(new KeyMap(KeyCode.O, 348, 93, 24, 27, 2, 9));
            keys.Add(new KeyMap(KeyCode.P, 383, 93, 24, 27, 2, 10));
            keys.Add(new KeyMap(KeyCode.BracketOpen, 418, 93, 24, 27, 2, 11));
            keys.Add(new KeyMap(KeyCode.BracketClose, 453, 93, 24, 27, 2, 12));
            // Enter takes the third-block place, 40 wide, that Backslash has in the 104 list.
            keys.Add(new KeyMap(KeyCode.Enter, 489, 93, 40, 27, 2, 13));
            keys.Add(new KeyMap(KeyCode.Delete, 553, 93, 24, 27, 2, 14));
            keys.Add(new KeyMap(KeyCode.End, 588, 93, 24, 27, 2, 15));
            keys.Add(new KeyMap(KeyCode.PageDown, 623, 93, 24, 27, 2, 16));
            keys.Add(new KeyMap(KeyCode.Pad_7, 671, 93, 24, 27, 2, 17));
            keys.Add(new KeyMap(KeyCode.Pad_8, 706, 93, 24, 27, 2, 18));
            keys.Add(new KeyMap(KeyCode.Pad_9, 741, 93, 24, 27, 2, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Plus, 777, 93, 23, 62, 2, 20));

            keys.Add(new KeyMap(KeyCode.Caps, 14, 128, 50, 26, 3, 0));
            keys.Add(new KeyMap(KeyCode.A, 75, 128, 24, 26, 3, 1));
            keys.Add(new KeyMap(KeyCode.S, 110, 128, 24, 26, 3, 2));
            keys.Add(new KeyMap(KeyCode.D, 146, 128, 24, 26, 3, 3));
            keys.Add(new KeyMap(KeyCode.F, 181, 128, 24, 26, 3, 4));
            keys.Add(new KeyMap(KeyCode.G, 216, 128, 24, 26, 3, 5));
            keys.Add(new KeyMap(KeyCode.H, 252, 128, 24, 26, 3, 6));
            keys.Add(new KeyMap(KeyCode.J, 287, 128, 24, 26, 3, 7));
            keys.Add(new KeyMap(KeyCode.K, 322, 128, 24, 26, 3, 8));
            keys.Add(new KeyMap(KeyCode.L, 356, 128, 24, 26, 3, 9));
            keys.Add(new KeyMap(KeyCode.Semicolon, 391, 128, 24, 26, 3, 10));
            keys.Add(new KeyMap(KeyCode.SingleQuote, 427, 128, 24, 26, 3, 11));
            // Backslash moves to the fourth block at width 24, the place where the 104 list has a
            // 67-wide Enter.
            keys.Add(new KeyMap(KeyCode.Backslash, 462, 128, 24, 26, 3, 12));
            keys.Add(new KeyMap(KeyCode.Pad_4, 671, 128, 24, 27, 3, 17));
            keys.Add(new KeyMap(KeyCode.Pad_5, 707, 128, 24, 27, 3, 18));
            keys.Add(new KeyMap(KeyCode.Pad_6, 741, 128, 24, 27, 3, 19));

            // LShift narrows from 67 to 33, and K45 follows at 58.
            keys.Add(new KeyMap(KeyCode.LShift, 14, 163, 33, 26, 4, 0));
            keys.Add(new KeyMap(KeyCode.K45, 58, 163, 24, 26, 4, 1));
            keys.Add(new KeyMap(KeyCode.Z, 93, 163, 24, 26, 4, 2));
            keys.Add(new KeyMap(KeyCode.X, 128, 163, 24, 26, 4, 3));
            keys.Add(new KeyMap(KeyCode.C, 163, 163, 25, 26, 4, 4));
            keys.Add(new KeyMap(KeyCode.V, 199, 163, 24, 26, 4, 5));
            keys.Add(new KeyMap(KeyCode.B, 234, 163, 24, 26, 4, 6));
            keys.Add(new KeyMap(KeyCode.N, 269, 163, 24, 26, 4, 7));
            keys.Add(new KeyMap(KeyCode.M, 304, 163, 24, 26, 4, 8));
            keys.Add(new KeyMap(KeyCode.Comma, 339, 163, 25, 26, 4, 9));
            keys.Add(new KeyMap(KeyCode.Dot, 374, 163, 25, 27, 4, 10));
            keys.Add(new KeyMap(KeyCode.Slash, 409, 163, 25, 27, 4, 11));
            keys.Add(new KeyMap(KeyCode.RShift, 445, 163, 84, 27, 4, 13));
            keys.Add(new KeyMap(KeyCode.Up, 588, 163, 24, 27, 4, 15));
            keys.Add(new KeyMap(KeyCode.Pad_1, 671, 163, 24, 27, 4, 17));
            keys.Add(new KeyMap(KeyCode.Pad_2, 707, 163, 24, 27, 4, 18));
            keys.Add(new KeyMap(KeyCode.Pad_3, 741, 163, 24, 27, 4, 19));
            keys.Add(new KeyMap(KeyCode.Pad_Enter, 777, 163, 23, 61, 4, 20));

            keys.Add(new KeyMap(KeyCode.LCtrl, 14, 198, 33, 25, 5, 0));
            keys.Add(new KeyMap(KeyCode.LWin, 58, 198, 33, 25, 5, 1));
            keys.Add(new KeyMap(KeyCode.LAlt, 102, 198, 33, 25, 5, 2));
            keys.Add(new KeyMap(KeyCode.Space, 147, 198, 206, 25, 5, 6));
            keys.Add(new KeyMap(KeyCode.RAlt, 365, 198, 33, 25, 5, 10));
            keys.Add(new KeyMap(KeyCode.Fn, 409, 198, 33, 25, 5, 11));
            keys.Add(new KeyMap(KeyCode.App, 454, 198, 31, 25, 5, 12));
            keys.Add(new KeyMap(KeyCode.RCtrl, 497, 198, 32, 25, 5, 13));
            keys.Add(new KeyMap(KeyCode.Left, 553, 198, 24, 27, 5, 14));
            keys.Add(new KeyMap(KeyCode.Down, 588, 198, 24, 27, 5, 15));
            keys.Add(new KeyMap(KeyCode.Right, 623, 198, 24, 27, 5, 16));
            keys.Add(new KeyMap(KeyCode.Pad_0, 672, 198, 58, 27, 5, 17));
            keys.Add(new KeyMap(KeyCode.Pad_Dot, 742, 198, 24, 27, 5, 19));


        }

        /// <summary>
        /// Sends the given keys' current colours as one LED command. Each key with an LED slot
        /// writes its colour at Y*8 + X in three 144-byte arrays; keys without a slot, and unused
        /// slots, stay 0. In upgrade mode nothing is queued.
        /// </summary>
        public override void SetLightings(IList<KeyMap> keys)
        {

            byte[] rs = new byte[144];
            byte[] gs = new byte[144];
            byte[] bs = new byte[144];
            int addr = 0;
            if (UpgradeMode)
            {
                return;
            }
            // _leds is copied into a local so the whole pass uses one table.
            var leds = _leds;
            // The lock is on the list passed in, which is Keys when called from
            // RenderFrameToDevice.
            lock (keys)
            {
                foreach (var key in keys)
                {
                    KeyMatrix mat = null;
                    if (leds.ContainsKey(key.Key))
                    {
                        mat = leds[key.Key];
                    }
                    if (mat != null)
                    {
                        addr = mat.Y;
                        addr *= 8;
                        addr += mat.X;
                        // For example, in the 105 layout K45 at (4,2) lands at 2*8 + 4 = 20.
                        rs[addr] = key.Color.R;
                        gs[addr] = key.Color.G;
                        bs[addr] = key.Color.B;
                    }
                }
            }

            // Each call queues exactly one LED command carrying all three arrays.
            CMDAlloyFPSSetAPLED cmd = new CMDAlloyFPSSetAPLED();
            cmd.ColorR = rs;
            cmd.ColorG = gs;
            cmd.ColorB = bs;
            AddCommand(cmd);
        }

        /// <summary>
        /// The frame's items are not read here: after the base class runs, the colours sent come
        /// from the key colours held in Keys.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            SetLightings(Keys);
        }

        /// <summary>
        /// Resolves a decoded key report to a key. It scans the matrix for an entry at (x, y),
        /// finds the matching KeyMap in Keys, and forwards that key code and state. A state of 1
        /// also triggers the effect engine at the key's column and row. Nothing happens before a
        /// layout is loaded.
        /// </summary>
        public override async void OnKeyReceived(int x, int y, int state)
        {
            base.OnKeyReceived(x, y, state);
            var matrix = _keyMatrix;
            // Reports that arrive before SetupSimulator or InitDevice has loaded a matrix are
            // ignored.
            if (_keyMatrix == null)
            {
                return;
            }
            var enu = matrix.GetEnumerator();
            while (enu.MoveNext())
            {
                if (enu.Current.Value.X == x)
                {
                    if (enu.Current.Value.Y == y)
                    {
                        // Positions whose code has no entry in Keys, such as Game, the MM_ keys,
                        // LightEffect, Brightness, K42 or K56, are matched but not forwarded.
                        var key = Keys.FirstOrDefault(o => o.Key == enu.Current.Key);
                        if (key != null)
                        {
                            this.OnKeyReceived(key.Key, state);
                            // Only state 1 triggers the effect engine; every state is still
                            // forwarded through the key-code overload.
                            if (state == 1)
                            {
                                this.Engine.TriggerKey(key.Column, key.Row);
                            }
                        }
                        // The scan stops at the first matching position, whether or not a KeyMap
                        // was found for it.
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Outside upgrade mode, adds a command that selects profile 3 at intensity 100 with
        /// EP3Enabled off. This contrasts with the profile-4 command that InitDevice queues with
        /// EP3Enabled on.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();
            if (!UpgradeMode)
            {
                // The command is added straight to Commands under its lock rather than through
                // AddCommand.
                lock (Commands)
                {
                    CMDAlloyFPSSetCurrentProfile profile = new CMDAlloyFPSSetCurrentProfile();
                    profile.ProfileID = 3;
                    profile.Intensity = 100;
                    profile.EP3Enabled = false;
                    profile.Delay = 100;
                    Commands.Add(profile);
                }
            }
        }
        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
        }
        /// <summary>
        /// Resets every key in Keys under the list's lock, then queues an LED command whose colour
        /// arrays are not assigned here.
        /// </summary>
        public override void SetAllLEDOff()
        {
            lock (Keys)
            {
                foreach (var k in Keys)
                {
                    k.Reset();
                }
            }
            CMDAlloyFPSSetAPLED led = new CMDAlloyFPSSetAPLED();
            AddCommand(led);
        }
    }
}
