namespace ValriRex.Model
{
    public enum MacroPlayMode
    {
        /// <summary>
        /// Members take 0, 1 and 2 in order, so inserting one renumbers the rest.
        /// </summary>
        Once,
        Repeat,
        HoldRepeat
    }
}
