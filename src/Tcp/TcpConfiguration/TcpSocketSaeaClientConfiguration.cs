/*
 * Client configuration that keeps every base default unchanged.
 */
namespace ValdeTec.Tcp.TcpConfiguration
{
    public class TcpSocketSaeaClientConfiguration: TcpSocketConfigurationBase
    {
        public TcpSocketSaeaClientConfiguration()
        {
           
        }
    }
}
