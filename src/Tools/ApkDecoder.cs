/*
 * Reads an APK's label and icon in the background. The constructor queues Decode on the thread
 * pool, which runs aapt dump badging and parses the label and the highest-density PNG icon path
 * from its output. It then reads that icon entry from the APK as Base64. A missing aapt raises
 * only AaptNotFoundEvent. In every other case InfoParsedEvent is raised at the end, even after a
 * failure, with whatever was found.
 */
using System.IO;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 读取 APK 的应用名和图标：后台用 tools\aapt.exe dump badging 取名称与图标路径，再从 APK 中取出图标（PNG，Base64）。
    /// 完成后触发 InfoParsedEvent；找不到 aapt 时触发 AaptNotFoundEvent
    /// </summary>
    public class ApkDecoder
    {
        public string ApkPath { get; }
        /// <summary>
        /// Empty string, not null, when neither label line matches, because an unmatched Regex
        /// group yields "".
        /// </summary>
        public string AppName { get; private set; }
        /// <summary>
        /// Stays null when no PNG icon is listed or its entry is not in the archive.
        /// </summary>
        public string AppIcon { get; private set; }

        public event Action<ApkDecoder> InfoParsedEvent;
        public event Action AaptNotFoundEvent;

        public ApkDecoder(string apkPath)
        {
            ApkPath = apkPath;
            Task.Run(Decode);
        }

        private void Decode()
        {
            string aaptPath = Path.Combine(PublicVar.AppPath, "tools", "aapt.exe");
            if (!File.Exists(aaptPath))
            {
                AaptNotFoundEvent?.Invoke();
                return;
            }
            try
            {
                var startInfo = new ProcessStartInfo(aaptPath)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                // ArgumentList quotes each argument, so an APK path with spaces reaches aapt as
                // one argument.
                startInfo.ArgumentList.Add("dump");
                startInfo.ArgumentList.Add("badging");
                startInfo.ArgumentList.Add(ApkPath);
                string output;
                using (var process = Process.Start(startInfo))
                {
                    process.ErrorDataReceived += (_, _) => { };
                    // Stderr is drained asynchronously and discarded, so a full error pipe cannot
                    // stall aapt while stdout is read to its end.
                    process.BeginErrorReadLine();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }

                AppName = Regex.Match(output, @"^application-label:'([^']*)'", RegexOptions.Multiline).Groups[1].Value;
                if (string.IsNullOrEmpty(AppName))
                {
                    // Fallback for output that carries the label inside the "application:" line
                    // instead of its own line.
                    AppName = Regex.Match(output, @"^application: label='([^']*)'", RegexOptions.Multiline).Groups[1].Value;
                }

                // 取密度最高的 PNG 图标（自适应图标是 xml，无法直接显示）
                string iconPath = Regex.Matches(output, @"^application-icon-(\d+):'([^']*)'", RegexOptions.Multiline)
                    .Where(x => x.Groups[2].Value.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => int.Parse(x.Groups[1].Value))
                    .Select(x => x.Groups[2].Value)
                    .FirstOrDefault();
                // Given application-icon-160:'res/a.png' and application-icon-480:'res/b.png', the
                // query above picks res/b.png. With no PNG entries, iconPath is null and the APK
                // is not opened.
                if (!string.IsNullOrEmpty(iconPath))
                {
                    using ZipArchive zip = ZipFile.OpenRead(ApkPath);
                    ZipArchiveEntry entry = zip.GetEntry(iconPath);
                    if (entry != null)
                    {
                        using Stream stream = entry.Open();
                        using var ms = new MemoryStream();
                        stream.CopyTo(ms);
                        AppIcon = Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged only; AppName or AppIcon keep whatever was set before the failure.
                FlashLogger.Error("ApkDecoder " + ApkPath + " " + ex.Message, ex);
            }
            // Outside the try, so subscribers are notified after failures as well.
            InfoParsedEvent?.Invoke(this);
        }
    }
}
