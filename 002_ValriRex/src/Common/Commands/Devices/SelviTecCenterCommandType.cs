/*
 * Commands at the device-center level, covering device loading and removal, firmware, drivers and
 * OSD data. Only None has an explicit value, so position sets every number: SendOsdData is 16 and
 * UninstallDTSDrivers 18.
 */
namespace ValriRex.Common.Commands.Devices
{
    public enum SelviTecCenterCommandType
    {
        None = 0,
        RemoveDevice,
        HasNewerBuiltinFirmware,
        ScanUnloadedDevices,
        ReloadDevice,
        SetUpgradeMode,
        LoadAllDevices,
        UpdateFirmwareStatus,
        ApplyPresetToAllDevices_Args,
        ClearDeviceNames,
        SetCurrentDevice,
        UpdateFirmware,
        AddVirtualDevice_Args,
        AddVirtualMemory_Args,
        InstallDrivers,
        UpdateDriverInstallationProgress,

        // OSD Related Commands.
        SendOsdData,
        SendResetOsdData,
        UninstallDTSDrivers
    }
}
