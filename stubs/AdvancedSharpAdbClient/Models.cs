// Stand-in for AdvancedSharpAdbClient (the fork with settable ports), written for ValdeTec:
// the reply and result types of the Models namespace.
namespace AdvancedSharpAdbClient.Models
{
    /// <summary>An OKAY or FAIL reply of the adb server.</summary>
    public record AdbResponse(bool Okay, string Message);

    public enum StartServerResult
    {
        Started,
        AlreadyRunning,
        RestartedOutdatedDaemon
    }
}
