/*
 * Resets an Origins 60 keyboard. After base.Execute it first blanks the stored preset and snapshot
 * IDs in three slots, then sends command 0xfd and closes with EndCommand. Slot i uses command 0x29
 * + i*0x10, giving 0x29, 0x39 and 0x49. These are the commands
 * CMDKBAlloyOrigins60Sync.WriteProfileID uses for ProfileID 0 to 2.
 */
using ValriRex.Model;
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard.Origins60
{
    public class CMDKBAlloyOrigins60ResetToDefault : CMDKBAlloyOrigins60Base
    {
        void EraseSyncedPresetAndSnapshotIDs(SelviTecDevice device)
        {
            for(int i = 0;i < 3; ++i)
            {
                //Reset profile (preset ID & snapshot ID should be set to nulls)
                byte profile = (byte)(0x29 + i * 0x10);

                byte[] buffer = device.CreateBuffer();

                InitCommand(buffer, profile);

                // Announces two data packets after the header.
                buffer[9] = 2;

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                // If a slot's header is not confirmed, the remaining slots are skipped, but
                // Execute still goes on to the 0xfd reset.
                if (!VerifyCommand(device, profile))
                    return;


                // The first data packet is all zero, so both IDs are written as zeros. The second
                // carries only the 0xaa 0x55 trailer.
                ZeroBuffer(buffer);

                device.SetFeatureReport(buffer);
                ZeroBuffer(buffer);
                buffer[63] = 0xaa;
                buffer[64] = 0x55;

                device.SetFeatureReport(buffer);

                EndCommand(device);
            }
        }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // Origins 60/65 only use snapshot and preset IDs
            EraseSyncedPresetAndSnapshotIDs(device);

            byte[] buffer = device.CreateBuffer();

            InitCommand(buffer, 0xfd);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // The device gets a full second after the 0xfd command before its reply is checked.
            System.Threading.Thread.Sleep(1000);

            if (!VerifyCommand(device, 0xfd))
                return;

            if (!EndCommand(device))
                return;
        }
    }
}
