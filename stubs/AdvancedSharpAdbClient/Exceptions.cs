// Stand-in for AdvancedSharpAdbClient (the fork with settable ports), written for ValdeTec:
// the error raised for a FAIL reply or a failed adb process.
namespace AdvancedSharpAdbClient.Exceptions
{
    public class AdbException : Exception
    {
        public AdbException(string message) : base(message)
        {
        }
    }
}
