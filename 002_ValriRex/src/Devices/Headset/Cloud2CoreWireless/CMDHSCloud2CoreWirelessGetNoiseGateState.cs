/*
 * Sends code 0x8D and sets IsOn to true only when reply byte 2 is 1; with no reply IsOn stays null
 * and Handler is skipped, otherwise Handler gets null.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessGetNoiseGateState : CMDHSCloud2CoreWirelessBase
    {
        public bool? IsOn { get; private set;  }

        public override void Execute(SelviTecDevice device)
        {
            byte[] data = device.CreateBuffer();

            data[1] = 0x8D;

            device.SetOutputReport(data);

            byte[] returnedData = device.GetInputReport();
            if (returnedData == null) return;

            IsOn = returnedData[2] == 1;

            Handler?.Invoke(this, null);
        }
    }
}
