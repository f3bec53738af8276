namespace ValriRex.Model
{
    public enum OpenType
    {
        /// <summary>
        /// None is 0, the value an unset OpenType field holds.
        /// </summary>
        None = 0,
        Website,
        Application
    }
}
