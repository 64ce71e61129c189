using ValdeTec.Disruptor.Connect;
using ValdeTec.UIHandle;

namespace ValdeTec.ScrcpyNet
{
    /// <summary>
    /// The phone-side screen servers of all phones.
    /// </summary>
    public class Scrcpy
    {
        /// <summary>
        /// Set when a setting that the servers take at start changed; the next adb start then
        /// restarts every server.
        /// </summary>
        public static bool isNewServerStart;

        /// <summary>
        /// Restarts the server of every phone this program drives itself (shared-in phones are
        /// driven by their owner).
        /// </summary>
        public static void ServerAllStart()
        {
            isNewServerStart = false;
            foreach (var phone in UIMasterControl.devicePhoneDic.Values.Where(x => !x.isBeShare && !x.isStop))
            {
                phone.ReStartServer();
            }
        }
    }

    /// <summary>
    /// File names the phone file system accepts.
    /// </summary>
    public static class ScrcpySendFile
    {
        private static readonly char[] InvalidChars = { '"', '*', '/', ':', '<', '>', '?', '\\', '|', '\0' };

        public static bool IsValidFilename(string fileName)
        {
            return !string.IsNullOrWhiteSpace(fileName) && fileName != "." && fileName != ".."
                && fileName.IndexOfAny(InvalidChars) < 0 && !fileName.Any(char.IsControl);
        }
    }
}

namespace ScrcpyNet.Scrcpy
{
    /// <summary>
    /// Start options of the phone-side server.
    /// </summary>
    public class ScrcpySetting
    {
        /// <summary>
        /// The server checks that the client speaks its version.
        /// </summary>
        public static string ServerVersion = "3.1";

        public int Fps { get; set; }
        public int MaxSize { get; set; }
        public int Bitrate { get; set; }
        public bool IsAudio { get; set; }
        public bool IsAutoStopScreen { get; set; }
        public bool StayAwake { get; set; }
        /// <summary>
        /// "0" H.264, "1" H.265, "2" AV1 (as Setting.videoCodec).
        /// </summary>
        public string VideoCodec { get; set; } = "0";

        public static ScrcpySetting FromSetting(bool isHost)
        {
            var setting = ValdeTec.PublicVar.Setting;
            return new ScrcpySetting
            {
                Fps = ValdeTec.UIHandle.UIWindow.Getrefresh_rate(isHost),
                MaxSize = ValdeTec.UIHandle.UIWindow.Getresolving_power(isHost),
                Bitrate = ValdeTec.UIHandle.UIWindow.GetBitrate(isHost),
                // Only the host view plays sound.
                IsAudio = isHost && setting?.isAudio == "1",
                IsAutoStopScreen = setting?.isAutoStopScreen == "1",
                StayAwake = setting?.stayAwake == "1",
                VideoCodec = string.IsNullOrEmpty(setting?.videoCodec) ? "0" : setting.videoCodec,
            };
        }

        public string ToArgs()
        {
            var codec = VideoCodec == "1" ? "h265" : VideoCodec == "2" ? "av1" : "h264";
            var args = $"tunnel_forward=true control=true video_codec={codec} audio={(IsAudio ? "true" : "false")} audio_codec=opus video_bit_rate={Bitrate} stay_awake={(StayAwake ? "true" : "false")} power_off_on_close={(IsAutoStopScreen ? "true" : "false")} cleanup=true send_device_meta=true send_frame_meta=true send_dummy_byte=true send_codec_meta=true clipboard_autosync=false";
            if (MaxSize > 0)
            {
                args += $" max_size={MaxSize}";
            }
            if (Fps > 0)
            {
                args += $" max_fps={Fps}";
            }
            return args;
        }
    }
}
