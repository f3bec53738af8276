using ValriRex.Common.Object.FWUpdate;

namespace ValriRex.Devices.Universals
{
    /// <summary>
    /// A universal device flashed through its vendor's FWUpdater library.
    /// </summary>
    public interface IMelrodexFirmware
    {
        string GetDllFilePath();

        string GetFirmwareBinPath(UpdateTarget target);

        string GetDevicePattern(UpdateTarget target, bool isDFU);
    }
}
