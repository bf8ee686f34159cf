// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
using System.Threading.Tasks;

namespace Windows.Foundation
{
    /// <summary>
    /// The state of an asynchronous operation.
    /// </summary>
    public enum AsyncStatus
    {
        Completed = 1,
        Error = 3
    }

    /// <summary>
    /// An asynchronous operation that gives a result.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        AsyncStatus Status { get; }

        TResult GetResults();
    }

    /// <summary>
    /// An asynchronous operation that gives no result.
    /// </summary>
    public interface IAsyncAction
    {
    }

    /// <summary>
    /// Handles an event whose sender and argument are typed.
    /// </summary>
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// An operation of this stand-in: it has already finished when it is handed out.
    /// </summary>
    internal class CompletedOperation<TResult> : IAsyncOperation<TResult>
    {
        internal readonly Task<TResult> task;

        internal CompletedOperation(Task<TResult> task)
        {
            this.task = task;
        }

        internal CompletedOperation(TResult result) : this(Task.FromResult(result))
        {
        }

        public AsyncStatus Status => task.Status == TaskStatus.RanToCompletion ? AsyncStatus.Completed : AsyncStatus.Error;

        /// <summary>
        /// Throws the operation's exception when it ended in Error.
        /// </summary>
        public TResult GetResults()
        {
            return task.GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// An action of this stand-in: it has already finished when it is handed out.
    /// </summary>
    internal class CompletedAction : IAsyncAction
    {
        internal readonly Task task;

        internal CompletedAction(Task task)
        {
            this.task = task;
        }
    }
}
