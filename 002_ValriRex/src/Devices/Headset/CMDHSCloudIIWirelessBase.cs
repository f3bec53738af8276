/*
 * Common base for these headset commands; IsDongle compares a device's product ID with the
 * headset's product ID.
 */
namespace ValriRex.Devices.Headset
{
    public abstract class CMDHSCloudIIWirelessBase : HXCommandBase
    {
        public bool IsDongle(SelviTecDevice device)
        {
            return device.ProductID == (ushort)Common.ProductId.Headset_CloudIIWireless;
        }
    }
}
