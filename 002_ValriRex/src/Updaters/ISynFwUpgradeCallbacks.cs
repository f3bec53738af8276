namespace ValriRex.Updaters
{
    /// <summary>
    /// Receives the progress of a SynaCapeUpdater upgrade, 0 to 100.
    /// </summary>
    public interface ISynFwUpgradeCallbacks
    {
        void OnSynaProgress(short nProgress);
    }
}
