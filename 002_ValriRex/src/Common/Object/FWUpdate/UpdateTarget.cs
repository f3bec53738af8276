namespace ValriRex.Common.Object.FWUpdate
{
    /// <summary>
    /// Which part of a wireless universal device an update is for: the mouse or the product
    /// (dongle).
    /// </summary>
    public enum UpdateTarget
    {
        Mouse,
        Product,
    }
}
