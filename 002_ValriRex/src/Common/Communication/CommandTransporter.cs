/*
 * Sends commands over the shared ConnectionProvider.CurrentConnection and optionally reads a typed
 * reply. Both the async and blocking overloads deserialize the response into TReply. Neither one
 * reports a failed deserialization as an error. The reply-less overloads send and ignore whatever
 * comes back.
 */
using System.Threading.Tasks;
using ValriRex.Common.Commands;
using Windows.Foundation.Collections;

namespace ValriRex.Common.Communication
{
    public static class CommandTransporter
    {
        public static async Task<TReply> SendCommandAsync<TCommand,TReply>(TCommand command)
            where TCommand : ICommand
        {
            var connection = ConnectionProvider.CurrentConnection;
            var response = await connection.SendAsync(command);
            // A response that does not deserialize as TReply yields default(TReply), such as null,
            // 0 or false. Callers cannot tell that apart from a real default reply.
            return response.TryDeserialize(out TReply reply) ? reply : default(TReply);
        }
        /// <summary>
        /// Takes any object and waits for the send, but discards the response.
        /// </summary>
        public static void SendCommand(object command)
        {
            var connection = ConnectionProvider.CurrentConnection;
            connection.Send(command);
        }
        public static TReply SendCommand<TCommand,TReply>(TCommand command)
            where TCommand : ICommand
        {
            var connection = ConnectionProvider.CurrentConnection;
            // Blocks the calling thread until the response arrives, because
            // ConnectionProvider.Send waits on an event.
            var response = connection.Send(command);
            return response.TryDeserialize(out TReply reply) ? reply : default(TReply);
        }
        public static async Task SendCommandAsync<TCommand>(TCommand command)
            where TCommand : ICommand
        {
            await ConnectionProvider.CurrentConnection.SendAsync(command);
        }
        public static async Task SendRawAsync(ValueSet data)
        {
            await ConnectionProvider.CurrentConnection.SendRawAsync(data);
        }

    }
}
