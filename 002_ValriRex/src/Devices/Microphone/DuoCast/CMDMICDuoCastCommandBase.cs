using System;

namespace ValriRex.Devices.Microphone.DuoCast
{
    /// <summary>
    /// Audio settings go to the audio interface (the device's main HID) as output report 0x66:
    /// byte 1 is the code (0x0n sets setting n, 0x8n asks for it), byte 2 the value. The answers
    /// to the asks arrive as 0x66 input reports, which the device handles as they come. Lighting
    /// goes to the lights controller (the secondary HID) as output report 0 with the lighting
    /// code in byte 1, as the controller's firmware updater writes it.
    /// </summary>
    public abstract class CMDMICDuoCastCommandBase : HXCommandBase
    {
        public const byte AudioReportId = 0x66;

        protected const byte SetPolarPatternCode = 0x05;
        protected const byte SetHighPassCode = 0x07;
        protected const byte SetGainCode = 0x08;
        protected const byte SetSidetoneCode = 0x0A;

        protected const byte LightsShow = 0x81;
        protected const byte LightsInfo = 0x82;
        protected const byte LightsReset = 0x83;
        protected const byte LightsGetInfo = 0x84;
        protected const byte LightsSyncBegin = 0x85;
        protected const byte LightsSyncFrame = 0x86;
        protected const byte LightsSyncEnd = 0x87;

        protected void SendAudio(SelviTecDevice device, byte code, byte value = 0)
        {
            byte[] data = device.CreateBuffer();
            data[0] = AudioReportId;
            data[1] = code;
            data[2] = value;

            device.SetOutputReport(data);
        }

        /// <summary>
        /// Writes one report to the lights controller: the code in byte 1 and the payload from
        /// byte 2. Nothing is sent while the controller is not open.
        /// </summary>
        protected bool SendLights(SelviTecDevice device, byte code, params byte[] payload)
        {
            var lights = device.SecondaryDevice;
            if (lights == null)
            {
                return false;
            }
            byte[] data = lights.CreateOutputReportBuffer();
            data[1] = code;
            Array.Copy(payload, 0, data, 2, Math.Min(payload.Length, data.Length - 2));
            return lights.SetOutputReport(data);
        }
    }
}
