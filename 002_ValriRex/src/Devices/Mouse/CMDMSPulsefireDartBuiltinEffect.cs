/*
 * Sends one output report with report ID 0xD2, then reads the input report with that ID and
 * ignores it. This uses a single attempt rather than the base class's ten-try Execute.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Selects the onboard effect (0xD2, sub-command 0x20) with its two colours, brightness and
    /// speed.
    /// </summary>
    public class CMDMSPulsefireDartBuiltinEffect : CMDMSPulsefireDartBase
    {
        public Color Color1 { get; set; }

        public Color Color2 { get; set; }

        public byte Brightness { get; set; }

        public byte EffectType { get; set; }

        public byte Speed { get; set; }

        public CMDMSPulsefireDartBuiltinEffect()
        {
            Color1 = Color.FromRGB(0, 0, 0);
            Color2 = Color.FromRGB(0, 0, 0);
            // Black colours and brightness 4 are the defaults; EffectType and Speed start at 0.
            Brightness = 0x4;
            // Clears the Skip that the base constructor sets to true.
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Byte 0 stays zero. The command byte at index 1 doubles as the report ID.
            byte[] request = new byte[65];
            request[0x01] = 0xD2;
            request[0x02] = 0x20;
            request[0x03] = EffectType;
            // Payload length 8 covers bytes 0x05..0x0C: two RGB colours, brightness and speed.
            request[0x04] = 8;

            request[0x05] = Color1.R;
            request[0x06] = Color1.G;
            request[0x07] = Color1.B;
            request[0x08] = Color2.R;
            request[0x09] = Color2.G;
            request[0x0A] = Color2.B;
            request[0x0B] = Brightness;
            request[0x0C] = Speed;

            device.SetOutputReport(request[0x01], request);
            // The reply is not checked, so a missing answer raises nothing.
            device.GetInputReport(request[0x01]);
        }
    }
}
