/*
 * Runs a three-page wizard whose page switches live in AdbMergeWindowViewModel; the window
 * registers itself with PublicVar on creation and clears that registration on close. Browse fills
 * AdbPath and enables Next only for a path other than MainWindow.ADBPath. Merge kills any adb
 * process whose executable is the chosen file. Then, for each of the three files that exist beside
 * this program's adb, it keeps a one-time .bak of the target and overwrites it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using ValdeTec.Tools;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using Wpf.Ui.Controls;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// 合并ADB向导：1 选择另一软件的 adb.exe，2 用本程序的 adb(及同目录的 AdbWinApi.dll、AdbWinUsbApi.dll)
    /// 替换它(原文件改名 .bak)，3 完成。两边用同一版本的 adb，就不会互相杀掉对方的 adb server。
    /// </summary>
    public partial class AdbMergeWindow : UiWindow
    {
        private static readonly string[] AdbFiles = { "adb.exe", "AdbWinApi.dll", "AdbWinUsbApi.dll" };

        public AdbMergeWindowViewModel ViewModel { get; }

        public AdbMergeWindow()
        {
            ViewModel = new AdbMergeWindowViewModel();
            // The DataContext is the window itself, so bindings reach view-model values through
            // ViewModel.
            DataContext = this;
            InitializeComponent();
            InitTitle();
            PublicVar.SetAdbMergeWindow(this);
            Closing += (sender, e) =>
            {
                // Owner may be null when the window was shown without one.
                Owner?.Activate();
                PublicVar.SetAdbMergeWindow(null);
            };
        }

        /// <summary>
        /// 刷新标题
        /// </summary>
        public void InitTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.adb.merge");
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "ADB Merge";
            }
            Title = ViewModel.WindowTitle;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the picker leaves the previous AdbPath, and the Next check below runs
            // again on it.
            var files = UIWindow.Instance.selectFileSend("adb.exe|adb.exe", ViewModel.WindowTitle, false, 1);
            if (files != null && files.Count > 0)
            {
                ViewModel.AdbPath = files[0].FileName;
            }
            // Picking the program's own adb would replace it with itself.
            nextButton.IsEnabled = !string.IsNullOrEmpty(ViewModel.AdbPath)
                && !string.Equals(Path.GetFullPath(ViewModel.AdbPath), Path.GetFullPath(MainWindow.ADBPath), StringComparison.OrdinalIgnoreCase);
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ShowStep2();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ShowStep1();
        }

        /// <summary>
        /// Stops the adb running from the chosen folder (its files are locked while it runs), keeps
        /// each original as .bak once and copies this program's files over.
        /// </summary>
        private void Merge_Click(object sender, RoutedEventArgs e)
        {
            string targetFolder = Path.GetDirectoryName(ViewModel.AdbPath);
            string sourceFolder = Path.GetDirectoryName(MainWindow.ADBPath);
            try
            {
                foreach (var process in Process.GetProcessesByName("adb"))
                {
                    try
                    {
                        // The empty catch skips a process whose module cannot be read or that has
                        // already exited, and moves on to the next one.
                        if (string.Equals(process.MainModule?.FileName, ViewModel.AdbPath, StringComparison.OrdinalIgnoreCase))
                        {
                            process.Kill();
                            // Waits up to three seconds so the killed process releases its files
                            // before they are copied.
                            process.WaitForExit(3000);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                foreach (var name in AdbFiles)
                {
                    string source = Path.Combine(sourceFolder, name);
                    string target = Path.Combine(targetFolder, name);
                    if (!File.Exists(source))
                    {
                        // A file missing beside this program's adb is skipped, which leaves the
                        // target's own version in place.
                        continue;
                    }
                    // The .bak is written only once, so a second merge keeps the first original
                    // rather than backing up this program's copy.
                    if (File.Exists(target) && !File.Exists(target + ".bak"))
                    {
                        File.Copy(target, target + ".bak");
                    }
                    File.Copy(source, target, true);
                }
                ViewModel.ShowStep3();
                ViewModel.IsThreeMet = true;
            }
            catch (Exception ex)
            {
                // An error partway through leaves any files already copied in place, and the
                // wizard stays on step 2 with the message shown.
                FlashLogger.Error(ex.Message, ex);
                PublicVar.ShowMeg(ex.Message);
            }
        }

        private void Finish_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
