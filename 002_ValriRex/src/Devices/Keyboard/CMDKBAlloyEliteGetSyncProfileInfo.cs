/*
 * Reads back the preset GUID stored on the keyboard. It sends one acknowledged request for block
 * 0xE, index 6, then turns bytes 8..23 of the reply into PresetID.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDKBAlloyEliteGetSyncProfileInfo : CMDAlloyEliteBase
    {
        public CMDKBAlloyEliteGetSyncProfileInfo()
        {
        }

        public Guid PresetID { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buff = device.CreateBuffer();
            // Bytes 4 and 5 (0xE, 6) match the block and index that CMDKBAlloyEliteSyncProfile
            // uses when it writes its ID.
            buff[0] = (byte)7;
            buff[1] = unchecked((byte)0x98);
            buff[2] = this.BoardProfileID;
            buff[3] = 1;
            buff[4] = 0xE;
            buff[5] = 6;

            device.RequestAck();
            device.SetFeatureReport(buff);
            device.WaitAck();

            buff = device.GetFeatureReport();

            byte[] c = new byte[16];
            Array.Copy(buff, 8, c, 0, 16);
            PresetID = new Guid(c);
        }
    }
}
