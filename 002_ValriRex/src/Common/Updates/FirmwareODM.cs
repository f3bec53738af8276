namespace ValriRex.Common.Updates
{
    /// <summary>
    /// Who made a universal device's firmware, which decides how its image is handled.
    /// </summary>
    public enum FirmwareODM
    {
        InHouse,
        HeatMoving,
    }
}
