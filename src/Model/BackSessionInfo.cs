/*
 * Holds session fields, with start time, keep time and share type stored as strings.
 */
namespace ValdeTec.Model;

public class BackSessionInfo
{
    public string deviceIds { get; set; }

    public long sessionId { get; set; }

    public string startTime { get; set; }

    public string keepTime { get; set; }

    public string shareType { get; set; }

    public string to { get; set; }

    public string toHostname { get; set; }
}
