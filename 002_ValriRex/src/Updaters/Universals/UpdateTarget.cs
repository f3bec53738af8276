namespace ValriRex.Common.Object.FWUpdate
{
    /// <summary>
    /// The part of a universal wireless device that an image is for.
    /// </summary>
    public enum UpdateTarget
    {
        Mouse,
        Product,
    }
}
