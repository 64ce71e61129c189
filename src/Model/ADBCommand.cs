/*
 * Pairs a command string with an isHost flag, and holds no logic.
 */
namespace ValdeTec.Model;

public class ADBCommand
{
    public bool isHost { get; set; }

    //adb参数
    public string command { get; set; }
}
