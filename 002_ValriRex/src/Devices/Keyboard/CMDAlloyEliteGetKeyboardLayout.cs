/*
 * Asks the keyboard which layout it has. Execute writes a request report with the command type in
 * byte 1, waits, reads the reply, and exposes the answer as Is105.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteGetKeyboardLayout : CMDAlloyEliteBase
    {
        public CMDAlloyEliteGetKeyboardLayout()
        {
            Type = AlloyEliteCommandType.GetKeyboardLayout;
        }

        public bool Is105 { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte)Type;
            device.SetFeatureReport(buffer);

            System.Threading.Thread.Sleep(100);

            buffer = device.GetFeatureReport();

            // Only the exact value 1 in reply byte 6 sets Is105; any other value clears it.
            if (buffer[6] == 1)
            {
                Is105 = true;
            }
            else
            {
                Is105 = false;
            }
        }
    }
}
