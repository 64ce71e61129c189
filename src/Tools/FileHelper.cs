using System.IO;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 文件/目录操作（单例）；相对路径以程序目录为准
    /// </summary>
    public class FileHelper
    {
        private FileHelper() { }

        private static readonly Lazy<FileHelper> lazy = new(() => new FileHelper());

        public static FileHelper Instance => lazy.Value;

        private static string FullPath(string path)
        {
            // Rooted paths pass through; others are joined to PublicVar.AppPath, e.g. "logs"
            // becomes <AppPath>\logs.
            return Path.IsPathRooted(path) ? path : Path.Combine(PublicVar.AppPath, path);
        }

        public bool ExistsFile(string path)
        {
            // Null or empty counts as missing rather than reaching File.Exists.
            return !string.IsNullOrEmpty(path) && File.Exists(FullPath(path));
        }

        public void DeleteFile(string path)
        {
            if (ExistsFile(path))
            {
                File.Delete(FullPath(path));
            }
        }

        public bool ExistsDir(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(FullPath(path));
        }

        public void CreateDirectory(string path)
        {
            // Does nothing when the directory already exists.
            Directory.CreateDirectory(FullPath(path));
        }
    }
}
