/*
 * Runs the base step and writes bytes 33, 187, 21 with byte 3 set to 1 when Muted and 0 otherwise.
 * No reply is read.
 */
namespace ValriRex.Devices.Headset.CloudAlphaWireless
{
    public class CMDHSCloudAlphaWirelessSetMicMute : CMDHSCloudAlphaWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            byte[] data = device.CreateBuffer();
            data[0] = 33;
            data[1] = 187;
            data[2] = 21;
            if (Muted)
            {
                data[3] = 1;
            }
            else
            {
                data[3] = 0;
            }

            device.SetOutputReport(data);
        }

        /// <summary>
        /// Muted is a plain bool, so an instance left unset sends 0.
        /// </summary>
        public bool Muted
        {
            get;
            set;
        }
    }
}
