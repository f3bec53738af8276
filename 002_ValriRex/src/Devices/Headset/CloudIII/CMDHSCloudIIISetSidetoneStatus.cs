/*
 * Sets sidetone through feature reports, with the target state fixed by the constructor. Turning
 * on first reads a state byte and, unless it is 0xF0, sends two setup writes; then every call
 * writes code 0x86 with 1 or 0. Each write is bracketed by RequestAck before and WaitAck after.
 */
namespace ValriRex.Devices.Headset.CloudIII
{
    class CMDHSCloudIIISetSidetoneStatus : CMDHSCloudIIIBase
    {
        private bool _isOn = false;
        public CMDHSCloudIIISetSidetoneStatus(bool isOn)
        {
            _isOn = isOn;
        }
        public override void Execute(SelviTecDevice device)
        {
            if (_isOn == true)
            {
                byte[] data = device.CreateBuffer();
                data[1] = 5;

                device.RequestAck();
                device.SetFeatureReport(data);
                device.WaitAck();

                // The read uses byte 0 of the created buffer as its argument, and the check looks
                // at byte 2 of what comes back.
                data = device.GetFeatureReport(data[0]);

                // Only when byte 2 is not 0xF0 are codes 0x85 with 0xF0 and 0x87 with 0x01 sent,
                // in that order.
                if (data[2] != 0xF0)
                {
                    data = device.CreateBuffer();

                    data[1] = 0x85;
                    data[2] = 0xF0;

                    device.RequestAck();
                    device.SetFeatureReport(data);
                    device.WaitAck();

                    data = device.CreateBuffer();
                    data[1] = 0x87;
                    data[2] = 0x01;

                    device.RequestAck();
                    device.SetFeatureReport(data);
                    device.WaitAck();
                }
            }

            // This write runs for both states. Turning off skips the check above and sends only
            // this report, with byte 2 set to 0.
            byte[] b = device.CreateBuffer();

            b[1] = 0x86;
            b[2] = (_isOn == true) ? (byte)0x01 : (byte)0x00;

            device.RequestAck();
            device.SetFeatureReport(b);
            device.WaitAck();
        }
    }
}
