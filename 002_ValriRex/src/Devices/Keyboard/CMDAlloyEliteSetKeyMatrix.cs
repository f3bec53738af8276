using System;

namespace ValriRex.Devices.Keyboard
{
    /// <summary>
    /// Sends the normal and the game-mode key table (120 bytes each, index X + Y * 10), each in
    /// its own report with byte 3 numbering the table 1 or 2.
    /// </summary>
    public sealed class CMDAlloyEliteSetKeyMatrix : CMDAlloyEliteBase
    {
        public byte[] Normal { get; set; }
        public byte[] GameMode { get; set; }

        public CMDAlloyEliteSetKeyMatrix()
        {
            Type = AlloyEliteCommandType.SetKeyMatrix;
            ProfileID = 3;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[][] tables = { Normal, GameMode };
            for (int i = 0; i < tables.Length; i++)
            {
                // A null table is skipped without renumbering the other one.
                if (tables[i] == null)
                {
                    continue;
                }

                byte[] buffer = device.CreateBuffer();
                buffer[1] = (byte)Type;
                buffer[2] = BoardProfileID;
                buffer[3] = (byte)(i + 1);
                Array.Copy(tables[i], 0, buffer, 8, Math.Min(tables[i].Length, buffer.Length - 8));

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                if (Delay > 0)
                {
                    System.Threading.Thread.Sleep(Delay);
                }
            }
        }
    }
}
