/*
 * Runs the base step and writes bytes 33, 187, 18 with Duration in byte 3. No reply is read and
 * Handler is not called.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessSetAutoShutdown : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 18;
            data[3] = Duration;

            device.SetOutputReport(data);
        }

        public byte Duration
        {
            get;
            set;
        }
    }
}
