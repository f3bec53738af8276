namespace ValriRex.Model.Headset
{
    public enum HeadsetDSPMode
    {
        /// <summary>
        /// None is 0, so an unset HeadsetDSPMode reads as None.
        /// </summary>
        None = 0,
        Synaptics71
    }
}
