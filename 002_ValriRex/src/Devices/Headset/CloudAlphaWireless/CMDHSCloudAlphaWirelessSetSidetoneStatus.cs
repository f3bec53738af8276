/*
 * Runs the base step and writes bytes 33, 187, 16 with byte 3 set to 1 when On and 0 otherwise. No
 * reply is read and Handler is not called.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessSetSidetoneStatus : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 16;
            if (On == true)
            {
                data[3] = 1;
            }
            else
            {
                data[3] = 0;
            }

            device.SetOutputReport(data);
        }

        public bool On
        {
            get;
            set;
        }
    }
}
