using System.Collections.Concurrent;
using ValdeTec.Tcp.Awaitable;

namespace ValdeTec.Tcp.Pooling
{
    /// <summary>
    /// Reusable awaiters for the receives and sends of one agent.
    /// </summary>
    public class SaeaAwaiterPool
    {
        private readonly ConcurrentBag<SaeaAwaiter> _items = new ConcurrentBag<SaeaAwaiter>();

        public SaeaAwaiter Take()
        {
            if (!_items.TryTake(out var awaiter))
                return new SaeaAwaiter();
            awaiter.InPool = 0;
            return awaiter;
        }

        public void Return(SaeaAwaiter awaiter)
        {
            // A second return of the same awaiter is ignored, so it is never handed out twice.
            if (awaiter == null || Interlocked.Exchange(ref awaiter.InPool, 1) == 1)
                return;
            awaiter.Continuation = null;
            awaiter.Saea.SocketError = System.Net.Sockets.SocketError.Success;
            _items.Add(awaiter);
        }
    }

    /// <summary>
    /// Reusable sessions of one agent; a returned session is detached from its socket first.
    /// </summary>
    public class SessionPool
    {
        private readonly ConcurrentBag<TcpSocketSaeaSession> _items = new ConcurrentBag<TcpSocketSaeaSession>();
        private readonly Func<TcpSocketSaeaSession> _create;

        public SessionPool(Func<TcpSocketSaeaSession> create)
        {
            _create = create;
        }

        public TcpSocketSaeaSession Take()
        {
            if (!_items.TryTake(out var session))
                return _create();
            session.InPool = 0;
            return session;
        }

        public void Return(TcpSocketSaeaSession session)
        {
            if (session == null || Interlocked.Exchange(ref session.InPool, 1) == 1)
                return;
            session.Detach();
            _items.Add(session);
        }
    }
}
