/*
 * Links a box IP and slot number to device and OTG ids.
 */
namespace ValdeTec.Model;

public class BoxDeviceInfo
{
    public string BoxIp { get; set; }
    public int No { get; set; }
    public string DeviceId { get; set; }
    public string OtgDeviceId { get; set; }
}
