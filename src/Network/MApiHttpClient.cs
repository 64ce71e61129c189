using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValdeTec.Api.Common;
using ValdeTec.Model;
using ValdeTec.Tools;
using ValdeTec.UIHandle;

namespace ValdeTec.Network
{
    /// <summary>
    /// Client of the account API. Every call posts a RequestMessage envelope (token, router,
    /// uniCode, params, version) to the API address and turns the ReplyMessage (code, message,
    /// data) into a UIResponse: code 200 is Success, 401 is TokenError, anything else Failed, and
    /// the code itself is kept as ServiceCode. Data is always the reply's string dictionary.
    /// The address is Setting.apiUrl, else the VALDETEC_API_URL environment variable; with
    /// neither set every request fails without any traffic.
    /// </summary>
    public class MApiHttpClient
    {
        private static readonly Lazy<MApiHttpClient> lazy = new Lazy<MApiHttpClient>(() => new MApiHttpClient());
        public static MApiHttpClient Instance => lazy.Value;

        public const string ApiUrlEnvironment = "VALDETEC_API_URL";
        public const int ReplySuccess = 200;
        public const int ReplyTokenError = 401;

        /// <summary>
        /// The last request got an answer from the server (any reply code).
        /// </summary>
        public static bool NetworkSuccess { get; private set; }
        /// <summary>
        /// The last abilities query was answered with success.
        /// </summary>
        public static bool isBackHeartSuccess { get; private set; }
        /// <summary>
        /// The server asked for a forced update in its last abilities answer.
        /// </summary>
        public static bool isMustUpdate { get; private set; }
        /// <summary>
        /// The trial key of this device has already been used, per the server.
        /// </summary>
        public static bool isbeenTrialKey { get; private set; }
        /// <summary>
        /// Hours left before the device licence expires, per the server.
        /// </summary>
        public static int deviceExpireInt { get; private set; }

        private readonly CookieContainer cookies = new CookieContainer();
        private readonly HttpClient client;
        private readonly Config config = new Config();
        private string token;

        private MApiHttpClient()
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, UseCookies = true })
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
        }

        /// <summary>
        /// The API base address without a trailing slash, or "" when none is configured.
        /// </summary>
        public static string GetBaseUrl()
        {
            string url = PublicVar.Setting?.apiUrl;
            if (string.IsNullOrWhiteSpace(url))
            {
                url = Environment.GetEnvironmentVariable(ApiUrlEnvironment);
            }
            return string.IsNullOrWhiteSpace(url) ? "" : url.Trim().TrimEnd('/');
        }

        /// <summary>
        /// A new parameter map holding the fields that describe this computer; callers add the
        /// request's own fields to it.
        /// </summary>
        public static Dictionary<string, string> CreateDeviceMapField()
        {
            return new Dictionary<string, string>
            {
                { "hostname", Computer.Instance.HostName },
                { "os", Environment.OSVersion.VersionString },
                { "lang", PublicVar.CurrentCulture ?? "" }
            };
        }

        /// <summary>
        /// Usable licence-free: a cloud phone is connected, and cloud phones are not limited.
        /// </summary>
        public static bool CheckIsExisttCloud()
        {
            return UIMasterControl.devicePhoneDic.Values.Any(x => x.connectType == ConnectType.Cloud);
        }

        public void SetToken(int time, string accessToken)
        {
            token = accessToken;
        }

        /// <summary>
        /// Puts the current token into the cookie store, so later requests to the API address
        /// carry it as a cookie too.
        /// </summary>
        public void SetCookie()
        {
            string baseUrl = GetBaseUrl();
            if (string.IsNullOrEmpty(token) || !Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri uri))
            {
                return;
            }
            config.Cookie = "token=" + token;
            cookies.SetCookies(uri, config.Cookie);
        }

        public void SetTokenNull()
        {
            token = null;
            config.Cookie = null;
            string baseUrl = GetBaseUrl();
            if (Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri uri))
            {
                foreach (Cookie cookie in cookies.GetCookies(uri))
                {
                    cookie.Expired = true;
                }
            }
        }

        public async Task<UIResponse> LoginEmail(string email, string password, bool isRemember)
        {
            var mapfield = CreateDeviceMapField();
            mapfield.Add("email", email);
            mapfield.Add("password", password);
            mapfield.Add("isRemember", isRemember ? "1" : "0");
            return ApplyLogin(await CommonRequest("user.login_email", mapfield));
        }

        public async Task<UIResponse> Login(string phone, string verifyCode, string regionCode)
        {
            var mapfield = CreateDeviceMapField();
            mapfield.Add("phone", phone);
            mapfield.Add("verifyCode", verifyCode);
            mapfield.Add("regionCode", regionCode);
            return ApplyLogin(await CommonRequest("user.login", mapfield));
        }

        /// <summary>
        /// A sign-in answer that carries a token is used for the following requests.
        /// </summary>
        private UIResponse ApplyLogin(UIResponse response)
        {
            if (response.Code == UIResponseCode.Success && response.Data is Dictionary<string, string> data
                && data.TryGetValue("accessToken", out string accessToken) && !string.IsNullOrEmpty(accessToken))
            {
                SetToken(0, accessToken);
                SetCookie();
            }
            return response;
        }

        /// <summary>
        /// Asks the server for this device's abilities and passes its answer to the licence
        /// callbacks. When the server cannot be asked or refuses, the tools are limited.
        /// </summary>
        public async Task CheckAbility()
        {
            UIResponse response = await CommonRequest("device.ability", CreateDeviceMapField());
            if (response.Code != UIResponseCode.Success)
            {
                isBackHeartSuccess = false;
                PublicVar.limit_script_tt = PublicVar.limit_script_rcs = PublicVar.limit_files_backup = PublicVar.limit_script_whatsapp = true;
                APIAdapter.LimitChange(true);
                return;
            }
            isBackHeartSuccess = true;
            Dictionary<string, string> data = response.Data;
            // A flag the answer leaves out counts as limited. The plain state is set first, then
            // the UI callbacks run.
            PublicVar.limit_script_tt = !IsFlag(data, "limit_script_tt", "0");
            PublicVar.limit_script_rcs = !IsFlag(data, "limit_script_rcs", "0");
            PublicVar.limit_files_backup = !IsFlag(data, "limit_files_backup", "0");
            PublicVar.limit_script_whatsapp = !IsFlag(data, "limit_script_whatsapp", "0");
            APIAdapter.LimitChange(!IsFlag(data, "isLimit", "0"));
            isbeenTrialKey = IsFlag(data, "isbeenTrialKey", "1");
            int.TryParse(data.GetValueOrDefault("expireHours"), out int hours);
            deviceExpireInt = hours;
            bool mustUpdate = IsFlag(data, "isMustUpdate", "1");
            isMustUpdate = isMustUpdate || mustUpdate;
            APIAdapter.SetIsVip(IsFlag(data, "isVip", "1"));
            APIAdapter.NoticeDeviceExpire(IsFlag(data, "isExpire", "1"), hours);
            PublicVar.Latest = data.GetValueOrDefault("latest") ?? PublicVar.Latest;
            if (mustUpdate)
            {
                APIAdapter.updateLoad(true, data.GetValueOrDefault("latest") ?? "");
            }
            else if (!isUpdateOffered && !string.IsNullOrEmpty(PublicVar.Latest) && PublicVar.Latest != PublicVar.Version)
            {
                // A newer version is offered once a run; ShowUpdate leaves out one the user postponed.
                isUpdateOffered = true;
                APIAdapter.updateLoad(false, PublicVar.Latest);
            }
        }

        private static bool isUpdateOffered;

        private static bool IsFlag(Dictionary<string, string> data, string key, string value)
        {
            return data.TryGetValue(key, out string v) && v == value;
        }

        public Task<UIResponse> CommonRequest(string router, Dictionary<string, string> mapField)
        {
            return Send(router, mapField, json => new StringContent(json, Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Like CommonRequest, as multipart form data: the envelope goes in the "data" part, and
        /// each file in a part named by its key. A file that cannot be read fails the request.
        /// </summary>
        public Task<UIResponse> CommonRequestFile(string router, Dictionary<string, string> mapField, Dictionary<string, string> files)
        {
            return Send(router, mapField, json =>
            {
                var content = new MultipartFormDataContent();
                content.Add(new StringContent(json, Encoding.UTF8, "application/json"), "data");
                foreach (var file in files)
                {
                    var stream = new FileStream(file.Value, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    content.Add(new StreamContent(stream), file.Key, Path.GetFileName(file.Value));
                }
                return content;
            });
        }

        private static UIResponse Failed(string message, int serviceCode = 0)
        {
            return new UIResponse { Code = UIResponseCode.Failed, ServiceCode = serviceCode, Message = message, Data = new Dictionary<string, string>() };
        }

        private async Task<UIResponse> Send(string router, Dictionary<string, string> mapField, Func<string, HttpContent> createContent)
        {
            string baseUrl = GetBaseUrl();
            if (string.IsNullOrEmpty(baseUrl))
            {
                return Failed("api url is not set");
            }
            var request = new RequestMessage
            {
                token = token ?? "",
                router = router,
                uniCode = Computer.Instance.uniCode,
                @params = mapField ?? new Dictionary<string, string>(),
                version = PublicVar.Version ?? ""
            };
            try
            {
                using HttpContent content = createContent(request.ToJson());
                using HttpResponseMessage httpResponse = await client.PostAsync(baseUrl + "/api", content);
                NetworkSuccess = true;
                string text = await httpResponse.Content.ReadAsStringAsync();
                if (!httpResponse.IsSuccessStatusCode)
                {
                    return Failed(httpResponse.ReasonPhrase, (int)httpResponse.StatusCode);
                }
                ReplyMessage reply = JsonConvert.DeserializeObject<ReplyMessage>(text);
                return new UIResponse
                {
                    Code = reply.code == ReplySuccess ? UIResponseCode.Success : reply.code == ReplyTokenError ? UIResponseCode.TokenError : UIResponseCode.Failed,
                    ServiceCode = reply.code,
                    Message = reply.message,
                    Data = reply.data ?? new Dictionary<string, string>()
                };
            }
            catch (Exception ex)
            {
                if (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    NetworkSuccess = false;
                }
                FlashLogger.Error(router + " " + ex.Message, ex);
                return Failed(ex.Message);
            }
        }
    }
}
