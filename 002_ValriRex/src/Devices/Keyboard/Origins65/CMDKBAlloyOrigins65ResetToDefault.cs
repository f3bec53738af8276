/*
 * Sends commands 0x29, 0x39 and 0x49, each followed by an empty report and a report ending in 0xAA
 * 0x55 and closed by EndCommand. It then sends reset command 0xFD, waits one second and closes
 * with EndCommand.
 */
using System.Threading;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65ResetToDefault : CMDKBAlloyOrigins65Base
    {
        private void EraseSyncedPresetAndSnapshotIDs(SelviTecDevice device)
        {
            for (int ii = 0; ii < 3; ii++)
            {
                var cmd = (byte)(0x29 + ii * 0x10);

                var buffer = device.CreateBuffer();
                InitCommand(buffer, cmd);
                buffer[9] = 0x02;

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                // A failed acknowledgement skips the remaining commands, but Execute still goes on
                // to send 0xFD.
                if (!VerifyCommand(device, cmd)) return;

                ZeroBuffer(buffer);
                device.SetFeatureReport(buffer);

                ZeroBuffer(buffer);
                buffer[63] = 0xAA;
                buffer[64] = 0x55;
                device.SetFeatureReport(buffer);

                EndCommand(device);
            }
        }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            EraseSyncedPresetAndSnapshotIDs(device);

            var buffer = device.CreateBuffer();
            InitCommand(buffer, 0xFD);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // Gives the device a second before its acknowledgement is read.
            Thread.Sleep(1000);

            if (!VerifyCommand(device, 0xFD)) return;

            EndCommand(device);
        }
    }
}
