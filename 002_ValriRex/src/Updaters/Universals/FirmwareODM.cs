namespace ValriRex.Common.Updates
{
    /// <summary>
    /// Who made the firmware of a command-set device.
    /// </summary>
    public enum FirmwareODM
    {
        InHouse,
        HeatMoving,
    }
}
