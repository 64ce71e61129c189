/*
 * A small fixed-size dialog that finds a device on the device page by number or by name text.
 * Input that parses as an integer is matched against MarkNo, and the match is made the host
 * through ChangeHost. Any other text is matched as a case-insensitive substring of MarkName, and
 * that device is only flashed. The window registers itself with PublicVar when it is created.
 */
namespace ValdeTec.Views.Windows
{
    public partial class SearchDeviceWindow : Wpf.Ui.Controls.UiWindow
    {
        public string WindowTitle { get; set; }

        public SearchDeviceWindow()
        {
            // InitializeComponent must come before InitTitle, which sets the textBox placeholder.
            InitializeComponent();
            DataContext = this;
            InitTitle();
            this.Width = 350;
            this.Height = 150;
            // Setting the minimum and maximum equal to the size fixes the window at 350x150.
            this.MinWidth = 350;
            this.MinHeight = 150;
            this.MaxWidth = 350;
            this.MaxHeight = 150;
            PublicVar.SetSearchDeviceWindow(this);
            this.Closing += (sender, e) =>
            {
                Owner?.Activate();
            };
        }

        /// <summary>
        /// 刷新标题
        /// </summary>
        public void InitTitle()
        {
            string str = MultiLanguageForXAML.LanService.Get("quicklyFindDeviceDialog.header");
            if (string.IsNullOrEmpty(str))
            {
                str = "SearchDevice";
            }
            this.Title = str;
            WindowTitle = str;

            textBox.PlaceholderText = MultiLanguageForXAML.LanService.Get("quicklyFindDeviceDialog.number.placeholder");
        }

        private void ConfirmButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Empty input, or a missing device page, does nothing.
            if (PublicVar.DevicePage != null && !string.IsNullOrEmpty(textBox.Text))
            {
                if (int.TryParse(textBox.Text, out int no))
                {
                    // If several devices share a number, the first one in the list is used.
                    var device = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x => x.MarkNo == no);
                    if (device != null)
                    {
                        bool isflash = true;
                        // When host_display_mode is "2", ChangeHost is told not to flash. Any
                        // other mode flashes.
                        if (PublicVar.Setting.host_display_mode == "2")
                        {
                            isflash = false;
                        }

                        PublicVar.DevicePage.ChangeHost(device.DeviceId, isflash);
                        // The dialog stays open after a match, so further searches can follow.
                        return;
                    }
                    else
                    {
                        PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("quicklyFindDeviceDialog.number.error"));
                    }
                }
                else
                {
                    // Text such as "ab" matches a name like "Lab-01". The first matching device is
                    // flashed, and the host is not changed.
                    var device = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x => x.MarkName.Contains(textBox.Text, StringComparison.OrdinalIgnoreCase));
                    if (device != null)
                    {
                        PublicVar.DevicePage.StartFlashing(device.DeviceId);
                        return;
                    }
                    else
                    {
                        PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("quicklyFindDeviceDialog.remark.error"));
                    }
                }
            }
        }




    }
}
