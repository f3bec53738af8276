/*
 * Writes FnLocks to profile ProfileID in three stages. A header with command 0x80 + ProfileID *
 * 0x10 carries the lock count. Then one record report per lock carries the count, index, key
 * position and RGB colour with a 0xAA 0x55 trailer. Closing command 0x02 ends the write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Keyboard.Origins65
{
    public class CMDKBAlloyOrigins65SetFnLockSettings : CMDKBAlloyOrigins65Base
    {
        public List<KeyAssignment> FnLocks { get; private set; }

        public CMDKBAlloyOrigins65SetFnLockSettings()
        {
            FnLocks = new List<KeyAssignment>();
        }

        /// <summary>
        /// Looks the KeyCode up in Keys first, then in FnKeys; returns null when neither holds the
        /// key.
        /// </summary>
        private KeyMap FindKeyMap(SelviTecDevice device, KeyCode key)
        {
            KeyMap keyMap = null;
            lock (device.Keys)
            {
                keyMap = device.Keys.FirstOrDefault(o => o.Key == key);
            }
            if (keyMap == null)
            {
                lock (device.FnKeys)
                {
                    keyMap = device.FnKeys.FirstOrDefault(o => o.Key == key);
                }
            }
            return keyMap;
        }

        public override void Execute(SelviTecDevice device)
        {
            var buffer = device.CreateBuffer();
            var cmd = (byte)(0x80 + ProfileID * 0x10);
            InitCommand(buffer, cmd);
            buffer[9] = (byte)FnLocks.Count;

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            if (!VerifyCommand(device, cmd)) return;

            // Math.Max sends one record even for an empty list, so the device receives a count of
            // 0 with no key data.
            for (int ii = 0; ii < Math.Max(FnLocks.Count, 1); ii++)
            {
                // Utils.ZeroBuffer leaves byte 0 at 0 in record reports, rather than the 0x07 that
                // InitCommand writes.
                Utils.ZeroBuffer(buffer);

                buffer[14] = (byte)FnLocks.Count;
                buffer[15] = (byte)ii;
                if (FnLocks.Count > 0)
                {
                    var fn = FnLocks[ii];
                    var key = FindKeyMap(device, fn.Key);
                    if (key == null) {
                        Logger.WriteLine($"{device.Model}: found no {fn.Key} for function lock");
                        // The header has already been sent when this throws; no later record or
                        // closing command follows.
                        throw new Exception();
                    }

                    // Encodes the same Y * 6 + X position that the Get command decodes: X 4, Y 2
                    // gives 16.
                    buffer[16] = (byte)(key.KeyMatrix.Y * 0x06 + key.KeyMatrix.X);
                    buffer[17] = fn.FunctionLockColor.R;
                    buffer[18] = fn.FunctionLockColor.G;
                    buffer[19] = fn.FunctionLockColor.B;
                }

                buffer[63] = 0xAA;
                buffer[64] = 0x55;
                device.SetFeatureReport(buffer);

                System.Threading.Thread.Sleep(20);
            }

            InitCommand(buffer, 0x02);
            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            VerifyCommand(device, 0x02);
        }

    }
}
