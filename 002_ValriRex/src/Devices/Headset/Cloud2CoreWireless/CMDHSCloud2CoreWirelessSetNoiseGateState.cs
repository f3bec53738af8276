/*
 * Sets the noise gate with code 0x0F and byte 2 set to 1 or 0, then reads and discards one input
 * report and calls Handler. A null NoiseGateStatus returns at once.
 */
namespace ValriRex.Devices.Headset.Cloud2CoreWireless
{
    public class CMDHSCloud2CoreWirelessSetNoiseGateState : CMDHSCloud2CoreWirelessBase
    {
        public bool? NoiseGateStatus { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            if (NoiseGateStatus == null) return;

            byte[] data = device.CreateBuffer();
            data[1] = 0x0F;
            data[2] = (NoiseGateStatus != null && NoiseGateStatus.Value) ? (byte)1 : (byte)0;

            device.SetOutputReport(data);
            device.GetInputReport();
            Handler?.Invoke(this, null);
        }
    }
}
