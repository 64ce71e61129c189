/*
 * Chooses the UDP client type: UILogin.IsKCP selects KCPClient, otherwise UDPClient, both returned
 * as IUDPClient.
 */
using ValdeTec.Api.Model;
using ValdeTec.Network;
using ValdeTec.UIHandle;

namespace ValdeTec.Api.Network
{
    /// <summary>
    /// udp工厂
    /// </summary>
    public class UDPFactory
    {
        /// <summary>
        /// 获取udp
        /// </summary>
        /// <returns></returns>
        public static IUDPClient GetUDPClient()
        {
            // The flag is read on every call, and each call returns a new instance.
            if (UILogin.IsKCP)
            {
                return new KCPClient();
            }
            else
            {
                return new UDPClient();
            }
        }
    }
}
