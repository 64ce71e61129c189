using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ValdeTec.UIHandle;
using Wpf.Ui.Controls;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// 电脑键盘输入：在电脑上打字，经手机上的输入法应用发到 deviceId(键盘同步时也发到选中的设备)。
    /// 只保留一个：关闭时隐藏，UIWindow.openInputForm 再次打开时换设备并显示。Enter 发送，Shift+Enter 换行。
    /// </summary>
    public partial class InputForm : UiWindow
    {
        public static InputForm InputFormDevice;
        /// <summary>
        /// Size of the form, taken from the first openInputForm call.
        /// </summary>
        public static int SrcWidth;
        public static int SrcHeight;

        public string deviceId;
        public string markName;
        public int markNo;
        /// <summary>
        /// Show the target device (number and name) under the title.
        /// </summary>
        public bool IsShowTitle;

        private string baseTitle;

        public InputForm()
        {
            InitializeComponent();
            Closing += OnWindowClosing;
        }

        /// <summary>
        /// Called once after the fields are set, before the first Show.
        /// </summary>
        public void Init()
        {
            baseTitle = Title;
            if (SrcWidth > 0 && SrcHeight > 0)
            {
                Width = SrcWidth;
                Height = SrcHeight;
            }
            InputFormDevice = this;
            InitTitle();
            Activated += (sender, e) => CheckTitle();
            Loaded += (sender, e) => inputTb.Focus();
        }

        /// <summary>
        /// 刷新标题(语言或键盘同步改变时)
        /// </summary>
        public void InitTitle()
        {
            string keyboard = MultiLanguageForXAML.LanService.Get("mainDevice.taskbar.keyboard");
            Title = string.IsNullOrEmpty(keyboard) ? baseTitle : $"{PublicVar.Title} {keyboard}";
            titleBar.Title = Title;
            sendButton.Content = InputWindow.FirstText(MultiLanguageForXAML.LanService.Get("global.confirm"), "Send");
            clearButton.Content = InputWindow.FirstText(MultiLanguageForXAML.LanService.Get("global.delete"), "Clear");
            CheckTitle();
        }

        /// <summary>
        /// Shows where the text goes: this device, or with keyboard sync the number of devices.
        /// </summary>
        public void CheckTitle()
        {
            var ids = GetTargetIds();
            if (ids.Count > 1)
            {
                deviceTb.Text = MultiLanguageForXAML.LanService.Get("group.selectedCount").Replace("{count}", $"{ids.Count}");
                if (string.IsNullOrEmpty(deviceTb.Text))
                {
                    deviceTb.Text = $"{ids.Count}";
                }
            }
            else
            {
                deviceTb.Text = $"{markNo}-{markName}";
            }
            deviceTb.Visibility = IsShowTitle ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// deviceId, plus the selected devices while keyboard sync is on.
        /// </summary>
        private List<string> GetTargetIds()
        {
            var ids = new List<string>();
            if (PublicVar.ThisWin?.ViewModel != null && PublicVar.ThisWin.ViewModel.IsKeyboardSyn && PublicVar.DevicePage != null)
            {
                ids.AddRange(PublicVar.DevicePage.ViewModel.SelectedDeviceIds);
            }
            if (!string.IsNullOrEmpty(deviceId) && !ids.Contains(deviceId))
            {
                ids.Add(deviceId);
            }
            return ids;
        }

        private void Send()
        {
            if (string.IsNullOrEmpty(inputTb.Text))
            {
                return;
            }
            UIMasterControl.SendText(inputTb.Text, GetTargetIds());
            inputTb.Clear();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            Send();
            inputTb.Focus();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            inputTb.Clear();
            inputTb.Focus();
        }

        private void InputTb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                Send();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The form is kept for the next openInputForm: closing only hides it. When the application
        /// shuts down the close goes through.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            ShowInTaskbar = false;
            Hide();
            Owner?.Activate();
        }
    }
}
