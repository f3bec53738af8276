using ValriRex.Common.Updates;

namespace ValriRex.Devices.Universals
{
    /// <summary>
    /// A universal device whose bootloader takes the Bootloader*CMD command set.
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
