// Stand-in for AdvancedSharpAdbClient (the fork with settable ports), written for ValdeTec:
// the result type of the Models namespace.
namespace AdvancedSharpAdbClient.Models
{
    public enum StartServerResult
    {
        Started,
        AlreadyRunning,
        RestartedOutdatedDaemon
    }
}
