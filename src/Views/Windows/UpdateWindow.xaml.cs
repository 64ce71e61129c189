/*
 * Shows an update prompt, downloads the package through UpdateHelper when the user agrees, and
 * then either installs it at once or records its file name for a later install. The constructor
 * stores the download URL, version and mandatory flag. SaveButton_Click runs the download and
 * swaps which buttons are visible, and updateNowBtn_Click and updateLater_Click finish the
 * optional path. The isUpDateIng flag is shared with OnWindowClosing, which refuses to close while
 * it is set, so a mandatory update locks the window from construction onward. The user's choice
 * reaches other code through the "updateLater" and "updateLaterInfo" settings written via
 * UIWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ValdeTec.Network;
using ValdeTec.Tools;
using ValdeTec.UIHandle;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// Interaction logic for UpdateWindow.xaml
    /// </summary>
    public partial class UpdateWindow : Wpf.Ui.Controls.UiWindow
    {
        public string WindowTitle { get; set; }

        public string VersionNo { get; set; }

        public string VersionTitle { get; set; }

        public string UpdateLog { get; set; }

        /// <summary>
        /// While true, OnWindowClosing cancels every close request. It is set in the constructor
        /// for mandatory updates and for the length of any download.
        /// </summary>
        private bool isUpDateIng;

        private bool isMust;
        private string downUrl;
        private string versionNo;
        private string filename;
        /// <summary>
        /// Translated text is fetched before InitializeComponent but assigned after it, and
        /// DataContext is the window itself, so XAML bindings read the public properties above.
        /// When _isMust is true, the cancel button and minimize are hidden and closing is blocked
        /// from the start.
        /// </summary>
        public UpdateWindow(string _downUrl, string _versionNo,string updateLog, bool _isMust = true)
        {
            this.isMust = _isMust;
            this.versionNo = _versionNo;
            downUrl = _downUrl;
            // The file name is the last segment of the URL; for example, a URL ending in
            // /pkg/setup.exe gives setup.exe. That name is later passed to BeginDownUpdateLoad and
            // stored in settings.
            this.filename = System.IO.Path.GetFileName(this.downUrl);
            var transTitle = MultiLanguageForXAML.LanService.Get("appUpdateDialog.notice.header");
            if (String.IsNullOrEmpty(transTitle))
            {
                transTitle = "Update";
            }
            InitializeComponent();
            this.DataContext = this;
            this.Title = transTitle;
            this.WindowTitle = transTitle;
            this.VersionTitle = MultiLanguageForXAML.LanService.Get("appUpdateDialog.notice.title") + "-" + versionNo;

            this.UpdateLog = updateLog;
            PublicVar.SetUpdateWindow(this);


            if (isMust)
            {
                isUpDateIng = true;
                this.cancelBtn.Visibility = Visibility.Hidden;
                this.titleBar.ShowMinimize = false;

            }
            this.Closing += OnWindowClosing;


        }
        /// <summary>
        /// Reapplies the translated title and version title, falling back to "Update" when the
        /// header key yields no text, so it can be called again after the language changes.
        /// </summary>
        public void InitTitle()
        {
            var transTitle = MultiLanguageForXAML.LanService.Get("appUpdateDialog.notice.header");
            if (String.IsNullOrEmpty(transTitle))
            {
                transTitle = "Update";
            }
            this.Title = transTitle;
            this.WindowTitle = transTitle;
            this.VersionTitle = MultiLanguageForXAML.LanService.Get("appUpdateDialog.notice.title") + "-" + versionNo;
        }
        /// <summary>
        /// Cancelling in Closing blocks every route to closing, including the title bar button and
        /// Close calls from code. When closing is allowed, focus returns to the owner window.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isUpDateIng)
            {
                e.Cancel = true;
                return; // eat the event
            }
            if (this.Owner != null)
                this.Owner?.Activate();
        }

        /// <summary>
        /// The double is truncated to an int before parsing its string form. Fractional values such as
        /// 42.5 are shown as their whole-number part, so every progress value moves the bar.
        /// </summary>
        public void ProgressBarCallBack(double value)
        {

            int intValue;
            if (int.TryParse(((int)value).ToString(), out intValue))
            {
                this.progressBar.Value = intValue;
            }

        }

        /// <summary>
        /// Stores "time,version" under updateLaterInfo, where the time is the current local time
        /// plus 13 days, formatted by interpolation in the current culture. It then closes the
        /// window.
        /// </summary>
        private void NoFurther_Click(object sender, RoutedEventArgs e)
        {

            string updateLaterInfoValue = $"{DateTime.Now.AddDays(13)},{versionNo}";
            UIWindow.Instance.setSetting("updateLaterInfo", updateLaterInfoValue);
            this.Close();
        }

        /// <summary>
        /// isUpDateIng is set before the first await so the window cannot close mid-download. On
        /// failure the original buttons come back (cancel only for optional updates) and a
        /// translated message is shown. On success, a mandatory update clears updateLater and
        /// starts installing at once, while an optional update stores the file name and offers the
        /// now and later buttons. The finally block unblocks closing only for optional updates, so
        /// a mandatory window stays locked even after a failed download.
        /// </summary>
        private async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // 禁用当前窗口禁止调用者操作
            isUpDateIng = true;
            try
            {
                this.updateGrid.Visibility = Visibility.Visible;
                this.updateBtn.Visibility = Visibility.Hidden;
                this.cancelBtn.Visibility = Visibility.Hidden;
                this.updateIngBtn.Visibility = Visibility.Visible;
                var rstBl = await UpdateHelper.Instance.DownUpdateLoad(downUrl);
                if (!rstBl)
                {
                    //下载失败
                    this.updateGrid.Visibility = Visibility.Hidden;
                    this.updateBtn.Visibility = Visibility.Visible;
                    if (!isMust)
                    {
                        this.cancelBtn.Visibility = Visibility.Visible;
                    }
                    this.updateIngBtn.Visibility = Visibility.Hidden;
                    PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("updateIngFailTip"));

                    return;
                }

                if (isMust)
                {
                    this.updateSuccessText.Visibility = Visibility.Visible;
                    this.updateIngBtn.Visibility = Visibility.Hidden;
                    //更新必须立即更新
                    this.updateLaterBtn.IsEnabled = false;
                    this.updateNowBtn.IsEnabled = false;
                    // An empty updateLater value records that no downloaded package is waiting for
                    // a later install.
                    UIWindow.Instance.setSetting("updateLater", "");

                    await UpdateHelper.Instance.BeginDownUpdateLoad(filename);
                }
                else
                {
                    UIWindow.Instance.setSetting("updateLater", filename);
                    this.updateSuccessText.Visibility = Visibility.Visible;
                    this.updateIngBtn.Visibility = Visibility.Hidden;
                    this.updateNowBtn.Visibility = Visibility.Visible;
                    this.updateLaterBtn.Visibility = Visibility.Visible;
                }


            }
            finally
            {
                if (!isMust)
                {
                    isUpDateIng = false;
                }
            }
        }

        /// <summary>
        /// Both buttons are disabled before the await so a second click cannot start the install
        /// twice while the first is pending.
        /// </summary>
        private async void updateNowBtn_Click(object sender, RoutedEventArgs e)
        {
            this.updateLaterBtn.IsEnabled = false;
            this.updateNowBtn.IsEnabled = false;
            UIWindow.Instance.setSetting("updateLater", "");
            await UpdateHelper.Instance.BeginDownUpdateLoad(filename);
        }

        /// <summary>
        /// Keeping filename in updateLater leaves the downloaded package for a later install. Close
        /// succeeds here because the finally block in SaveButton_Click reset isUpDateIng for
        /// optional updates.
        /// </summary>
        private void updateLater_Click(object sender, RoutedEventArgs e)
        {
            UIWindow.Instance.setSetting("updateLater", filename);
            this.Close();
        }
    }
}
