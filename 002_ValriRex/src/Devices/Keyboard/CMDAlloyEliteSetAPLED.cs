/*
 * Sends four 144-byte per-key channels to the keyboard under the SetAPMode type, as separate
 * reports. Execute reuses one buffer. For each non-null array, in the order R, G, B, special, it
 * writes the channel index 1 to 4 into byte 2 and the data at offset 8. It then sends the report
 * between RequestAck and WaitAck.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteSetAPLED : CMDAlloyEliteBase
    {
        public byte[] ColorR { get; set; }
        public byte[] ColorG { get; set; }
        public byte[] ColorB { get; set; }
        /// <summary>
        /// Each array is read for exactly 144 bytes, so a shorter one makes Array.Copy throw;
        /// setting an array to null skips that channel's report.
        /// </summary>
        public byte[] ColorSpecial { get; set; }

        public CMDAlloyEliteSetAPLED()
        {
            Type = AlloyEliteCommandType.SetAPMode;

            ColorR = new byte[144];
            ColorG = new byte[144];
            ColorB = new byte[144];
            ColorSpecial = new byte[144];
        }

        public override void Execute(SelviTecDevice device)
        {
            // One buffer serves all four reports; each copy overwrites the whole 144-byte data
            // area, so no earlier channel's data is left behind.
            byte[] buffer = device.CreateBuffer();
            
            if (ColorR != null)
            {
                buffer[1] = (byte)this.Type;
                buffer[2] = 1;
              
                Array.Copy(ColorR, 0, buffer, 8, 144);

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                // The optional Delay pause follows each of the first three channels only; nothing
                // waits after the special channel.
                if (Delay > 0)
                {
                    System.Threading.Thread.Sleep(Delay);
                }
            }

            if (ColorG != null)
            {
                buffer[1] = (byte)this.Type;
                buffer[2] = 2;
                Array.Copy(ColorG, 0, buffer, 8, 144);

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                if (Delay > 0)
                {
                    System.Threading.Thread.Sleep(Delay);
                }
            }

            if (ColorB != null)
            {
                buffer[1] = (byte)this.Type;
                buffer[2] = 3;
                Array.Copy(ColorB, 0, buffer, 8, 144);

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                if (Delay > 0)
                {
                    System.Threading.Thread.Sleep(Delay);
                }
            }

            if (ColorSpecial != null)
            {
                buffer[1] = (byte)this.Type;
                buffer[2] = 4;
                Array.Copy(ColorSpecial, 0, buffer, 8, 144);

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();
            }
        }
    }
}
