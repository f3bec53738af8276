/*
 * Requests 0x13 reports with command 0x50 and then reads 18 of them. Each report is scanned as
 * eight 8-byte entries for one whose first byte is 0x07 and whose fifth byte is 0x81. The match's
 * position and colour go into FunctionLockKeyIndex and FunctionLockColor, and Handler is notified
 * at the end.
 */
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65GetKeyMatrix : CMDKBAlloyOrigins65Base
    {
        public int FunctionLockKeyIndex { get; set; }
        public Color FunctionLockColor { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);

            // Stays -1 when no entry matches.
            FunctionLockKeyIndex = -1;

            byte cmd = 0x50;
            byte resultCount = 0x13;
            byte[] result = null;

            var buffer = device.CreateBuffer();
            InitCommand(buffer, cmd);
            buffer[9] = resultCount;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, cmd)) return;

            for (int ii = 0; ii < resultCount - 1; ii++)
            {
                ZeroBuffer(buffer);

                result = device.GetFeatureReport();
                if (result != null)
                {
                    for (int jj = 0; jj < 8; jj++)
                    {
                        if (result[1 + jj * 8] == 0x07 && result[1 + jj * 8 + 4] == 0x81)
                        {
                            FunctionLockKeyIndex = ii * 8 + jj;
                            FunctionLockColor = Color.FromRGB(result[1 + jj * 8 + 1], result[1 + jj * 8 + 2], result[1 + jj * 8 + 3]);
                            // Ends only the scan of this report, so a match in a later report
                            // overwrites an earlier one; report 2, entry 5 gives index 21.
                            break;
                        }
                    }
                }
            }

            if (Handler != null) Handler(this, null);
        }
    }
}
