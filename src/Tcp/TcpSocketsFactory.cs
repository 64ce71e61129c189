/*
 * Builds client and server agents from a session type, a configuration and a completion callback.
 * Each call constructs a new agent and passes the arguments straight to its constructor, without
 * validating or caching them in this factory.
 */
using System.Diagnostics.CodeAnalysis;
using ValdeTec.Delegate;
using ValdeTec.Tcp.Client;
using ValdeTec.Tcp.TcpConfiguration;
using ValdeTec.Tcp.Server;
using ValdeTec.Tcp.Session;

namespace ValdeTec.Tcp
{
    public class TcpSocketsFactory
    {
        public static TcpSocketSaeaClientAgent CreateClientAgent(TcpSocketSaeaSessionType saeaSessionType, TcpSocketSaeaClientConfiguration configuration , NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> completetionNotify)
        {
            return  new TcpSocketSaeaClientAgent(saeaSessionType,configuration,completetionNotify);
        }
        public static TcpSocketSaeaServer CreateServerAgent(TcpSocketSaeaSessionType saeaSessionType, TcpSocketSaeaServerConfiguration configuration, NotifyEventHandler<TcpSocketCompletionNotify, TcpSocketSaeaSession> completetionNotify)
        {
            return new TcpSocketSaeaServer(saeaSessionType,configuration, completetionNotify);
        }

    }
}
