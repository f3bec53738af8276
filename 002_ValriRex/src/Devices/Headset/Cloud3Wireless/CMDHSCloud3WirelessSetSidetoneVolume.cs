/*
 * Clamps Volume to -5..5, storing the clamped value back, and writes it with code 0x05. The byte
 * cast turns -5 into 0xFB. A null Volume returns before anything is sent, and no reply is read.
 */
namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    public class CMDHSCloud3WirelessSetSidetoneVolume : CMDHSCloud3WirelessBase
    {
        public int? Volume { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            if (Volume == null) return;
            if (Volume.Value > 0x05) Volume = 0x05;
            if (Volume.Value < -5) Volume = -5;

            byte[] data = device.CreateBuffer();

            data[1] = 0x05;
            data[2] = (byte)Volume.Value;

            device.SetOutputReport(data);
        }
    }
}
