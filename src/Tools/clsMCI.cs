using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 用 winmm 的 MCI 播放音频文件（提示音）
    /// </summary>
    public class clsMCI
    {
        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        private static extern int mciSendString(string command, StringBuilder returnString, int returnLength, IntPtr callback);

        // 同一时间只放一个提示音：再次播放时先关闭上一个
        private const string alias = "clsMCI";

        public string FileName { get; set; }

        /// <summary>
        /// 从头播放 FileName
        /// </summary>
        public void play()
        {
            if (string.IsNullOrEmpty(FileName) || !File.Exists(FileName))
            {
                return;
            }
            // The close result is ignored, since nothing may be open under the alias yet; open
            // fails while the alias is still in use.
            mciSendString($"close {alias}", null, 0, IntPtr.Zero);
            // Quotes keep a path with spaces as one argument; a non-zero result is an MCI error
            // code.
            int ret = mciSendString($"open \"{FileName}\" type mpegvideo alias {alias}", null, 0, IntPtr.Zero);
            if (ret != 0)
            {
                FlashLogger.Error($"mci open fail {ret} {FileName}");
                return;
            }
            // play returns at once without waiting for the sound to end.
            mciSendString($"play {alias}", null, 0, IntPtr.Zero);
        }
    }
}
