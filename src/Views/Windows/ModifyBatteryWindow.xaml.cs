/*
 * Lets the user override the reported battery level on every selected device by sending an adb
 * dumpsys command through UIMasterControl, or undo that override. The title embeds the current
 * count of PublicVar.DevicePage's selected devices. The window registers itself with
 * PublicVar.SetModifyBatteryWindow while open and clears the registration on closing.
 */
using ValdeTec.Helpers;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace ValdeTec.Views.Windows
{
    public partial class ModifyBatteryWindow : UiWindow
    {
        public ModifyBatteryViewModel ViewModel { get; }

        public ModifyBatteryWindow()
        {
            // Level that Modify_Click sends until the user edits it.
            int no = 50;
            ViewModel = new ModifyBatteryViewModel
            {
                WindowTitle = MultiLanguageForXAML.LanService.Get("system.modifyBattery.header").Replace("{devicesCount}",$"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}") ,
                No = no,
            };
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "ModifyBattery";
            }
            InitializeComponent();
            DataContext = this;
            Title = ViewModel.WindowTitle;
            int height = 420;
            int width = 200;
            // Equal minimum and maximum values fix the window at 420 wide and 200 high.
            Width = height;Height = width;MinWidth = height;MinHeight = width;MaxWidth = height;MaxHeight = width;
            PublicVar.SetModifyBatteryWindow(this);
            Closing += (sender, e) =>
            {
                Owner?.Activate();
                PublicVar.SetModifyBatteryWindow(null);
            };
        }
        public void InitTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.modifyBattery.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "ModifyBattery";
            }
            Title = ViewModel.WindowTitle;
        }
        private void NumericOnlyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            // Cancels any typed chunk containing a character other than 0-9, so typed input
            // reaches the box only as digits.
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Updates only the view model title, without the fallback text or the Title assignment
        /// that InitTitle applies.
        /// </summary>
        public void CheckTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("system.modifyBattery.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");
        }
        private async void Modify_Click(object sender, RoutedEventArgs e)
        {
            // With no devices selected, nothing is sent and no message appears.
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 0)
            {
                // One command with the level from ViewModel.No goes to all selected device ids
                // together; the success text is shown after the await completes, without checking
                // a result.
                await UIMasterControl.Instance.executeCommand(PublicVar.DevicePage.ViewModel.SelectedDeviceIds.ToLMyist(), $"adb shell dumpsys battery set level {ViewModel.No}");
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.modifyBattery.success"));
            }
        }
        private async void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Sends the reset command, which drops the overridden level, and leaves the window
            // open.
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 0)
            {
                await UIMasterControl.Instance.executeCommand(PublicVar.DevicePage.ViewModel.SelectedDeviceIds.ToLMyist(), "adb shell dumpsys battery reset");
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("system.modifyBattery.success"));
            }
        }
    }
}
