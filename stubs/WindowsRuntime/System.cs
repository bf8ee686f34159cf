// Stand-in for the Windows Runtime API, for a machine with a Bluetooth radio that finds no device.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace System
{
    /// <summary>
    /// Lets Windows Runtime operations be awaited and used as tasks.
    /// </summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((CompletedOperation<TResult>)source).task;
        }

        /// <summary>
        /// The operations of this stand-in have finished when they are handed out, so the token
        /// cancels only one that is awaited after the cancellation.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            return cancellationToken.IsCancellationRequested ? Task.FromCanceled<TResult>(cancellationToken) : source.AsTask();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static Task AsTask(this IAsyncAction source)
        {
            return ((CompletedAction)source).task;
        }
    }
}
