/*
 * Switches the keyboard's LEDs on or off with one acknowledged report; the constructor fixes the
 * choice in On.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public class CMDAlloyEliteSetLEDOff : CMDAlloyEliteBase
    {
        public bool On { get; private set; }

        public CMDAlloyEliteSetLEDOff(bool on)
        {
            Type = AlloyEliteCommandType.SetLEDOff;
            this.On = on;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = device.CreateBuffer();
            buffer[1] = (byte)Type;

            // Byte 2 is the inverse of On: true writes 0 and false writes 1.
            if (On == true)
            {
                buffer[2] = 0;
            }
            else
            {
                buffer[2] = 1;
            }

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();
        }
    }
}
