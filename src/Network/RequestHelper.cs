using System.Threading.Tasks;
using ValdeTec.Network;

namespace GrpcAgentService
{
    /// <summary>
    /// Gives web features (banners) the account server's base address.
    /// </summary>
    public static class RequestHelper
    {
        /// <summary>
        /// The configured API base address without a trailing slash; empty when none is set.
        /// </summary>
        public static Task<string> GetAPI()
        {
            return Task.FromResult(MApiHttpClient.GetBaseUrl());
        }
    }
}
