/*
 * Sends a block of text, typed or loaded from a .txt file, to every device selected on the device
 * page, then shows a notice quoting that text. The constructor registers the window in PublicVar
 * and clears it on closing, so other code can reach the open window and call its completion
 * methods. The title shows the selected-device count each time InitTitle runs. A send goes out
 * only when at least one device is selected and the text is not empty.
 */
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Text;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using Wpf.Ui.Controls;

namespace ValdeTec.Views.Windows
{
    /// <summary>
    /// 群输入：把文字(可从 txt 文件读入)输入到所有选中设备的输入框。手机端完成时也可经
    /// APIAdapter.sendFileTextSuccess / sendFileHtmlSuccess 通知。
    /// </summary>
    public partial class BathInputWindow : UiWindow
    {
        public BathInputWindowViewModel ViewModel { get; }

        public BathInputWindow(BathInputWindowViewModel _ViewModel)
        {
            ViewModel = _ViewModel;
            DataContext = this;
            InitializeComponent();
            InitTitle();
            // Registered here and cleared on closing, so PublicVar points at this window only
            // while it is open.
            PublicVar.SetBathInputWindow(this);
            Closing += (sender, e) =>
            {
                Owner?.Activate();
                PublicVar.SetBathInputWindow(null);
            };
        }

        /// <summary>
        /// 刷新标题
        /// </summary>
        public void InitTitle()
        {
            // The count comes from the selection at call time, e.g. three selected devices turn
            // "{devicesCount}" into "3".
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("batchInputDialog.title")
                .Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");
            // A missing translation yields an empty title, so a fixed English one is used instead.
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "BathInput";
            }
            Title = ViewModel.WindowTitle;
        }

        /// <summary>
        /// Reads a UTF-8 text file into the box.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            var files = UIWindow.Instance.selectFileSend("(*.txt)|*.txt", "", false, 1);
            if (files != null && files.Count > 0)
            {
                // The whole file replaces the current text and is read as UTF-8.
                ViewModel.InputText = File.ReadAllText(files[0].FileName, Encoding.UTF8);
            }
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count == 0)
            {
                PublicVar.ShowMeg(MultiLanguageForXAML.LanService.Get("global.warning.noActiveDevices"));
                return;
            }
            // Empty text returns without any message.
            if (string.IsNullOrEmpty(ViewModel.InputText))
            {
                return;
            }
            // The selection is copied into a new list before it is handed over.
            UIMasterControl.SendText(ViewModel.InputText, new List<string>(PublicVar.DevicePage.ViewModel.SelectedDeviceIds));
            // The notice is shown as soon as SendText returns.
            sendFileTextSuccess();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 批量输入文字完成
        /// </summary>
        public void sendFileTextSuccess()
        {
            PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.speechcraft.sendsuccess").Replace("{text}", ViewModel.InputText));
        }

        /// <summary>
        /// 批量输入富文本完成
        /// </summary>
        public void sendFileHtmlSuccess()
        {
            // Rich-text completion shows the same notice as plain text.
            sendFileTextSuccess();
        }
    }
}
