using System;

namespace ValriRex.Devices.Microphone.QuadCastS
{
    /// <summary>
    /// The lights controller is the device's main HID interface and takes the reports of the
    /// DuoCast lights controller: output report 0, the lighting code in byte 1, the payload from
    /// byte 2.
    /// </summary>
    public abstract class CMDMICQuadCastSBase : HXCommandBase
    {
        protected const byte LightsShow = 0x81;

        protected void SendLights(SelviTecDevice device, byte code, params byte[] payload)
        {
            byte[] data = device.CreateBuffer();
            data[0] = 0x00;
            data[1] = code;
            Array.Copy(payload, 0, data, 2, Math.Min(payload.Length, data.Length - 2));

            device.SetOutputReport(data);
        }
    }
}
