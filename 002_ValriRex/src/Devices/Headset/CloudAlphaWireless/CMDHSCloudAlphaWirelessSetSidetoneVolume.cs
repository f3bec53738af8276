/*
 * Runs the base step and writes bytes 33, 187, 17 with Volume in byte 3. No reply is read.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessSetSidetoneVolume : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 17;
            // No clamping is done, and the cast keeps the low 8 bits, so -1 goes out as 0xFF and
            // 300 as 44.
            data[3] = (byte)Volume;

            device.SetOutputReport(data);
        }

        public int Volume
        {
            get;
            set;
        }
    }
}
