/*
 * Server configuration that adds a listen backlog, 10 by default, on top of the base socket
 * defaults.
 */
namespace ValdeTec.Tcp.TcpConfiguration
{
    public class TcpSocketSaeaServerConfiguration: TcpSocketConfigurationBase
    {
        public TcpSocketSaeaServerConfiguration()
        {
            PendingConnectionBacklog = 10;
        } 
        /// <summary>
        /// 等待连接 挂起的连接队列的最大长度
        /// </summary>
        public int PendingConnectionBacklog { get; set; }

    }
}
