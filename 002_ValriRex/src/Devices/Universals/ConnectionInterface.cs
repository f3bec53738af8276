namespace ValriRex.Devices.Universals
{
    /// <summary>
    /// How a universal device is reached: by cable or through the 2.4 GHz dongle.
    /// </summary>
    public enum ConnectionInterface
    {
        Wired,
        Hz24G,
    }
}
