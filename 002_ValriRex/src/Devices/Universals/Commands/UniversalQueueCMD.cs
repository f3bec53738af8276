/*
 * Runs a list of commands as one batch by joining their buffers in list order. The synchronous
 * path adds pauses: 200 ms whenever the report ID changes, the base Delay after each write, 20 ms
 * after each buffer and 500 ms at the end. It reports progress through Handler: 0 at the start, (i
 * + 1) / count × 1000 after each buffer, and 10000 at the end. The async path sends through the
 * ack channel instead, with no pauses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    public class UniversalQueueCMD : UniversalCMDBase
    {
        private const int REPORT_ID_CHANGED_DELAY = 200;

        private readonly List<UniversalCMDBase> _cmds;

        public UniversalQueueCMD(List<UniversalCMDBase> cmds)
        {
            _cmds = cmds;
        }

        public override List<byte[]> CreateBuffers()
        {
            var allBuffers = new List<byte[]>();
            foreach (var cmd in _cmds)
            {
                var list = cmd.CreateBuffers();
                allBuffers.AddRange(list);
            }

            return allBuffers;
        }

        public override void Execute(SelviTecDevice device)
        {
            // 事件開始
            this.Handler?.Invoke(this, 0);

            var allBuffers = CreateBuffers();
            // The previous report ID is tracked so that switching to a different report waits 200
            // ms before the next write.
            byte? prevReportID = null;
            for (int i = 0; i < allBuffers.Count; i++)
            {
                var reportID = allBuffers[i][0];
                if (prevReportID != null && prevReportID.Value != reportID)
                {
                    // A condition that is always false makes SpinUntil simply wait out the full
                    // timeout in milliseconds.
                    SpinWait.SpinUntil(() => false, REPORT_ID_CHANGED_DELAY);
                }

                device.SetOutputReport(allBuffers[i]);
                if (Delay > 0)
                {
                    SpinWait.SpinUntil(() => false, Delay);
                }

                // 事件回傳進度
                var percent = (int)((double)(i + 1) / allBuffers.Count * 1000);
                this.Handler?.Invoke(this, percent);

                // 給予裝置寫入閥值
                SpinWait.SpinUntil(() => false, 20);

                prevReportID = allBuffers[i][0];
            }

            SpinWait.SpinUntil(() => false, 500);
            // 事件結束 
            this.Handler?.Invoke(this, 10000);
        }

        public override async Task ExecuteAsync(SelviTecDevice device, AckChannel<ResponseAck> channel)
        {
            // 事件開始
            this.Handler?.Invoke(this, 0);

            var allBuffers = CreateBuffers();
            for (int i = 0; i < allBuffers.Count; i++)
            {
                var resend = await SendCMDToDevice(device, channel, allBuffers[i]);
                if (resend)
                {
                    // A resend restarts the whole queue from its first buffer, which fires another
                    // 0 start notification. The caller of this run gets no 10000 end notification
                    // from the run that was cut off.
                    await ExecuteAsync(device, channel);
                    return;
                }

                // 事件回傳進度
                var percent = (int)((double)(i + 1) / allBuffers.Count * 1000);
                this.Handler?.Invoke(this, percent);
            }

            // 事件結束 
            this.Handler?.Invoke(this, 10000);
        }
    }
}
