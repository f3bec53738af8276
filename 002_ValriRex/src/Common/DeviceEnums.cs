/*
 * Enumerations for key and button codes, mouse buttons, recognized games, device modes and remote
 * headset models. KeyCode puts several numbering blocks in one int-backed enum: single keys below
 * 256, mouse and headset buttons from 512, and Fn-layer keys from 4112, with some values shared.
 * MouseButton uses its own small numbers, so a direct cast to KeyCode does not land on the
 * matching member.
 */
using System;

namespace ValriRex.Common
{
    public enum KeyCode
    {
        /// <summary>
        /// Void is 0, the default of an unset KeyCode, and no member takes 1 to 3. Letters
        /// therefore start at 4, and a letter's alphabet index is its value minus 4 (C = 6 gives
        /// 2).
        /// </summary>
        Void = 0,
        A = 4,
        B = 5,
        C = 6,
        D = 7,
        E = 8,
        F = 9,
        G = 10,
        H = 11,
        I = 12,
        J = 13,
        K = 14,
        L = 15,
        M = 16,
        N = 17,
        O = 18,
        P = 19,
        Q = 20,
        R = 21,
        S = 22,
        T = 23,
        U = 24,
        V = 25,
        W = 26,
        X = 27,
        Y = 28,
        Z = 29,
        Digit_1 = 30,
        Digit_2 = 31,
        Digit_3 = 32,
        Digit_4 = 33,
        Digit_5 = 34,
        Digit_6 = 35,
        Digit_7 = 36,
        Digit_8 = 37,
        Digit_9 = 38,
        Digit_0 = 39,
        Enter = 40,
        Escape = 41,
        Backspace = 42,
        Tab = 43,
        Space = 44,
        Minus = 45,
        Plus = 46,
        BracketOpen = 47,
        BracketClose = 48,
        Backslash = 49,
        /// <summary>
        /// K42 keeps its place in the plain run at 50, but Fn_K42 is not at the matching spot in
        /// the Fn run; it is appended at 4186.
        /// </summary>
        K42 = 50,
        Semicolon = 51,
        SingleQuote = 52,
        Tilde = 53,
        Comma = 54,
        Dot = 55,
        Slash = 56,
        Caps = 57,
        F1 = 58,
        F2 = 59,
        F3 = 60,
        F4 = 61,
        F5 = 62,
        F6 = 63,
        F7 = 64,
        F8 = 65,
        F9 = 66,
        F10 = 67,
        F11 = 68,
        F12 = 69,
        Print = 70,
        Scroll = 71,
        Pause = 72,
        Insert = 73,
        Home = 74,
        PageUp = 75,
        Delete = 76,
        End = 77,
        PageDown = 78,
        Right = 79,
        Left = 80,
        Down = 81,
        Up = 82,
        NumLock = 83,
        Pad_Divide = 84,
        Pad_Multiply = 85,
        Pad_Minus = 86,
        Pad_Plus = 87,
        Pad_Enter = 88,
        Pad_1 = 89,
        Pad_2 = 90,
        Pad_3 = 91,
        Pad_4 = 92,
        Pad_5 = 93,
        Pad_6 = 94,
        Pad_7 = 95,
        Pad_8 = 96,
        Pad_9 = 97,
        Pad_0 = 98,
        Pad_Dot = 99,
        K45 = 100,
        App = 101,
        KeyboardPower = 102,
        Pad_Equal = 103,
        F13 = 104,
        F14 = 105,
        F15 = 106,
        F16 = 107,
        F17 = 108,
        F18 = 109,
        F19 = 110,
        F20 = 111,
        F21 = 112,
        F22 = 113,
        F23 = 114,
        F24 = 115,
        /// <summary>
        /// This block is out of value order: K133 is 136 and K14 is 137, yet both are listed after
        /// K131 at 139. Enum.GetValues sorts by value, not by declaration.
        /// </summary>
        K56 = 135,
        K132 = 138,
        K131 = 139,
        K133 = 136,
        K14 = 137,
        K151 = 144,
        K150 = 145,
        /// <summary>
        /// Modifiers run from 224 to 231, left side first, in Ctrl, Shift, Alt, Win order, so each
        /// right modifier is its left one plus 4 (LAlt 226 + 4 = RAlt 230).
        /// </summary>
        LCtrl = 224,
        LShift = 225,
        LAlt = 226,
        LWin = 227,
        RCtrl = 228,
        RShift = 229,
        RAlt = 230,
        RWin = 231,

        /// <summary>
        /// The MM_ block is declared after the modifiers but has lower values; no member takes 172,
        /// between MM_VolumeUp 171 and Profile1 173.
        /// </summary>
        MM_OpenPlayer = 164,
        MM_Stop = 165,
        MM_PrevTrack = 166,
        MM_PlayOrPause = 167,
        MM_NextTrack = 168,
        MM_Mute = 169,
        MM_VolumeDown = 170,
        MM_VolumeUp = 171,
        Profile1 = 173,
        Profile2 = 174,
        Profile3 = 175,
        MR_RecordMacro = 179,
        Macro_Key = 180,
        Six_N_Change = 181,
        LedIntensityUp = 182,
        LedIntensityDown = 183,
        Launch = 184,
        Win_Lock = 185,
        Timer = 186,
        Brightness = 187,
        LightEffect = 188,
        Game = 189,

        WS_TaskManager = 192,
        WS_OpenSystem = 193,
        WS_ShowDesktop = 194,
        WS_CycleApps = 195,
        WS_SwitchApps = 196,
        WS_CloseApps = 197,
        WS_Cut = 198,
        WS_Copy = 199,
        WS_Paste = 200,

        MouseLeftClick = 206,
        MouseRightClick = 207,
        MouseWheel = 208,
        MouseScrollDown = 209,
        MouseScrollUp = 210,
        MouseBackward = 211,
        MouseForward = 212,
        MouseDoubleClick = 213,


        /// <summary>
        /// TopLed numbers skip 206–215, 221 and 224–233, ranges that include the mouse actions and
        /// modifiers. TopLedN therefore cannot be computed as TopLed1 + N − 1: TopLed13 is 234, not
        /// 213.
        /// </summary>
        TopLed1 = 201,
        TopLed2 = 202,
        TopLed3 = 203,
        TopLed4 = 204,
        TopLed5 = 205,
        TopLed6 = 216,
        TopLed7 = 217,
        TopLed8 = 218,
        TopLed9 = 219,
        TopLed10 = 220,
        TopLed11 = 222,
        TopLed12 = 223,
        TopLed13 = 234,
        TopLed14 = 235,
        TopLed15 = 236,
        TopLed16 = 237,
        TopLed17 = 238,
        TopLed18 = 239,
        TopLed19 = 240,
        TopLed20 = 241,
        TopLed21 = 242,
        TopLed22 = 243,
        TopLed23 = 244,
        TopLed24 = 245,
        TopLed25 = 246,
        TopLed26 = 247,
        TopLed27 = 248,
        TopLed28 = 249,
        TopLed29 = 250,
        TopLed30 = 251,
        TopLed31 = 252,
        TopLed32 = 253,
        /// <summary>
        /// TopLogo (384) is the first value above 255, so it and every code from 512 up need more
        /// than one byte. Fn takes 255, the largest value that fits in one.
        /// </summary>
        TopLogo = 384,
        Fn = 255,

        //The key code of mouse and other device
        MouseButtonLeft = 512,
        MouseButtonRight = 513,
        MouseButtonMiddle = 514,
        MouseButtonBack = 515,
        MouseButtonForward = 516,
        MouseButton6 = 517,
        MouseButton7 = 518,
        MouseButton8 = 519,
        MouseButtonDPI = 520,
        MouseButtonLiltL = 521,
        MouseButtonLiltR = 522,
        MouseButtonDPIPlus = 523,
        MouseButtonDPIMinus = 524,

        /// <summary>
        /// Mouse macro slots count from the left button: a button's slot is its offset from
        /// Macro_1.
        /// </summary>
        Macro_1 = MouseButtonLeft,

        /// <summary>
        /// HeadsetButton1 to 5 reuse 512 to 516, the same values as MouseButtonLeft through
        /// MouseButtonForward and Macro_1. A switch therefore cannot list both names as separate
        /// cases, and ToString may return either name for such a value.
        /// </summary>
        HeadsetButton1 = 512,
        HeadsetButton2 = 513,
        HeadsetButton3 = 514,
        HeadsetButton4 = 515,
        HeadsetButton5 = 516,


        /// <summary>
        /// Fn-layer codes form one dense run from 4112 with no fixed offset from the plain codes.
        /// Fn_A − A is 4108, but Fn_Semicolon − Semicolon is 4107, because no K42 member sits
        /// between Fn_Backslash and Fn_Semicolon.
        /// </summary>
        Fn_A = 4112,
        Fn_B = 4113,
        Fn_C = 4114,
        Fn_D = 4115,
        Fn_E = 4116,
        Fn_F = 4117,
        Fn_G = 4118,
        Fn_H = 4119,
        Fn_I = 4120,
        Fn_J = 4121,
        Fn_K = 4122,
        Fn_L = 4123,
        Fn_M = 4124,
        Fn_N = 4125,
        Fn_O = 4126,
        Fn_P = 4127,
        Fn_Q = 4128,
        Fn_R = 4129,
        Fn_S = 4130,
        Fn_T = 4131,
        Fn_U = 4132,
        Fn_V = 4133,
        Fn_W = 4134,
        Fn_X = 4135,
        Fn_Y = 4136,
        Fn_Z = 4137,
        Fn_Digit_1 = 4138,
        Fn_Digit_2 = 4139,
        Fn_Digit_3 = 4140,
        Fn_Digit_4 = 4141,
        Fn_Digit_5 = 4142,
        Fn_Digit_6 = 4143,
        Fn_Digit_7 = 4144,
        Fn_Digit_8 = 4145,
        Fn_Digit_9 = 4146,
        Fn_Digit_0 = 4147,
        Fn_Enter = 4148,
        Fn_Escape = 4149,
        Fn_Backspace = 4150,
        Fn_Tab = 4151,
        Fn_Space = 4152,
        Fn_Minus = 4153,
        Fn_Plus = 4154,
        Fn_BracketOpen = 4155,
        Fn_BracketClose = 4156,
        Fn_Backslash = 4157,
        Fn_Semicolon = 4158,
        Fn_SingleQuote = 4159,
        Fn_Tilde = 4160,
        Fn_Comma = 4161,
        Fn_Dot = 4162,
        Fn_Slash = 4163,
        Fn_Caps = 4164,
        /// <summary>
        /// The Fn run has no F1 to F12 members, so Fn_Print follows Fn_Caps directly and its offset
        /// from Print drops to 4095 (4165 − 70).
        /// </summary>
        Fn_Print = 4165,
        Fn_Scroll = 4166,
        Fn_Pause = 4167,
        Fn_Insert = 4168,
        Fn_Home = 4169,
        Fn_PageUp = 4170,
        Fn_Delete = 4171,
        Fn_End = 4172,
        Fn_PageDown = 4173,
        Fn_Right = 4174,
        Fn_Left = 4175,
        Fn_Down = 4176,
        Fn_Up = 4177,
        Fn_LCtrl = 4178,
        Fn_LShift = 4179,
        Fn_LAlt = 4180,
        Fn_LWin = 4181,
        Fn_RCtrl = 4182,
        Fn_RShift = 4183,
        Fn_RAlt = 4184,
        Fn_RWin = 4185,

        Fn_K42 = 4186,
        Fn_K45 = 4187


    }

    /// <summary>
    /// Numbered by position from None = 0. From Left to TiltR, adding 511 gives the KeyCode member
    /// in the same position (Left 1 → MouseButtonLeft 512, TiltR 11 → MouseButtonLiltR 522).
    /// </summary>
    public enum MouseButton
    {
        None,
        Left,
        Right,
        Middle,
        Previous,
        Forward,
        Button6,
        Button7,
        Button8,
        DPI,
        /// <summary>
        /// Key scroll to left
        /// </summary>
        TiltL,
        /// <summary>
        /// Key scroll to right
        /// </summary>
        TiltR,
    }



    /// <summary>
    /// Games take 0x01 to 0x08 in sequence, while FakeGame (1000) and DSP_OFF (2000) lie far
    /// outside, so a range check on 1 to 8 leaves those two out.
    /// </summary>
    public enum KnownGames
    {
        Unknown = 0x00,
        ApexLegends = 0x01,
        Fornite = 0x02,
        PUBG = 0x03,
        BlackOps4 = 0x04,
        CSGO = 0x05,
        Overwatch = 0x06,
        RainbowSixSiege = 0x07,
        ModernWarfare = 0x08,
        FakeGame = 1000,
        DSP_OFF = 2000,

    }

    /// <summary>
    /// The nonzero values are single bits, but the enum has no [Flags] attribute, so ToString of a
    /// combination such as 0x05 prints the number instead of member names.
    /// </summary>
    public enum DeviceMode
    {
        Preview = 0x00, // Default mode for all devices
        EffectDesign = 0x01, // Only overall static color effects mode & full color animation mode for all devices
        EffectDesignPainter = 0x02,// Only ayafushi/painter mode. Be compatible with old ayafushi brush
        KeyAssignment = 0x04, //Only support keyboard key reassignment
        MouseDPI = 0x08
    }

    /// <summary>
    /// Remote_Headset_CloudIIWireless is 0x6A (106) and Remote_Headset_Cloud2CoreWirelessTread is
    /// 0x71 (113).
    /// SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread gets the same number from its position
    /// after Headset_CloudFlightS = 0x64.
    /// </summary>
    public enum SelviTecRemoteDeviceModel
    {
        Unknown = 0x00,

        Remote_Headset_CloudIIWireless = 0x6A,

        Remote_Headset_Cloud2CoreWirelessTread = 0x71,


    }
}
