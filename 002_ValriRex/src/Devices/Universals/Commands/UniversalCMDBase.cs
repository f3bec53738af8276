/*
 * Shared base for device commands, where a subclass only supplies the list of report buffers.
 * Execute writes those buffers to the device one after another without waiting. ExecuteAsync
 * writes each buffer and waits for an ack on the channel. A Failure ack, while retries remain,
 * makes it rebuild and resend the whole command from its first buffer.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    public abstract class UniversalCMDBase : HXCommandBase
    {
        protected const int MAX_RETRY = 3;

        /// <summary>
        /// The shown code only increments this counter and never clears it. It therefore limits
        /// failure restarts to MAX_RETRY across every ExecuteAsync run on this instance.
        /// </summary>
        protected int _retry;

        public abstract List<byte[]> CreateBuffers();

        public override void Execute(SelviTecDevice device)
        {
            var allBuffers = CreateBuffers();
            foreach (var cmd in allBuffers)
            {
                device.SetOutputReport(cmd);
            }
        }

        public virtual async Task ExecuteAsync(SelviTecDevice device, AckChannel<ResponseAck> channel)
        {
            // Buffers are rebuilt on each restart, so a restart resends everything from the
            // beginning, including buffers that were already acked.
            var allBuffers = CreateBuffers();
            foreach (var buffer in allBuffers)
            {
                var resend = await SendCMDToDevice(device, channel, buffer);
                if (resend)
                {
                    await ExecuteAsync(device, channel);
                    return;
                }
            }
        }

        protected async Task<bool> SendCMDToDevice(SelviTecDevice device, AckChannel<ResponseAck> channel, byte[] targetBuffers)
        {
            device.SetOutputReport(targetBuffers);
            // This waits up to 500 ms for an ack, and a null result is treated as no ack.
            var resAck = await channel.ReadAsync(500); // 500ms timeout
            var isAckFailure = resAck?.Result == AckResult.Failure;
            // Once MAX_RETRY restarts are used up, a Failure ack no longer triggers a resend and
            // sending moves on to the next buffer.
            if (isAckFailure && _retry < MAX_RETRY)
            {
                _retry++;
                channel.Reset();

                return true;
            }
            // The channel is reset when no ack arrived or when its report and sub-report IDs don't
            // match bytes 0 and 1 of the sent buffer. Both cases still return false, so they never
            // cause a resend.
            if ((resAck == null) || (resAck.ReportID != targetBuffers[0]) || (resAck.SubReportID != targetBuffers[1]))
            {
                channel.Reset();
            }

            return false;
        }
    }
}
