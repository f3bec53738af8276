/*
 * Callback type carrying a device model, an UpdateFirmwareState stage and an integer progress
 * value.
 */
namespace  ValriRex.Devices
{
    public delegate void FirmwareProgressHandler(SelviTecDeviceModel model, UpdateFirmwareState state,int progress);
}
