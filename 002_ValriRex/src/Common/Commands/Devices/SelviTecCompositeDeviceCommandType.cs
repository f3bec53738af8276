/*
 * Composite-device operations with fixed codes 1 to 5. No member is 0, so the default value of
 * this enum matches no name.
 */
namespace ValriRex.Common.Commands.Devices
{
    public enum SelviTecCompositeDeviceCommandType
    {
        CreateCompositeDevice = 1,
        DismissCompositeDevice = 2,
        AddDevice = 3,
        RemoveDevice = 4,
        SetCenterDevice = 5
    }
}
