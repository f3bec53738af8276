namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// Products as the built-in firmware tables key them: vendor id in the high word, product id in
    /// the low word.
    /// </summary>
    public enum ProductModel : uint
    {
        Headset_CloudIIWireless = 0x09511718,
    }
}
