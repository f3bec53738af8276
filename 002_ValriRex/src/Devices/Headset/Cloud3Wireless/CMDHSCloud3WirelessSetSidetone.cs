/*
 * Writes sidetone on or off with code 0x01, where byte 2 is 1 or 0. A null IsOn sends nothing, and
 * no reply is read and no Handler is called.
 */
namespace ValriRex.Devices.Headset.Cloud3Wireless
{
    public class CMDHSCloud3WirelessSetSidetone : CMDHSCloud3WirelessBase
    {
        public bool? IsOn { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            if (IsOn == null) return;

            byte[] data = device.CreateBuffer();

            data[1] = 0x01;
            data[2] = (IsOn != null && IsOn.Value) ? (byte)1 : (byte)0;

            device.SetOutputReport(data);
        }
    }
}
