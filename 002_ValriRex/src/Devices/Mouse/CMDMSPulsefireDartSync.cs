/*
 * Runs the base command and sends a save report with the default SaveType of 0xff. It then spends
 * about one second reporting progress through Handler.
 */
using System.Threading;

namespace ValriRex.Devices.Mouse
{
    public class CMDMSPulsefireDartSync : CMDMSPulsefireDartBase
    {
        public override void Execute(SelviTecDevice device)
        {
            base.Execute(device);
            var save = new CMDMSPulsefireDartSave();
            save.Execute(device);
            for (int i = 0; i < 100; i++)
            {
                Thread.Sleep(10);
                // Progress goes 10, 20, up to 1000 over 100 steps of 10 ms, and 10000 is sent
                // last. No value is sent when Handler is null.
                Handler?.Invoke(this, (i + 1) * 10);
            }
            Handler?.Invoke(this, 10000);
        }
    }
}
