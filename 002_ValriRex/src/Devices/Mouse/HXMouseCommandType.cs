using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Each Get code is its Set code plus 128, e.g. GetLED is 0x84. RaidSetLED (0x0A) has no Get.
    /// </summary>
    public enum HXMouseCommandType : byte
    {
        SetProfileData = 0x01,
        GetProfileData = 0x01 + 128,

        /// <summary>
        /// Enables the notification endpoint (EP3); it has no Get.
        /// </summary>
        SetEP3 = 0x02,

        ApplyProfile = 0x03,
        GetProfile = 0x03 + 128,

        SetLED = 0x04,
        GetLED = 0x04 + 128,

        SetMacro = 0x05,

        /// <summary>
        /// Raid set LED
        /// </summary>
        RaidSetLED = 0x0A

    }
}
