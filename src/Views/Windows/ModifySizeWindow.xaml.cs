/*
 * Sets the screen width, height and optional DPI for the devices selected on the device page. The
 * constructor fills a view model with one device's current size and DPI. It registers the window
 * with PublicVar and clears that on closing. ChangeDevcie reloads those values from
 * UIMasterControl for another device, and the preset buttons overwrite them. Modify_Click sends
 * the values for every selected device ID, and Cancel_Click calls resetMSize for the same IDs. The
 * title and device tip are built from localized templates, and InitTitle rebuilds both.
 */
using ValdeTec.Helpers;
using ValdeTec.UIHandle;
using System.Windows;
using System.Windows.Controls;

namespace ValdeTec.Views.Windows
{
    public partial class ModifySizeWindow : Wpf.Ui.Controls.UiWindow
    {
        public ViewModels.ModifySizeViewModel ViewModel { get; }
        public ModifySizeWindow(string deviceId, int deviceNo, string deviceName, int _width, int _height, int _dpi)
        {
            // The title template's {devicesCount} placeholder becomes the number of selected
            // device IDs, so with 3 selected devices the count shown is 3. IsDpi starts false, so
            // Modify sends no DPI unless the user turns it on.
            ViewModel = new ViewModels.ModifySizeViewModel()
            {
                WindowTitle = MultiLanguageForXAML.LanService.Get("system.modifySize.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}"),
                Width = _width,
                Height = _height,
                Dpi = _dpi,
                IsDpi = false,
                deviceId = deviceId,
                deviceName = deviceName,
                deviceNo = deviceNo,
            };
            // If the localized header comes back empty, a fixed title is used so the window is
            // never untitled.
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "ModifySize";
            }
            InitializeComponent();
            // The window itself is the data context, so XAML bindings reach the settings through
            // the ViewModel property.
            DataContext = this;
            Title = ViewModel.WindowTitle;
            PublicVar.SetModifySizeWindow(this);
            // On closing, the owner is brought back to the front and the PublicVar registration is
            // cleared, so no closed window stays reachable there.
            this.Closing += (sender, e) =>
            {
                Owner?.Activate();
                PublicVar.SetModifySizeWindow(null);
            };
            // For device 5 named PhoneA at 1080x2400 and DPI 440, the tip text is "5 -[PhoneA]:
            // 1080x2400 DPI:440" inserted into the localized template.
            deviceTip.Text = MultiLanguageForXAML.LanService.Get("system.modifySize.select").Replace("{deviceInfo}", $"{ViewModel.deviceNo} -[{ViewModel.deviceName}]: {ViewModel.Width}x{ViewModel.Height} DPI:{ViewModel.Dpi}");
        }
        /// <summary>
        /// 刷新标题
        /// </summary>
        public void InitTitle()
        {
            // Rebuilds the title and tip from the current selection count and the view model's
            // values, using the same fallback as the constructor.
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.modifySize.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");

            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "ModifySize";
            }
            Title = ViewModel.WindowTitle;
            deviceTip.Text = MultiLanguageForXAML.LanService.Get("system.modifySize.select").Replace("{deviceInfo}", $"{ViewModel.deviceNo} -[{ViewModel.deviceName}]: {ViewModel.Width}x{ViewModel.Height} DPI:{ViewModel.Dpi}");
        }
        /// <summary>
        /// Updates only the view model title. The window Title and the tip are left as they are,
        /// and there is no empty-text fallback here.
        /// </summary>
        public void CheckTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.modifySize.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");
        }

        /// <summary>
        /// An ID missing from devicePhoneDic leaves every current value untouched. The tuple from
        /// queryDpi is read as Item1 = DPI, Item2 = width, Item3 = height.
        /// </summary>
        public async Task ChangeDevcie(string deviceId)
        {
            if (UIMasterControl.devicePhoneDic.TryGetValue(deviceId, out PhoneControl phoneControl))
            {
                Tuple<int, int, int> mWmSize = await UIMasterControl.Instance.queryDpi(deviceId);
                ViewModel.deviceId = deviceId;
                ViewModel.Width = mWmSize.Item2;
                ViewModel.Height = mWmSize.Item3;
                ViewModel.Dpi = mWmSize.Item1;
                ViewModel.deviceName = phoneControl.markName;
                ViewModel.deviceNo = phoneControl.markNo;
                deviceTip.Text = MultiLanguageForXAML.LanService.Get("system.modifySize.select").Replace("{deviceInfo}", $"{ViewModel.deviceNo} -[{ViewModel.deviceName}]: {ViewModel.Width}x{ViewModel.Height} DPI:{ViewModel.Dpi}");
            }
        }

        private async void Modify_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the request is awaited. The finally block re-enables
            // it even if modifyWMSize throws.
            subButton.IsEnabled = false;
            try
            {
                if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 0)
                {
                    // When IsDpi is off, 0 is passed in place of the DPI. With no devices
                    // selected, nothing is sent.
                    await UIMasterControl.Instance.modifyWMSize(ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds), ViewModel.Width, ViewModel.Height, ViewModel.IsDpi ? ViewModel.Dpi : 0);
                    PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.modifySize.success"));
                }
            }
            finally
            {
                subButton.IsEnabled = true;
            }

        }
        private async void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // This handler disables addButton, not subButton, for the duration of the reset.
            addButton.IsEnabled = false;
            try
            {
                if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 0)
                {
                    // The IsDpi flag is passed through to resetMSize as is.
                    await UIMasterControl.Instance.resetMSize(ArrayHelper.ToLMyist(PublicVar.DevicePage.ViewModel.SelectedDeviceIds), ViewModel.IsDpi);
                    PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.modifySize.success"));
                }
            }
            finally
            {
                addButton.IsEnabled = true;
            }
        }

        private async void suggBtn1_Click(object sender, RoutedEventArgs e)
        {
            // The presets only change the view model. Nothing reaches a device until Modify is
            // clicked.
            ViewModel.Width = 1920;
            ViewModel.Height = 1080;
            ViewModel.Dpi = 280;
        }
        private async void suggBtn2_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Width = 1600;
            ViewModel.Height = 900;
            ViewModel.Dpi = 240;
        }
        private async void suggBtn3_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Width = 1280;
            ViewModel.Height = 720;
            ViewModel.Dpi = 240;
        }
        private async void suggBtn4_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Width = 960;
            ViewModel.Height = 540;
            ViewModel.Dpi = 280;
        }


    }
}
