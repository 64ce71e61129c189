/*
 * Tracks a per-device file name with count and fallcount numbers.
 */
namespace ValdeTec.Model;

public class FileNotify
{
    public string deviceId {  get; set; }


    public long count { get; set; }

    public string fileName { get; set; }

    public int fallcount { get; set; }
}
