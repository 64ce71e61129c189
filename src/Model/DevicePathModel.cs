/*
 * Pairs a device id with a file path string.
 */
namespace ValdeTec.Model;

public class DevicePathModel
{
    public string deviceid { get; set; }

    public string filepath { get; set; }

}
