/*
 * Sends a 0xde report with SaveType in byte 2, then reads the input report. SaveType stays 0xff
 * unless it is set before Execute.
 */
using System;

namespace ValriRex.Devices.Mouse
{
    public class CMDMSPulsefireDartSave : CMDMSPulsefireDartBase
    {
        //apply 0x01
        //save 0x02
        public Byte SaveType { get; set; }
        public CMDMSPulsefireDartSave()
        {
            Skip = false;
            SaveType = 0xff;
        }
        public override void Execute(SelviTecDevice device)
        {
            var buffer = new byte[65];
            buffer[1] = 0xde;
            buffer[2] = SaveType;
            device.SetOutputReport(buffer[1], buffer);
            device.GetInputReport(buffer[1]);
        }
    }
}
