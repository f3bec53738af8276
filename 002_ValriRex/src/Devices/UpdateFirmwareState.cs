/*
 * Stage codes for a firmware update, all within one byte's range. Declared order is not numeric:
 * PlugCase 0x80 follows PlugProduct 0xB0, and Failure 0xFE comes before SuccessAndReboot 0xFD.
 */
namespace ValriRex.Devices
{
    public enum UpdateFirmwareState
    {
        Normal = 0x00,
        EnterBootloader = 0x01,
        Updating = 0x02,
        ExitBootloader = 0x03,
        PlugAdapter = 0xA0,
        PlugProduct = 0xB0,
        PlugCase = 0x80,
        UpdatingCase = 0x90,
        PlugProductWithPic = 0xB1,
        UpdatingAdapter = 0xC0,
        OnlyUpdateAdapter = 0xC1,
        UpdatingProduct = 0xD0,
        OnlyUpdateProduct = 0xE1,
        ReplugAdapter = 0xE0,
        Failure = 0xFE,
        SuccessAndReboot = 0xFD,
        Success = 0xFF,
    }
}
