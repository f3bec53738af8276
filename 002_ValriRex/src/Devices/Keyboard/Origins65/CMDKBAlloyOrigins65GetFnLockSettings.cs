/*
 * Reads the function-lock assignments of profile ProfileID, one record per request. The first
 * reply supplies the record count in byte 14. Each reply carries a key position in byte 16, which
 * FindKeyMap matches to a KeyMap, and the lock colour in bytes 17–19. Matched records are appended
 * to FnLocks.
 */
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65GetFnLockSettings : CMDKBAlloyOrigins65Base
    {
        public List<KeyAssignment> FnLocks { get; private set; }

        public CMDKBAlloyOrigins65GetFnLockSettings()
        {
            FnLocks = new List<KeyAssignment>();
        }

        /// <summary>
        /// The position is Y * 6 + X, so a key at X 2, Y 3 matches index 20; Keys is searched
        /// first, and FnKeys only when Keys has no match.
        /// </summary>
        private KeyMap FindKeyMap(SelviTecDevice device, int index)
        {
            KeyMap key = null;
            lock (device.Keys)
            {
                key = device.Keys.FirstOrDefault(o => o.KeyMatrix.Y * 6 + o.KeyMatrix.X == index);
            }

            if (key == null)
            {
                lock (device.FnKeys)
                {
                    key = device.FnKeys.FirstOrDefault(o => o.KeyMatrix.Y * 6 + o.KeyMatrix.X == index);
                }
            }
            return key;
        }

        public override void Execute(SelviTecDevice device)
        {
            var buffer = device.CreateBuffer();
            // Starts at 1 so the loop runs once to learn the real count; a count of 0 exits with
            // FnLocks left empty.
            int recordCount = 1;
            // Each profile shifts the command by 0x10, so ProfileID 2 gives 0xA1.
            var cmd = (byte)(0x81 + ProfileID * 0x10);
            for (int ii = 0; ii < recordCount; ii++)
            {
                InitCommand(buffer, cmd);
                buffer[9] = 0x01;
                buffer[11] = (byte)ii;

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                if (!VerifyCommand(device, cmd)) return;

                var result = device.GetFeatureReport();
                if (ii == 0)
                {
                    recordCount = result[14];
                    if (recordCount == 0) break;
                }
                var key = FindKeyMap(device, result[16]);
                if (key != null)
                {
                    var fn = new KeyAssignment()
                    {
                        AssignmentType = AssignmentType.FunctionLock,
                        Key = key.Key,
                        FunctionLockColor = Color.FromRGB(result[17], result[18], result[19])
                    };
                    FnLocks.Add(fn);
                }
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
