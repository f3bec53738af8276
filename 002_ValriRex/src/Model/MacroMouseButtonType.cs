namespace ValriRex.Model
{
    /// <summary>
    /// The extra-button bits in the high word of an X-button MacroItem.Data.
    /// </summary>
    public enum MacroMouseButtonType : uint
    {
        Button4 = 0x10000,
        Button5 = 0x20000,
    }
}
