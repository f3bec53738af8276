/*
 * Runs queued device commands one at a time on a background task and routes acknowledgements back
 * to them. AddCommand enqueues; Start loops, awaiting the head command's ExecuteAsync with the
 * device and the shared ack channel, while SetCommandAckAsync feeds acks into that channel. Stop
 * clears the queue and cancels the loop; when the loop task ends, a fresh token source is created
 * so Start can be called again. An IOException from a command also cancels the loop.
 */
using ValriRex.Devices.Universals.Commands;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValriRex.Common;

namespace ValriRex.Devices.Universals.Commoms
{
    public class CommandsEngine
    {
        /// <summary>
        /// Shared between callers and the loop; enqueue, dequeue and clear lock on the queue
        /// itself.
        /// </summary>
        private readonly Queue<UniversalCMDBase> _cmdQueues = new Queue<UniversalCMDBase>();
        /// <summary>
        /// Milliseconds the idle loop waits for cancellation before checking the queue again.
        /// </summary>
        private const int NO_COMMANDS_DELAY = 20;
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// One channel serves every command; it is passed into each ExecuteAsync call, and
        /// SetCommandAckAsync writes into it.
        /// </summary>
        private readonly AckChannel<ResponseAck> _channel = AckChannel.CreateUnbounded<ResponseAck>();

        /// <summary>
        /// A command is peeked and only dequeued after ExecuteAsync finishes. If it throws
        /// something other than IOException, the command is still dequeued so the next one can run.
        /// </summary>
        public void Start(SelviTecDevice device)
        {
            Task.Run(async () =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    if (_cmdQueues.Count > 0)
                    {
                        try
                        {
                            if (_cts.IsCancellationRequested) return;
                            await _cmdQueues.Peek().ExecuteAsync(device, _channel);
                            lock (_cmdQueues)
                            {
                                _cmdQueues.Dequeue();
                            }
                        }
                        //发送命令出现死n,說明设备已经断开，继续跑循环话，可能会消费掉前台发送过来command，所以需要清空
                        catch (System.IO.IOException)
                        {
                            // Cancelling ends the loop, and the failed command stays in the queue
                            // because it is not dequeued here.
                            _cts.Cancel();
                        }
                        catch (Exception)
                        {
                            lock (_cmdQueues)
                            {
                                // The count check covers Stop having cleared the queue while the
                                // command was running.
                                if (_cmdQueues.Count > 0)
                                    _cmdQueues.Dequeue();
                            }
                        }
                    }
                    else
                        SpinWait.SpinUntil(() => _cts.IsCancellationRequested, NO_COMMANDS_DELAY);
                }
            }, _cts.Token).ContinueWith((task) =>
            {
                // Replacing the cancelled source lets a later Start run; with the old source the
                // new loop would exit at once.
                _cts = new CancellationTokenSource();
            });
        }

        internal void AddCommand(UniversalCMDBase command)
        {
            lock (_cmdQueues)
            {
                _cmdQueues.Enqueue(command);
            }
        }

        internal async Task SetCommandAckAsync(ResponseAck ackResult)
        {
            await _channel.WriteAsync(ackResult);
        }

        internal void Stop()
        {
            lock (_cmdQueues)
            {
                _cmdQueues.Clear();
                // ExecuteAsync receives no token, so a command already running is not interrupted;
                // only the loop stops picking up work.
                _cts.Cancel();
            }
        }
    }
}
