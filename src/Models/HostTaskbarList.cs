/*
 * Plain data holder for a taskbar entry's name, label, active flag and sort order.
 */
namespace ValdeTec.Models;

public class HostTaskbarList
{
    public string name { get; set; }
    public string label { get; set; }
    public bool isActive { get; set; }
    public int sort { get; set; }
}
