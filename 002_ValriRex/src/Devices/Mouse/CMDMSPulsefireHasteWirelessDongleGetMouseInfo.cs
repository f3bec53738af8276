using ValriRex.Common;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Asks the dongle which mouse is paired to it (0x50, sub-command 0x01): the mouse product ID
    /// in bytes 0x05..0x06 and its firmware as decimal digits in bytes 0x09..0x0C, as in
    /// GetProfileData. Without a reply MouseFirmware stays 0, which means unknown.
    /// </summary>
    public class CMDMSPulsefireHasteWirelessDongleGetMouseInfo : CMDMSPulsefireHasteWirelessBase
    {
        public ushort MouseProductID { get; set; }

        public int MouseFirmware { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] request = new byte[65];
            request[0x01] = 0x50;
            request[0x02] = 0x01;

            byte[] resp = Execute(device, request, true);
            if (resp == null)
            {
                Logger.WriteLine("Pulsefire Haste Wireless: Could not obtain the mouse info from the dongle.");
                return;
            }

            MouseProductID = Utils.BytesToUShort(resp, 0x05);
            MouseFirmware = resp[0x09];
            MouseFirmware += resp[0x0a] * 10;
            MouseFirmware += resp[0x0b] * 100;
            MouseFirmware += resp[0x0c] * 1000;
        }
    }
}
