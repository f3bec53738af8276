namespace ValriRex.Model
{
    public enum PlaybackOption
    {
        /// <summary>
        /// Once is 0, the value a default PlaybackOption takes.
        /// </summary>
        Once,
        Repeat,
        Toggle
    }
}
