/*
 * Pairs an error count with a DeviceState from the ADB client library.
 */
using AdvancedSharpAdbClient;

namespace ValdeTec.Model;

public class DeviceBrokenModel
{
    public int errCount { get; set; }
    public DeviceState State { get; set; }
}
