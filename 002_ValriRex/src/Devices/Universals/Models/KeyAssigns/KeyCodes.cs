namespace ValriRex.Devices.Universals.Models.KeyAssigns
{
    /// <summary>
    /// HID keyboard usages, the same numbers KeyCode uses, so a KeyCode casts straight to it.
    /// </summary>
    public enum KeyboardKeyCodes : byte
    {
        C = 0x06,
        D = 0x07,
        V = 0x19,
        X = 0x1B,
        Z = 0x1D,
        ESC = 0x29,
        Tab = 0x2B,
        F4 = 0x3D,
        LeftCtrl = 0xE0,
        LeftShift = 0xE1,
        LeftAlt = 0xE2,
        LeftWin = 0xE3,
    }

    /// <summary>
    /// One bit per button, as in the key-press notification mask. As a wheel destination,
    /// LeftButton (1) scrolls up and 0xFF scrolls down.
    /// </summary>
    public enum MouseKeyCodes : byte
    {
        LeftButton = 0b0000_0001,
        RightButton = 0b0000_0010,
        MiddleButton = 0b0000_0100,
        BackButton = 0b0000_1000,
        ForwardButton = 0b0001_0000,
        DpiButton = 0b0010_0000,
    }

    /// <summary>
    /// Low byte of the HID consumer usage; ExtensionMethods.ToBytes adds the high byte.
    /// </summary>
    public enum ConsumerKeyCodes : byte
    {
        Power = 0x30,
        Sleep = 0x32,
        Wakeup = 0x33,
        MediaNext = 0xB5,
        MediaPrev = 0xB6,
        MediaStop = 0xB7,
        MediaPlay = 0xCD,
        VolumeMute = 0xE2,
        VolumeAdd = 0xE9,
        VolumeSub = 0xEA,
        Media = 0x83,
        Mail = 0x8A,
        Calculator = 0x92,
        Computer = 0x94,
        Search = 0x21,
        Web = 0x23,
        WebBack = 0x24,
        WebForward = 0x25,
        Refresh = 0x27,
        Favorite = 0x2A,
    }

    public enum ExtraKeyCodes : byte
    {
        Disable,
        DpiCycleUp,
        DpiAdd,
        DpiSub,
    }

    /// <summary>
    /// Byte 0 of a key definition record.
    /// </summary>
    public enum KeyDestinationFunction : byte
    {
        Default,
        Keyboard,
        Mouse,
        ConsumerKey,
        Extra,
    }

    public enum MouseSection : byte
    {
        SingleClick,
        Wheel,
    }

    /// <summary>
    /// Wheel sources, with the same up/down values the wheel destinations use.
    /// </summary>
    public enum MouseWheels : byte
    {
        ScrollUp = 0x01,
        ScrollDown = 0xFF,
    }
}
