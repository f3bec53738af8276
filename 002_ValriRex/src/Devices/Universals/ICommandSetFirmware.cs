using ValriRex.Common.Updates;

namespace ValriRex.Devices.Universals
{
    /// <summary>
    /// A universal device updated through the bootloader commands of the universal command set.
    /// </summary>
    public interface ICommandSetFirmware
    {
        bool IsDFUMode();

        string GetDFUEndpoints();

        string GetFirmwareBinFile();

        FirmwareODM GetODM();

        bool IsWiredConnectionSupported();
    }
}
