/*
 * Reads general device information and the sync and snapshot identifiers of three onboard
 * profiles. Execute sends command 0x05, keeps its verified reply and then calls GetProfileID. Only
 * after that does it copy the country code (byte 25) and colour skin (byte 21) out of the saved
 * reply. If verification fails, the properties keep their previous values.
 */
using System;
using ValriRex.Common;
using ValriRex.Common.Devices;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60GetDeviceInfo : CMDKBAlloyOrigins60Base
    {
        public byte CountryCode { get; set; }

        public ColorSkins ColorSkin { get; set; }

        public Guid[] SyncIds { get; private set; }

        public Guid[] SnapshotIds { get; private set; }

        public CMDKBAlloyOrigins60GetDeviceInfo() : base()
        {
            SyncIds = new Guid[3];
            SnapshotIds = new Guid[3];
        }

        private void GetProfileID(SelviTecDevice device)
        {
            byte cmd = 0x00;
            byte[] buffer = device.CreateBuffer();

            // Profile i uses command 0x28 + i*16, giving 0x28, 0x38 and 0x48. Byte 9 asks for two
            // reports; only the first is parsed, and the second is read and dropped.
            for (int i = 0; i < 3; i++)
            {
                cmd = (byte)(0x28 + i * 16);
                InitCommand(buffer, cmd);
                buffer[9] = 0x02;

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                if (!VerifyCommand(device, cmd))
                {
                    // Stops at the first unverified profile, so the later slots stay default
                    // Guids.
                    return;
                }

                buffer = device.GetFeatureReport();
                SyncIds[i] = new Guid(buffer.SubArray(1, 16));
                SnapshotIds[i] = new Guid(buffer.SubArray(33, 16));

                device.GetFeatureReport();
            }            
        }        

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = 0x04;
            buffer[2] = 0x05;

            buffer[9] = 0x01;
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, buffer[2]))
            {
                return;
            }

            buffer = device.GetFeatureReport();
            GetProfileID(device);

            CountryCode = buffer[25];
            ColorSkin = (ColorSkins)buffer[21];
        }
    }
}
