using System.Threading;
using ValriRex.Common;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Reads the onboard profile (sub-command 3) and the firmware version (sub-command 0).
    /// </summary>
    public class CMDMSPulsefireDartGetProfileData : CMDMSPulsefireDartBase
    {
        public int Firmware { get; set; }

        public ProfilePulsefireDart Profile { get; private set; }

        public CMDMSPulsefireDartGetProfileData()
        {
            Profile = new ProfilePulsefireDart();
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] request = new byte[65];
            request[0x01] = 0x50;
            request[0x02] = 0x03;
            byte[] resp = Execute(device, request, true);

            // Without a reply the profile keeps its earlier contents.
            Profile.LoadBuffer(resp, 0x05);

            Thread.Sleep(10);

            Utils.ZeroBuffer(request);
            request[0x01] = 0x50;
            request[0x02] = 0x00;
            resp = Execute(device, request, true);
            if (resp != null)
            {
                // Bytes 0x09..0x0C are decimal digits, lowest first: 3, 1, 0, 1 give 1013.
                Firmware = resp[0x09];
                Firmware += resp[0x0a] * 10;
                Firmware += resp[0x0b] * 100;
                Firmware += resp[0x0c] * 1000;
            }
        }
    }
}
