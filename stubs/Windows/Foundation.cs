// Stand-in for the Windows Runtime namespaces Windows.Foundation, Windows.Foundation.Collections
// and Windows.Foundation.Metadata, and for System.WindowsRuntimeSystemExtensions: async operations
// run on .NET tasks, a ValueSet is a plain dictionary.
using global::System.Collections.Generic;
using global::System.Runtime.CompilerServices;
using global::System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public enum AsyncStatus
    {
        Started,
        Completed,
        Canceled,
        Error
    }

    public interface IAsyncOperation<TResult>
    {
        /// <summary>
        /// Setting a handler calls it once when the operation ends, at once if it has already
        /// ended. Null is allowed and calls nothing.
        /// </summary>
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }

        /// <summary>
        /// Waits for the operation and returns its result, or throws its error.
        /// </summary>
        TResult GetResults();

        void Close();

        /// <summary>
        /// Lets `await` work without the System extensions in scope.
        /// </summary>
        TaskAwaiter<TResult> GetAwaiter();
    }

    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();
    }

    /// <summary>
    /// An IAsyncOperation over a .NET task.
    /// </summary>
    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly Task<TResult> task;
        private AsyncOperationCompletedHandler<TResult> completed;

        public TaskAsyncOperation(Task<TResult> task)
        {
            this.task = task;
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get => completed;
            set
            {
                completed = value;
                if (value != null)
                    task.ContinueWith(t => value(this, StatusOf(t)), TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        private static AsyncStatus StatusOf(Task t)
            => t.IsCanceled ? AsyncStatus.Canceled : t.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed;

        public TResult GetResults() => task.GetAwaiter().GetResult();

        public void Close()
        {
        }

        public TaskAwaiter<TResult> GetAwaiter() => task.GetAwaiter();
    }

    internal sealed class TaskAsyncAction : IAsyncAction
    {
        private readonly Task task;

        public TaskAsyncAction(Task task)
        {
            this.task = task;
        }

        public TaskAwaiter GetAwaiter() => task.GetAwaiter();
    }
}

namespace Windows.Foundation.Collections
{
    /// <summary>
    /// The message of an app-service call: keys to values. Values that can travel are listed in
    /// Windows.ApplicationModel.AppService.AppServiceConnection.
    /// </summary>
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        /// <summary>
        /// No Windows API contract is present outside Windows.
        /// </summary>
        public static bool IsApiContractPresent(string contractName, ushort majorVersion) => false;
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static global::Windows.Foundation.IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source)
            => new global::Windows.Foundation.TaskAsyncOperation<TResult>(source);
    }
}
