/*
 * Renumbers the devices selected in PublicVar.DevicePage with consecutive numbers starting at
 * ViewModel.MinNo, storing each number through UILogin.editPhoneInfo. The order follows either the
 * device list or, when isCheckIP is checked, the devices' IP addresses fetched from
 * UIMasterControl. Each successful change is copied to the device model and, for host devices, to
 * its HostDevicePage and HostDeviceWindow. The current group is rebuilt afterwards. MaxNo tracks
 * the last number of the range, which is MinNo plus the selection count minus one.
 */
using ValdeTec.Helpers;
using ValdeTec.Models;
using ValdeTec.UIHandle;
using ValdeTec.ViewModels;
using ValdeTec.Views.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;
using TextBox = System.Windows.Controls.TextBox;

namespace ValdeTec.Views.Windows
{
    public partial class ModifyNoWindow : UiWindow
    {
        public ModifyNoViewModel ViewModel { get; }

        public ModifyNoWindow()
        {
            int no = 1;
            ViewModel = new ModifyNoViewModel
            {
                WindowTitle = MultiLanguageForXAML.LanService.Get("editNumberDialog.header").Replace("{devicesCount}",$"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}") ,
                MinNo = no,
                MaxNo = no+ PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count-1,
            };
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "ModifyNo";
            }
            InitializeComponent();
            DataContext = this;
            Title = ViewModel.WindowTitle;
            int height = 420;
            int width = 220;
            // Equal minimum and maximum values fix the window at 420 wide and 220 high.
            Width = height;Height = width;MinWidth = height;MinHeight = width;MaxWidth = height;MaxHeight = width;
            PublicVar.SetModifyNoWindowHandle(this);
            Closing += (sender, e) =>
            {
                Owner?.Activate();
                PublicVar.SetModifyNoWindowHandle(null);
            };
        }
        public void InitTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("editNumberDialog.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");
            if (string.IsNullOrEmpty(ViewModel.WindowTitle))
            {
                ViewModel.WindowTitle = "ModifyNo";
            }
            Title = ViewModel.WindowTitle;
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that does not parse, such as an empty box, leaves MaxNo unchanged; typing 5
            // with 3 devices selected sets it to 7.
            if (int.TryParse((sender as TextBox).Text,out int min))
            {
                ViewModel.MaxNo = min + PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count - 1;
            }
        }
        private void NumericOnlyTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new Regex("[^0-9]+");
            // Cancels any typed chunk containing a character other than 0-9.
            e.Handled = regex.IsMatch(e.Text);
        }
        public void CheckTitle()
        {
            ViewModel.WindowTitle = MultiLanguageForXAML.LanService.Get("editNumberDialog.header").Replace("{devicesCount}", $"{PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count}");
            // Recomputes MaxNo from the current MinNo so the range follows a changed selection
            // count.
            ViewModel.MaxNo = ViewModel.MinNo + PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count - 1;
        }
        private async void Modify_Click(object sender, RoutedEventArgs e)
        {
            if (PublicVar.DevicePage.ViewModel.SelectedDeviceIds.Count > 0)
            {
                // Numbers are handed out from this counter in the chosen order.
                int currentNo = ViewModel.MinNo;
                if (isCheckIP.IsChecked == true)
                {
                    // Picks the devices by IsSelected on the device list rather than from
                    // SelectedDeviceIds.
                    var devices = PublicVar.DevicePage.ViewModel.DeviceList.Where(x => x.IsSelected);
                    var ips = (await UIMasterControl.Instance.getIp(devices.Select(x=>x.DeviceId).ToList())).ToList();
                    ips.Sort(delegate (KeyValuePair<string, string> kvp1, KeyValuePair<string, string> kvp2)
                    {
                        string ip1 = kvp1.Value;
                        string ip2 = kvp2.Value;
                        int[] parts1 = Array.ConvertAll(ip1.Split('.'), int.Parse);
                        int[] parts2 = Array.ConvertAll(ip2.Split('.'), int.Parse);
                        for (int i = 0; i < 4; i++)
                        {
                            if (parts1[i] != parts2[i])
                            {
                                return parts1[i].CompareTo(parts2[i]);
                            }
                        }
                        return 0;
                    });
                    foreach (var kvp in ips)
                    {
                        // Devices returned by getIp but not found in the list are skipped without
                        // consuming a number.
                        var device = PublicVar.DevicePage.ViewModel.DeviceList.FirstOrDefault(x=>x.DeviceId == kvp.Key);
                        if (device!=null)
                        {
                            // Calls run one after another, so numbers follow the sorted order; the
                            // current MarkName is sent unchanged.
                            var r = await UILogin.Instance.editPhoneInfo(device.DeviceId, device.MarkName, currentNo);
                            if (r.Code == UIResponseCode.Success)
                            {
                                // Updating the model first means SetTitle below receives the new
                                // number.
                                device.MarkNo = currentNo;
                                if (device.IsHost)
                                {
                                    if (PublicVar.HostDevicePageDic.TryGetValue(device.DeviceId, out HostDevicePage hostDevicePage))
                                    {
                                        hostDevicePage.ViewModel.Number = currentNo;
                                    }
                                    if (PublicVar.HostDeviceWindowDic.TryGetValue(device.DeviceId, out HostDeviceWindow hostDeviceWindow))
                                    {
                                        hostDeviceWindow.SetTitle(device.MarkName, device.MarkNo);
                                    }
                                }
                            }
                            else
                            {
                                PublicVar.ShowMeg(r.Message);
                            }
                            // Advances after failures too, so a failed device leaves a gap: with
                            // start 1 and the second device failing, the others get 1 and 3.
                            currentNo++;
                        }
                    }
                }
                else
                {
                    foreach (var device in PublicVar.DevicePage.ViewModel.DeviceList)
                    {
                        if (device.IsSelected)
                        {
                            // Same update as the IP branch, applied in DeviceList order.
                            var r = await UILogin.Instance.editPhoneInfo(device.DeviceId, device.MarkName, currentNo);
                            if (r.Code == UIResponseCode.Success)
                            {
                                device.MarkNo = currentNo;
                                if (device.IsHost)
                                {
                                    if (PublicVar.HostDevicePageDic.TryGetValue(device.DeviceId, out HostDevicePage hostDevicePage))
                                    {
                                        hostDevicePage.ViewModel.Number = currentNo;
                                    }
                                    if (PublicVar.HostDeviceWindowDic.TryGetValue(device.DeviceId, out HostDeviceWindow hostDeviceWindow))
                                    {
                                        hostDeviceWindow.SetTitle(device.MarkName, device.MarkNo);
                                    }
                                }
                            }
                            else
                            {
                                PublicVar.ShowMeg(r.Message);
                            }
                            currentNo++;
                        }
                    }
                }
                // Raises the static sort flag, then rebuilds the currently selected group after
                // all updates.
                DeviceViewModel.isSort = true;
                PublicVar.DevicePage.ViewModel.InitGroup(PublicVar.DevicePage.ViewModel.currentSelectGroupId);
                // The success text appears even when some devices reported errors.
                PublicVar.ShouTitle(MultiLanguageForXAML.LanService.Get("editNumberDialog.success"));
            }
            // Closes whether or not any device was selected.
            this.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
