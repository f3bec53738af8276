namespace ValriRex.Updaters.Universals
{
    /// <summary>
    /// One way of flashing a universal device. Start returns true only when the device confirmed
    /// the update.
    /// </summary>
    interface IUniversalStrategy
    {
        bool Start();
    }
}
