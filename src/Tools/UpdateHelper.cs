/*
 * Downloads an update installer into the "logs" folder under the application path, runs it
 * silently, and then shuts the running app down. One lazily created instance is reached through
 * Instance, and its DownloadProgress method is handed to the downloader as the progress callback.
 * DownUpdateLoad only fetches a given URL and reports whether that worked. BeginDownUpdateLoad
 * either reuses a file already in logs or asks UILogin for the download URL and fetches it, then
 * starts the installer and exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows.Forms;
using ValdeTec.Api.Common;
using ValdeTec.Controls;
using ValdeTec.Api.Tools;
using ValdeTec.UIHandle;

namespace ValdeTec.Tools
{
    /// <summary>
    /// 版本工具类（单列）
    /// </summary>
    public class UpdateHelper
    {
        private UpdateHelper() { }

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the instance once, on the first
        /// read of Instance, even when several threads ask at the same time.
        /// </summary>
        private static readonly Lazy<UpdateHelper> lazy = new(() => new UpdateHelper());

        //创建实例
        public static UpdateHelper Instance
        {
            get
            {
                return lazy.Value; //返回实例
            }
        }

        /// <summary>
        /// Serves as the downloader's progress callback, passing each value unchanged to
        /// APIAdapter.downloadProgress.
        /// </summary>
        public void DownloadProgress(double value)
        {
            APIAdapter.downloadProgress(value);
        }

        /// <summary>
        /// 下载更新
        /// </summary>
        /// <param name="downurl"></param>
        /// <returns></returns>
        public async Task<bool> DownUpdateLoad(string downurl)
        {
            // The local name is the URL's last segment, so a URL ending in "/pkg/setup.exe" is
            // saved as "setup.exe"; the query string added later is not part of it.
            string filename = Path.GetFileName(downurl);
            // A file left by an earlier download is removed first; a failed delete is ignored and
            // the download still goes ahead.
            try
            {
                if (File.Exists(Path.Combine(PublicVar.AppPath, "logs", filename)))
                {
                    File.Delete(Path.Combine(PublicVar.AppPath, "logs", filename));
                }
            }
            catch (Exception ex)
            {

            }
            if (!FileHelper.Instance.ExistsDir("logs"))
            {
                FileHelper.Instance.CreateDirectory("logs");
            }

            Action<double> updateProgress = DownloadProgress;

            // A number from 100 to 999 is appended as the t query parameter, so repeated requests
            // for the same file use varying URLs, while the file on disk keeps the plain name.
            var result = await DownloadHelper.DownloadFileAsync($"{downurl}?t={new Random().Next(100, 1000)}", Path.Combine(PublicVar.AppPath, "logs", filename), updateProgress);
            // On failure the partial file is deleted, so a later BeginDownUpdateLoad does not find
            // it in logs and run it.
            if (!result)
            {
                try {
                    File.Delete(Path.Combine(PublicVar.AppPath, "logs", filename));
                }
                catch (Exception ex) {
                    FlashLogger.Error(ex.Message, ex);
                }
                return false;
            }
            return true;
        }

        //开始下载
        public async Task BeginDownUpdateLoad(string filename)
        {
            // Every exception in the whole sequence is caught here, so the method never throws to
            // its caller.
            try
            {
                // If the named file is already in logs, it is run as it is, with no server request
                // and no download.
                if (FileHelper.Instance.ExistsFile(Path.Combine(PublicVar.AppPath, "logs", filename))) {
                }
                else
                {
                    // Otherwise the URL comes from the Data["download"] entry of the update info;
                    // a missing entry is swallowed and handled like an empty URL.
                    var response = await UILogin.Instance.getUpdateInfo();
                    if (response.Code == UIResponseCode.Success) {
                        string downUrl = "";
                        try
                        {
                            downUrl = response.Data["download"];
                        }
                        catch (Exception ex) {
                        }
                        if (string.IsNullOrEmpty(downUrl))
                        {
                            FlashLogger.Error($"getUpdateInfo:downUrl isnull");
                            PublicVar.ShowMeg($"downUrl isnull");
                            return;
                        }
                        // filename is replaced by the URL's last segment, so the caller's value
                        // only matters for the existence check above.
                        filename = Path.GetFileName(downUrl);
                        if (!FileHelper.Instance.ExistsDir("logs"))
                        {
                            FileHelper.Instance.CreateDirectory("logs");
                        }

                        Action<double> updateProgress = DownloadProgress;

                        var result = await DownloadHelper.DownloadFileAsync($"{downUrl}?t={new Random().Next(100, 1000)}", Path.Combine(PublicVar.AppPath, "logs", filename), updateProgress);
                        // If the download fails, the partial file is removed and the method
                        // returns before anything is installed.
                        if (!result)
                        {
                            try
                            {
                                File.Delete(Path.Combine(PublicVar.AppPath, "logs", filename));
                            }
                            catch (Exception ex)
                            {
                                FlashLogger.Error(ex.Message, ex);
                            }
                            return;
                        }
                    }
                    else {
                        FlashLogger.Error($"getUpdateInfo:{response.Code}:{response.Message}");
                        PublicVar.ShowMeg(response.Message??"");
                        return;
                    }
                }
                // Takes the last segment of the application folder path. For example, AppPath
                // "D:\Tools\App" gives "App", which becomes the "-App=1" argument. If AppPath
                // ended with a separator, the segment would be empty.
                string fileNameWithoutExtension = System.IO.Path.GetFileName(PublicVar.AppPath);
                System.Diagnostics.Process process = new();
                process.StartInfo.FileName = Path.Combine(PublicVar.AppPath, "logs", filename);
                // AppPath is appended without quotes after /D=, for example "/D=D:\Tools\App".
                process.StartInfo.Arguments = "-AutoInstall=1 -" + fileNameWithoutExtension + "=1 /S /D=" + PublicVar.AppPath;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.CreateNoWindow = true;
                process.Start();

                // Shutdown starts only after the installer has been launched: on the UI thread,
                // the WinForms loop is exited and the main window is closed, and any error is
                // ignored.
                _ = Task.Run(() => {
                    PublicVar.ThisWin.InvokeOnUiThreadIfRequired(() => {
                        try
                        {
                            Application.Exit();
                            Views.Windows.MainWindow.Quit();
                        }
                        catch (Exception ex)
                        {
                        }
                    });
                });

                // Alongside the shutdown, processes named "valdetec" are killed; the try wraps the
                // whole loop, so a failure on one process ends the loop for the rest.
                _ = Task.Run(() => {
                    try { 
                        foreach (var item in Process.GetProcessesByName("valdetec"))
                        {
                            item.Kill();
                        }
                    }
                    catch (Exception ex) { 
                    }
                });
            }
            catch (Exception ex) { 
            }
        }
    }
}
