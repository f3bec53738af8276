/*
 * Serves as the abstract base for these commands. IsDongle is true only for product IDs 0x1743,
 * 0x1765 and 0x98D, and the pairing and wireless-state commands branch on it.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public abstract class CMDHSCloudAlphaWirelessBase : HXCommandBase
    {
        public bool IsDongle(SelviTecDevice device)
        {
            return device.ProductID == 0x1743 || device.ProductID == 0x1765 || device.ProductID == 0x98D;
        }
    }
}
