/*
 * Defines request, reply and heartbeat message shapes plus a two-flag network status record.
 * RequestMessage serialises itself without a JSON library. ToJson writes an opening brace, then
 * each non-null string field and a non-empty params object in a fixed order, then a closing brace.
 * EscapeJson is applied to every value and every dictionary key.
 */
using System.Text;

namespace ValdeTec.Model;


public class RequestMessage
{
    /// <summary>
    /// 请求时的token
    /// </summary>
    public string token { get; set; }

    /// <summary>
    /// 路由
    /// </summary>
    public string router { get; set; }

    /// <summary>
    /// 唯一码（反馈请求结果的依据）
    /// </summary>
    public string uniCode { get; set; }

    /// <summary>
    /// 参数
    /// </summary>
    public Dictionary<string, string> @params { get; set; } = new Dictionary<string, string>();


    /// <summary>
    /// 版本号
    /// </summary>
    public string version { get; set; }

    /// <summary>
    /// Example: token "a", router and uniCode null, empty params and version "1" produce
    /// {"token":"a","version":"1"}. A message with every field null or empty produces {}.
    /// </summary>
    public string ToJson()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append("{");

        AppendProperty(sb, nameof(token), token);
        AppendProperty(sb, nameof(router), router);
        AppendProperty(sb, nameof(uniCode), uniCode);
        // nameof(@params) yields "params", so the JSON key carries no @ sign.
        AppendDictionary(sb, nameof(@params), @params);
        AppendProperty(sb, nameof(version), version);

        sb.Append("}");
        return sb.ToString();
    }

    private void AppendProperty(StringBuilder sb, string key, string value)
    {
        if (value != null)
        {
            // A length above 1 means something already follows the opening brace, so a comma is
            // needed. This depends on ToJson writing only "{" before the first property.
            if (sb.Length > 1)
                sb.Append(",");
            sb.Append("\"").Append(key).Append("\":\"").Append(EscapeJson(value)).Append("\"");
        }
    }

    private void AppendDictionary(StringBuilder sb, string key, Dictionary<string, string> dictionary)
    {
        // An empty dictionary omits the params key entirely instead of writing an empty object.
        if (dictionary.Count > 0)
        {
            if (sb.Length > 1)
                sb.Append(",");
            sb.Append("\"").Append(key).Append("\":{");
            bool firstEntry = true;
            // Entries are written in the dictionary's enumeration order, with firstEntry
            // suppressing the comma before the first pair.
            foreach (var entry in dictionary)
            {
                if (!firstEntry)
                    sb.Append(",");
                sb.Append("\"").Append(EscapeJson(entry.Key)).Append("\":\"").Append(EscapeJson(entry.Value)).Append("\"");
                firstEntry = false;
            }
            sb.Append("}");
        }
    }
    /// <summary>
    /// The backslash is replaced first, so backslashes added by the later replacements are not
    /// doubled again. Only backslash, quote and the five listed control characters are rewritten;
    /// every other character passes through unchanged.
    /// </summary>
    private string EscapeJson(string value)
    {
        return value
            .Replace("\\", "\\\\")
            .Replace("\"", "\\\"")
            .Replace("\b", "\\b")
            .Replace("\f", "\\f")
            .Replace("\n", "\\n")
            .Replace("\r", "\\r")
            .Replace("\t", "\\t");
    }

}
public class ReplyMessage
{
    public int code { get; set; }

    public string message { get; set; }

    public Dictionary<string, string> data { get; set; }

}


/// <summary>
/// Every heartbeat field is a string, including numeric-looking ones such as maxDevice and unix.
/// </summary>
public class HeartbeatRequest
{
    public string token { get; set; }
    public string md5 { get; set; }
    public string version { get; set; }
    public string maxDeviceSeconds { get; set; }
    public string maxDevice { get; set; }
    public string uniCode { get; set; }

    public string unix { get; set; }
    public string base64 { get; set; }
    public string gpu { get; set; }
}

/// <summary>
/// Carries the same fields as HeartbeatRequest except maxDeviceSeconds and maxDevice.
/// </summary>
public class HeartbeatRequest2
{
    public string token { get; set; }
    public string md5 { get; set; }
    public string version { get; set; }
    public string unix { get; set; }
    public string base64 { get; set; }
    public string uniCode { get; set; }
    public string gpu { get; set; }
}

public class UpdateRequest
{
    public string md5 { get; set; }
    public string version { get; set; }
}
/// <summary>
/// As a record, two NetworkInfo instances compare equal when both flags match.
/// </summary>
public record NetworkInfo
{
    bool _IsNetwork;
    public bool IsNetwork { get => _IsNetwork; set => _IsNetwork = value; }

    bool _IsBackCore;
    public bool IsBackCore { get => _IsBackCore; set => _IsBackCore = value; }

}
