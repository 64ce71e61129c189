using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValdeTec.Tools
{
    /// <summary>
    /// JSON 序列化（Newtonsoft.Json）
    /// </summary>
    public static class JsonHelper
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T ToObject<T>(this string json)
        {
            // Null or empty text gives default(T) instead of a parser error.
            return string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 接口返回的 Data 可能是字符串，也可能是已解析的 JSON 节点
        /// </summary>
        public static T ToObject<T>(object obj)
        {
            return obj switch
            {
                null => default,
                string json => ToObject<T>(json),
                JToken token => token.ToObject<T>(),
                _ => ToObject<T>(ToJson(obj))
            };
        }
    }
}
