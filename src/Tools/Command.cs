/*
 * Runs one command line through a hidden "cmd.exe /c" in a fixed working directory. isFree tracks
 * whether that command is still running. Stop kills the process tree and releases the process.
 */
using System.Diagnostics;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 在指定工作目录（adb 所在目录）用隐藏的 cmd.exe 执行一行命令；isFree 表示命令已结束
    /// </summary>
    public class Command
    {
        private readonly string workingDirectory;
        private Process process;

        public bool isFree { get; private set; } = true;

        public Command(string workingDirectory)
        {
            this.workingDirectory = workingDirectory;
        }

        public void RunCMD(string command)
        {
            isFree = false;
            process = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = "/c " + command,
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                },
                EnableRaisingEvents = true
            };
            // Raised because EnableRaisingEvents is set; it marks the command finished.
            process.Exited += (_, _) => isFree = true;
            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                // A process that failed to start raises no Exited, so isFree is reset here.
                isFree = true;
                FlashLogger.Error("RunCMD fail " + ex.Message, ex);
            }
        }

        /// <summary>
        /// 结束仍在运行的命令并释放进程
        /// </summary>
        public void Stop()
        {
            try
            {
                if (process != null && !isFree)
                {
                    // Kill(true) also ends the child processes that cmd.exe started.
                    process.Kill(true);
                }
            }
            catch (Exception)
            {
            }
            process?.Dispose();
            process = null;
            // Reset even when the kill threw, so the command always reads as free after Stop.
            isFree = true;
        }
    }
}
