// Stand-in for AdvancedSharpAdbClient (the fork with settable ports), written for ValdeTec:
// the error raised for a FAIL reply or a failed adb process.
using AdvancedSharpAdbClient.Models;

namespace AdvancedSharpAdbClient.Exceptions
{
    public class AdbException : Exception
    {
        public AdbResponse Response { get; }

        public AdbException(string message, AdbResponse response = null) : base(message)
        {
            Response = response;
        }
    }
}
