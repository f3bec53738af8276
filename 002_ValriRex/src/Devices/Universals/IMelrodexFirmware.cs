using ValriRex.Common.Object.FWUpdate;

namespace ValriRex.Devices.Universals
{
    /// <summary>
    /// A universal device updated through the vendor's native updater library.
    /// </summary>
    public interface IMelrodexFirmware
    {
        string GetDllFilePath();

        string GetFirmwareBinPath(UpdateTarget target);

        string GetDevicePattern(UpdateTarget target, bool isDFU);
    }
}
