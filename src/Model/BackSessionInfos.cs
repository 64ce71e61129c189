/*
 * Describes last-session data as two lists, send of SendData and recv of RecvData. Each entry
 * holds a session id, a counterpart name and host, start and expiry times as longs, an int share
 * type, a deviceIds string and a DeviceItem list.
 */
using ValdeTec.Models;

namespace ValdeTec.Model;

/// <summary>
/// SendData and RecvData differ only in recver and recverHost versus sender and senderHost.
/// </summary>
public class SendData
{
    public long sessionId {  get; set; }
    public string deviceIds { get; set; }
    public string recver { get; set; }
    public string recverHost { get; set; }
    public long startTime { get; set; }
    public long expTime { get; set; }
    public int shareType { get; set; }
    public List<DeviceItem> DeviceConnectModels { get; set; }
}

public class RecvData
{
    public long sessionId { get; set; }
    public string sender { get; set; }
    public string senderHost { get; set; }
    public long startTime { get; set; }
    public long expTime { get; set; }
    public int shareType { get; set; }
    public string deviceIds { get; set; }
    public List<DeviceItem> DeviceConnectModels { get; set; }
}
/// <summary>
/// Either list may be null, since neither property is initialised here.
/// </summary>
public class BackLastSessionInfos
{
    public List<SendData> send { get; set; }
    public List<RecvData> recv { get; set; }
}
