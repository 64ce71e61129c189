/*
 * Opens and closes devices on a cloud phone service over HTTP GET, through one shared instance.
 * GetClientAndToken builds a shared HttpClient and fetches url, offUrl, token and uid through
 * MApiHttpClient's "cloud.get_token" request, then reuses them until 24 hours pass or SetTokenNull
 * forces a refresh. OpenClound and CloseClound build a query from those static values and read it
 * with GetData. If the JSON status is -5 or -6, they refresh the token and retry once. OpenClound
 * logs any exception and returns null, while CloseClound lets exceptions reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ValdeTec.Model;
using ValdeTec.Tools;

namespace ValdeTec.Network
{
    /// <summary>
    /// 云手机用的 HttpClient
    /// </summary>
    public class CloudHttpClient
    {
        /// <summary>
        /// 单例模式
        /// </summary>
        private static readonly Lazy<CloudHttpClient> lazy = new Lazy<CloudHttpClient>(() => new CloudHttpClient());
        /// <summary>
        ///  单例模式
        /// </summary>
        public static CloudHttpClient Instance
        {
            get
            {
                // Lazy<T> uses thread-safe execution-and-publication mode by default, so the
                // constructor runs at most once even under concurrent first access.
                return lazy.Value;
            }
        }

        private CloudHttpClient()
        {
        }



        /// <summary>
        /// All callers share this one client, and GetClientAndToken replaces it on every refresh.
        /// </summary>
        private static HttpClient client;

        /// <summary>
        /// token, uid, url and offUrl are assigned only inside GetClientAndToken while it holds
        /// lockerShareDic.
        /// </summary>
        public static string token { get; private set; }
        public static string uid { get; private set; }
        public static string url { get; private set; }
        public static string offUrl { get; private set; }
        /// <summary>
        /// An initial count of 1 lets only one refresh run at a time, and SemaphoreSlim allows
        /// awaiting inside the guarded block, which a lock statement does not.
        /// </summary>
        private static SemaphoreSlim lockerShareDic = new SemaphoreSlim(1, 1);

        /// <summary>
        /// 开启云
        /// </summary>
        /// <param name="deviceid"></param>
        /// <returns></returns>
        public async Task<OpenCloundRespon> OpenClound(string deviceid)
        {
            try
            {
                var client = await GetClientAndToken();

                // For deviceid "d1", this yields url followed by
                // ?device=d1&uid=<uid>&token=<token>, with the values read after the refresh
                // above.
                var requestUri = $"{url}?device={deviceid}&uid={uid}&token={token}";
                var result = await GetData(client, requestUri);
                // GetData returns only on a success status, so this catches a successful response
                // with an empty body.
                if (string.IsNullOrEmpty(result))
                    throw new Exception("OpenClound fail null");


                OpenCloundRespon openCloundRespon = JsonHelper.ToObject<OpenCloundRespon>(result);
                // The code reacts to -5 or -6 by forcing a new token and repeating the same
                // request once, and it does not check the retry's status again here.
                if (openCloundRespon.status == -5 || openCloundRespon.status == -6)
                {
                    SetTokenNull();
                    client = await GetClientAndToken();

                    requestUri = $"{url}?device={deviceid}&uid={uid}&token={token}";
                    result = await GetData(client, requestUri);
                    if (string.IsNullOrEmpty(result))
                        throw new Exception("OpenClound fail null2");

                    openCloundRespon = JsonHelper.ToObject<OpenCloundRespon>(result);
                }

                // A nonzero status is reported and logged, but the response is still returned, so
                // callers must check status themselves.
                if (openCloundRespon.status != 0)
                {
                    // Matching is by substring in this order, so "zh-CN" takes the first branch,
                    // and an unmatched culture falls through to English.
                    if (PublicVar.CurrentCulture.Contains("zh"))
                    {
                        PublicVar.ShowMeg($"云手机服务商出现错误，错误原因:{openCloundRespon.msg}  错误码:{openCloundRespon.status}");
                    }
                    else if (PublicVar.CurrentCulture.Contains("ko"))
                    {
                        PublicVar.ShowMeg($"클라우드 휴대폰 서비스 업체 오류, 오류 원인: {openCloundRespon.msg} 오류 코드: {openCloundRespon.status}");
                    }
                    else if (PublicVar.CurrentCulture.Contains("ru"))
                    {
                        PublicVar.ShowMeg($"Ошибка у провайдера облачных телефонов, причина ошибки: код ошибки {openCloundRespon.msg}: {openCloundRespon.status}");
                    }
                    else if (PublicVar.CurrentCulture.Contains("vi"))
                    {
                        PublicVar.ShowMeg($"Dịch vụ điện thoại đám mây gặp lỗi, nguyên nhân lỗi: {openCloundRespon.msg} Mã lỗi: {openCloundRespon.status}");
                    }
                    else
                    {
                        PublicVar.ShowMeg($"Cloud mobile service provider encountered an error, error reason: {openCloundRespon.msg} Error code: {openCloundRespon.status}");
                    }


                    FlashLogger.Error($"OpenClound fail: {openCloundRespon.msg} Error code: {openCloundRespon.status}");
                }


                return openCloundRespon;
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);
                // A failure anywhere, whether in the token fetch, the request or the JSON parse,
                // is logged and returned as null rather than thrown.
                return null;
            }
        }

        /// <summary>
        /// 关闭所有云
        /// </summary>
        /// <param name="deviceids"></param>
        public async Task<OpenCloundRespon> CloseClound(string deviceids)
        {
            // There is no try here, so a failed token fetch or a GetData exception propagates to
            // the caller.
            var client = await GetClientAndToken();

            var requestUri = $"{offUrl}?device={deviceids}&uid={uid}&token={token}";
            var result = await GetData(client, requestUri);
            OpenCloundRespon openCloundRespon = JsonHelper.ToObject<OpenCloundRespon>(result);
            if (openCloundRespon.status == -5 || openCloundRespon.status == -6)
            {
                SetTokenNull();
                client = await GetClientAndToken();

                requestUri = $"{offUrl}?device={deviceids}&uid={uid}&token={token}";
                result = await GetData(client, requestUri);
                openCloundRespon = JsonHelper.ToObject<OpenCloundRespon>(result);
                // The retry is attempted only once, and a second -5 or -6 throws instead of
                // returning the response.
                if (openCloundRespon.status == -5 || openCloundRespon.status == -6)
                {
                    throw new Exception($"token fail {openCloundRespon.status}");
                }
            }


            return openCloundRespon;
        }


        /// <summary>
        /// 发送 GET 请求到指定的 URL 并返回响应结果。
        /// </summary>
        /// <param name="client">用于发送请求的 HttpClient 对象。</param>
        /// <param name="requestUri">要请求的 URL。</param>
        /// <returns>响应结果的字符串表示。</returns>
        public async Task<string> GetData(HttpClient client, string requestUri)
        {
            try
            {
                // The client's 60-second timeout applies, and a timeout surfaces as an exception
                // caught below.
                HttpResponseMessage response = await client.GetAsync(requestUri);

                if (response.IsSuccessStatusCode)
                {
                    var responseData = await response.Content.ReadAsStringAsync();
                    return responseData;
                }
                else
                {
                    FlashLogger.Error($"HTTP GET request failed with status code {response.StatusCode}");

                    if (PublicVar.CurrentCulture.Contains("zh"))
                    {
                        PublicVar.ShowMeg($"云手机服务商网络不稳定，正在重新尝试...code {response.StatusCode}");
                    }
                    else if (PublicVar.CurrentCulture.Contains("ko"))
                    {
                        PublicVar.ShowMeg($"클라우드 휴대전화 서비스 업체 네트워크 불안정, 재시도 중..code {response.StatusCode}");
                    }
                    else if (PublicVar.CurrentCulture.Contains("ru"))
                    {
                        PublicVar.ShowMeg($"Сеть облачных провайдеров нестабильна и снова пытается...code {response.StatusCode}");
                    }
                    else if (PublicVar.CurrentCulture.Contains("vi"))
                    {
                        PublicVar.ShowMeg($"Mạng lưới nhà cung cấp dịch vụ điện thoại đám mây không ổn định và đang thử lại...code {response.StatusCode}");
                    }
                    else
                    {
                        PublicVar.ShowMeg($"The cloud mobile service provider's network is unstable and is trying again...code {response.StatusCode}");
                    }
                    // This throw is inside the try, so the catch below also logs and shows the
                    // generic message before rethrowing.
                    throw new HttpRequestException($"HTTP GET request failed with status code {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                FlashLogger.Error(ex.Message, ex);

                if (PublicVar.CurrentCulture.Contains("zh"))
                {
                    PublicVar.ShowMeg("云手机服务商网络不稳定，正在重新尝试...");
                }
                else if (PublicVar.CurrentCulture.Contains("ko"))
                {
                    PublicVar.ShowMeg("클라우드 휴대전화 서비스 업체 네트워크 불안정, 재시도 중..");
                }
                else if (PublicVar.CurrentCulture.Contains("ru"))
                {
                    PublicVar.ShowMeg("Сеть облачных провайдеров нестабильна и снова пытается...");
                }
                else if (PublicVar.CurrentCulture.Contains("vi"))
                {
                    PublicVar.ShowMeg("Mạng lưới nhà cung cấp dịch vụ điện thoại đám mây không ổn định và đang thử lại...");
                }
                else
                {
                    PublicVar.ShowMeg("The cloud mobile service provider's network is unstable and is trying again...");
                }
                // Callers therefore get either the body of a success response or an exception,
                // never a null result.
                throw ex;
            }
        }






        /// <summary>
        /// Starts at class load time, so the first refresh is triggered by client being null and
        /// token being empty, not by age.
        /// </summary>
        private static DateTime clientTimeOut = DateTime.Now;
        /// <summary>
        /// 设置token 过期
        /// </summary>
        public void SetTokenNull()
        {
            // The token is marked expired, so the next GetClientAndToken builds a fresh client
            // and fetches a new token and uid. The old values stay until then, so a caller
            // already past its refresh never reads a null client, token or uid.
            clientTimeOut = DateTime.MinValue;
        }

        /// <summary>
        /// 获取 HttpClient 和 Token
        /// </summary>
        /// <returns></returns>
        public async static Task<HttpClient> GetClientAndToken()
        {
            // The fast path runs without the lock. If the last refresh was at 09:00, a call at
            // 08:59 the next day sees 23.98 hours and reuses the client, while a call at 09:00
            // refreshes. After SetTokenNull, Now minus MinValue is far over 24 hours.
            if (client == null || ((DateTime.Now - clientTimeOut).TotalHours >= (24)) || string.IsNullOrEmpty(token))
            {
                await lockerShareDic.WaitAsync();
                try
                {
                    // This rechecks after waiting, so callers queued behind a finished refresh
                    // reuse its result instead of fetching again.
                    if (client == null || ((DateTime.Now - clientTimeOut).TotalHours >= (24)) || string.IsNullOrEmpty(token))
                    {
                        client = new HttpClient();
                        // ConnectionClose sets the Connection: close header, asking the server to
                        // close each connection after its response.
                        client.DefaultRequestHeaders.ConnectionClose = true;
                        client.Timeout = TimeSpan.FromSeconds(60);

                        // The fields built here are sent to the token request.
                        Dictionary<string, string> di = MApiHttpClient.CreateDeviceMapField();
                        var res = await MApiHttpClient.Instance.CommonRequest("cloud.get_token", di);

                        if (res.Code != UIResponseCode.Success)
                        {
                            throw new Exception("get_token fail " + res.Message);
                        }
                        // The token payload is read from the "result" entry of the response data.
                        var cloudToken = JsonHelper.ToObject<CloudToken>(res.Data["result"]);
                        url = cloudToken.url;
                        offUrl = cloudToken.offUrl;
                        token = cloudToken.token;

                        // The urls and token are stored before this check, so an empty token
                        // remains empty and the next call retries the refresh.
                        if (string.IsNullOrEmpty(token)) throw new Exception("get_token fail null");

                        uid = cloudToken.uid;

                        // The timestamp is updated only after a successful fetch, so a failed
                        // fetch leaves the next call still due for a refresh.
                        clientTimeOut = DateTime.Now;
                    }
                }
                finally
                {
                    // Releasing in finally keeps a failed fetch from blocking every later caller.
                    lockerShareDic.Release();
                }
            }
            return client;
        }
    }
}
