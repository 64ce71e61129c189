using System.Net.Sockets;

namespace ValdeTec.Tcp.Awaitable
{
    /// <summary>
    /// A pooled SocketAsyncEventArgs with the continuation to run when its operation completes.
    /// </summary>
    public class SaeaAwaiter
    {
        public SaeaAwaiter()
        {
            Saea.Completed += (s, e) => Complete(e.SocketError);
        }

        public SocketAsyncEventArgs Saea { get; } = new SocketAsyncEventArgs();

        internal Action<SaeaAwaiter, SocketError> Continuation { get; set; }

        /// <summary>1 while the awaiter sits in its pool.</summary>
        internal int InPool;

        internal void Complete(SocketError error)
        {
            var continuation = Continuation;
            Continuation = null;
            continuation?.Invoke(this, error);
        }
    }

    /// <summary>
    /// Starts a receive or send on a socket and runs the callback when it completes. A call that
    /// completes at once runs its callback on the thread pool, so long chains of immediate
    /// completions do not deepen the stack. A closed socket completes with OperationAborted.
    /// </summary>
    public static class SaeaExHelper
    {
        public static void ReceiveAsync(Socket socket, SaeaAwaiter awaiter, Action<SaeaAwaiter, SocketError> callback)
        {
            Start(awaiter, callback, () => socket.ReceiveAsync(awaiter.Saea), socket);
        }

        public static void SendAsync(Socket socket, SaeaAwaiter awaiter, Action<SaeaAwaiter, SocketError> callback)
        {
            Start(awaiter, callback, () => socket.SendAsync(awaiter.Saea), socket);
        }

        private static void Start(SaeaAwaiter awaiter, Action<SaeaAwaiter, SocketError> callback, Func<bool> operation, Socket socket)
        {
            awaiter.Continuation = callback;
            bool pending;
            try
            {
                pending = socket != null && operation();
                if (socket == null)
                    awaiter.Saea.SocketError = SocketError.OperationAborted;
            }
            catch (Exception)
            {
                awaiter.Saea.SocketError = SocketError.OperationAborted;
                pending = false;
            }
            if (!pending)
            {
                var error = awaiter.Saea.SocketError;
                ThreadPool.UnsafeQueueUserWorkItem(_ => awaiter.Complete(error), null);
            }
        }
    }
}
