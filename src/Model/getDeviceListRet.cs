/*
 * Wraps an order_devices list with an int total, with no logic.
 */
namespace ValdeTec.Model;

public class getDeviceListRet
{
    public List<order_devices> order_Devices { get; set; }
    public int total { get; set; }
}
