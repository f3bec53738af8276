namespace ValriRex.Updaters
{
    /// <summary>
    /// Which parts of a wireless headset an update flashes.
    /// </summary>
    public enum UpdateMode
    {
        DongleOnly,
        HeadsetOnly,
        Both,
    }
}
