namespace ValriRex.Common
{
    public enum ColorType
    {
        Solid,
        Gradiential,
        TwoSolid
    }
}
