/*
 * Holds a token, uid and two URL strings, with no behaviour.
 */
namespace ValdeTec.Model;

public class CloudToken
{
    public string token { get; set; }
    public string uid { get; set; }
    public string url { get; set; }
    public string offUrl { get; set; }

}
