/*
 * Reads the sidetone volume with code 0x88 and decodes reply byte 2 as a signed level from -5 to
 * 5, then calls Handler with null.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessGetSidetoneVolume : CMDHSCloud2CoreWirelessBase
    {
        public int? Volume { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x88;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData == null) return;

            // The OR with -256 sign-extends bytes 0xFB to 0xFF, so 0xFB gives -5 and 0xFF gives
            // -1. Bytes 0 to 5 pass through, and 6 to 0xFA become 0.
            if ((int)returnedData[2] >= 0xFB)
            {
                Volume = (int)returnedData[2] | -256;
            }
            else if ((int)returnedData[2] >= 0 && (int)returnedData[2] <= 5)
            {
                Volume = (int)returnedData[2];
            }
            else
            {
                Volume = 0;
            }

            Handler?.Invoke(this, null);
        }
    }
}
