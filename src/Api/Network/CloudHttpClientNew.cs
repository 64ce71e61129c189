/*
 * Sends GET requests to cloud phone service URLs over one shared HttpClient and turns each outcome
 * into an OpenCloundRespon. OpenClound and CloseClound take the client from GetClientAndToken and
 * pass it with the URL to GetData, which catches its own errors and maps them to status codes with
 * a message chosen by PublicVar.CurrentCulture. The static client is replaced once it is 24 hours
 * old, under a semaphore.
 */
using ValdeTec.Model;
using ValdeTec.Tools;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ValdeTec.Api.Network
{
    public class CloudHttpClientNew
    {

        #region  
        // 使用懒加载技术来避免应用程序启动时就创建对象
        private static readonly Lazy<CloudHttpClientNew> lazy = new Lazy<CloudHttpClientNew>(() => new CloudHttpClientNew());

        // 提供一个公共的静态属性来访问单例实例
        public static CloudHttpClientNew Instance
        {
            get { return lazy.Value; }
        }

        // 将构造函数设置为私有，以防止外部实例化
        private CloudHttpClientNew()
        {

        }
        #endregion
        public static string uid  {  get; private set; }
        public static string offUrl  {  get; private set; }

        private static HttpClient client;

        /// <summary>
        /// Returns null only if getting the client throws, because GetData reports request failures
        /// as a response with a status instead of throwing.
        /// </summary>
        public async Task<OpenCloundRespon> OpenClound(string openurl)
        {
            try
            {
                var client = await GetClientAndToken();
                var res = await GetData(client, openurl);
                return res;
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return null;
            }
        }
  

        /// <summary>
        /// Takes the same steps as OpenClound; only the URL passed in differs.
        /// </summary>
        public async Task<OpenCloundRespon> CloseClound(string openurl)
        {
            try
            {
                var client = await GetClientAndToken();
                var res = await GetData(client, openurl);
                return res;
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                return null;
            }
        }

        public async Task<OpenCloundRespon> GetData(HttpClient client, string requestUri)
        {
            try
            {

                // A request that runs past the 60-second client timeout throws here and is handled
                // by the catch below.
                var response = await client.GetAsync(requestUri);

                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();

                    // An empty body yields status 10000 without any parsing.
                    if (string.IsNullOrEmpty(responseBody))
                    {
                        return new OpenCloundRespon { status = 10000, msg = $"OpenClound fail null" };
                    }
                    return JsonHelper.ToObject<OpenCloundRespon>(responseBody);
                }
                else
                {
                    FlashLogger.Error($"HTTP GET request failed with status code {response.StatusCode}");
                    string msg = "";
                    // Contains is checked in this order, so zh-CN or zh-TW picks Chinese and a
                    // culture matching none gets English.
                    if (PublicVar.CurrentCulture.Contains("zh"))
                    {
                        msg = $"云手机服务商网络不稳定，正在重新尝试...code {response.StatusCode}";
                    }
                    else if (PublicVar.CurrentCulture.Contains("ko"))
                    {
                        msg = $"클라우드 휴대전화 서비스 업체 네트워크 불안정, 재시도 중..code {response.StatusCode}";
                    }
                    else if (PublicVar.CurrentCulture.Contains("ru"))
                    {
                        msg = $"Сеть облачных провайдеров нестабильна и снова пытается...code {response.StatusCode}";
                    }
                    else if (PublicVar.CurrentCulture.Contains("vi"))
                    {
                        msg = $"Mạng lưới nhà cung cấp dịch vụ điện thoại đám mây không ổn định và đang thử lại...code {response.StatusCode}";

                    }
                    else
                    {
                        msg = $"The cloud mobile service provider's network is unstable and is trying again...code {response.StatusCode}";
                    }

                    // The status adds the HTTP code to 10000, so 503 becomes 10503 and 404 becomes
                    // 10404.
                    return new OpenCloundRespon
                    {
                        status = 10000+ (int)response.StatusCode,
                        msg = msg,
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try ends here; it is logged and returned as a response,
                // never rethrown.
                FlashLogger.Error(ex.Message, ex);
                string msg = "";
                if (PublicVar.CurrentCulture.Contains("zh"))
                {
                    msg = "云手机服务商网络不稳定，正在重新尝试...";
                }
                else if (PublicVar.CurrentCulture.Contains("ko"))
                {
                    msg = "클라우드 휴대전화 서비스 업체 네트워크 불안정, 재시도 중..";
                }
                else if (PublicVar.CurrentCulture.Contains("ru"))
                {
                    msg = "Сеть облачных провайдеров нестабильна и снова пытается...";
                }
                else if (PublicVar.CurrentCulture.Contains("vi"))
                {
                    msg = "Mạng lưới nhà cung cấp dịch vụ điện thoại đám mây không ổn định và đang thử lại...";

                }
                else
                {
                    msg = "The cloud mobile service provider's network is unstable and is trying again...";
                }

                // No response exists here, so the fixed 10500 carries no HTTP code.
                return new OpenCloundRespon
                {
                    status = 10500,
                    msg = msg,
                };
            }
          

        }


        /// <summary>
        /// One permit, so one caller at a time builds the client; unlike lock, it can be awaited.
        /// </summary>
        static SemaphoreSlim lockerShareDic = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Creation time of the current client; the first build is forced by the null check, not by
        /// this value.
        /// </summary>
        static DateTime clientTimeOut = DateTime.Now;
        /// <summary>
        ///获取http client 
        /// </summary>
        public static async Task<HttpClient> GetClientAndToken()
        {
            // The unlocked check lets most calls return at once; it repeats inside the lock so a
            // caller that waited does not rebuild a client just made. Example: a client 25 hours
            // old gives 25 >= 24 and is replaced.
            if (client == null || (DateTime.Now - clientTimeOut).TotalHours >= 24)
            {
                //初始化client
                await lockerShareDic.WaitAsync();
                try
                {
                    if (client == null || (DateTime.Now - clientTimeOut).TotalHours >= 24)
                    {
                        client = new HttpClient();
                        // Sends Connection: close, so each request opens a new connection instead
                        // of reusing one.
                        client.DefaultRequestHeaders.ConnectionClose = true;
                        client.Timeout = TimeSpan.FromSeconds(60);
                        clientTimeOut = DateTime.Now;
                    }
                }
                finally
                {
                    // Released in finally so a failed build cannot leave the semaphore held and
                    // block later callers.
                    lockerShareDic.Release();
                }
            }
            return client;
        }
    }



}
