
/*
 * Requests device information with command 0x05; once the acknowledgement matches, it reads one
 * more report and takes CountryCode from its byte 25, and on a failed check CountryCode keeps its
 * previous value.
 */
namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65GetDeviceInfo : CMDKBAlloyOrigins65Base
    {
        public byte CountryCode { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            var buffer = device.CreateBuffer();
            buffer[1] = 0x04;
            buffer[2] = 0x05;
            buffer[9] = 0x01;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, buffer[2])) return;

            buffer = device.GetFeatureReport();
            CountryCode = buffer[25];
        }
    }
}
