/*
 * Requests dongle status through an output report, sets Connected from byte 2 of the reply input
 * report, then raises Handler.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessGetDongleStatus : CMDHSCloud2CoreWirelessBase
    {
        public bool? Connected { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            var write = device.CreateBuffer();
            write[1] = 0x82; //Dongle status
            device.SetOutputReport(write);

            byte[] bytes = device.GetInputReport();
            // With no reply, Connected keeps its previous value and Handler is not raised.
            if (bytes == null)
                return;

            Connected = bytes[2] == 1;

            Handler?.Invoke(this, null);
        }
    }
}
