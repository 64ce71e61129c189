using ValdeTec.Delegate;
using ValdeTec.Tcp.TcpConfiguration;

namespace ValdeTec.Tcp.Client
{
    /// <summary>
    /// The client agent TcpSocketsFactory.CreateClientAgent builds (nothing in the program makes
    /// outgoing connections with it).
    /// </summary>
    public class TcpSocketSaeaClientAgent : TcpSocketSaeaEngineBased
    {
        public TcpSocketSaeaClientAgent(TcpSocketSaeaSessionType saeaSessionType, TcpSocketSaeaClientConfiguration configuration,
            NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> completetionNotify)
            : base(saeaSessionType, configuration, completetionNotify)
        {
        }
    }
}
