using ValriRex.Common;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Shows the live colours (0xD2, sub-command 0): wheel at bytes 5..7, logo at 8..10.
    /// </summary>
    public class CMDMSPulsefireDartShowLighting : CMDMSPulsefireDartBase
    {
        public Color WheelColor { get; set; }

        public Color LogoColor { get; set; }

        public byte Brightness { get; set; }

        public CMDMSPulsefireDartShowLighting()
        {
            WheelColor = Color.FromRGB(0, 0, 0);
            LogoColor = Color.FromRGB(0, 0, 0);
            Brightness = 0x4;
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Byte 0 stays zero and the command starts at byte 1.
            byte[] request = new byte[65];
            request[0x01] = 0xD2;
            request[0x04] = 8;

            request[0x05] = WheelColor.R;
            request[0x06] = WheelColor.G;
            request[0x07] = WheelColor.B;
            request[0x08] = LogoColor.R;
            request[0x09] = LogoColor.G;
            request[0x0A] = LogoColor.B;
            request[0x0B] = Brightness;

            device.SetOutputReport(request[0x01], request);
            // The reply to the same command is read after sending. Its content is not used.
            device.GetInputReport(request[0x01]);
        }
    }
}
