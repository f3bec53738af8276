namespace ValriRex.Common.Universls
{
    /// <summary>
    /// Sensor angle tuning. Only zero degrees is used.
    /// </summary>
    public enum AngleTunes
    {
        ZeroDegree = 0,
    }
}
